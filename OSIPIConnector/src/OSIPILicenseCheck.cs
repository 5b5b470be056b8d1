/*
 * Enforces a license for the hosting process. A single shared instance loads the license file next
 * to the executing assembly, or creates a trial license and writes it there when no file exists. A
 * background thread then rechecks that license every five minutes. TryReadLicenseFile must run
 * before Start, CheckLicense or GetDaysLeft, because they all read the license field it sets. An
 * invalid or expired license logs its reason and ends the process, while five days or fewer left
 * only logs a warning.
 */
using com.quararex.common.logging;
using com.quararex.osipi.LicenseGenerator;
using com.quararex.osipi.OSIPILicense;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace com.quararex.osipi
{
    public class OSIPILicenseCheck
    {
        private static readonly TraceSource _logger = LoggerFactory.getLogger(typeof(OSIPILicenseCheck));

        private OSIPILicenseCheck()
        {
        }

        private License license;
        private const string LicenseFileName = "osipi.lic";

        private Thread thread = null;
        private bool isRunning = false;

        /// <summary>
        /// How often in milliseconds to check the license file:
        /// 5 minutes
        /// </summary>
        private const int LicenseCheckPeriod = 300000;

        private static OSIPILicenseCheck instance;

        /// <summary>
        /// Creates the instance on the first call; later calls return that same object, along with
        /// any license it has already loaded.
        /// </summary>
        public static OSIPILicenseCheck GetInstance()
        {
            if (instance == null)
            {
                instance = new OSIPILicenseCheck();
            }
            return instance;
        }

        public void TryReadLicenseFile()
        {   
            try
            {
                // The path is built from the assembly's own directory, not the current working
                // directory.
                string filename = Assembly.GetExecutingAssembly().Location;
                string exeDir = System.IO.Path.GetDirectoryName(filename);
                string pathToExecute = System.IO.Path.Combine(exeDir, LicenseFileName);

                if (System.IO.File.Exists(pathToExecute))
                {
                    license = new License(pathToExecute);
                } else 
                {
                    // The generated trial license is saved to the expected path so that later
                    // reads find a file.
                    license = OSIPILicense.TrialInfo.GenerateTrialLicense();
                    license.GenerateLicenseFile(pathToExecute);
                }
               
            }
            catch (System.IO.FileNotFoundException e)
            {
                // Only a missing-file error is wrapped; other exceptions pass through unchanged.
                throw new OSIPILicense.LicenseNotFoundException("License file not found!", e);
            }
        }

        public void Start()
        {
            thread = new Thread(Run);
            isRunning = true;
            thread.Start();
        }

        public void Stop()
        {
            isRunning = false;
            thread.Abort();
        }

        public bool IsRunning()
        {
            return isRunning;
        }

        /// <summary>
        /// A short-term warning is logged and the loop carries on, while an invalid license exits
        /// the process with code 0.
        /// </summary>
        private void Run()
        {
            while (true)
            {
                try
                {
                    CheckLicense();
                }
                catch (ShortLicenseTermException e)
                {
                    _logger.TraceInformation(e.Message);
                }
                catch (InvalidLicenseException e)
                {
                    //If the license expires or is invalid the service will terminate
                    _logger.TraceInformation(e.Message);
                    Environment.Exit(0);
                }
                //Check the license every 5 minutes
                Thread.Sleep(LicenseCheckPeriod);
            }
        }

        public void CheckLicense()
        {
            bool isValid = license.IsValid();
            long ticksLeft = license.GetTicksLeft();

            if (isValid == false)
            {
                string errMsg = "License invalid, please check for hardware changes on your machine.";
                // A negative tick count separates expiry from other invalid cases, such as a
                // hardware change.
                if (ticksLeft < 0)
                {
                    errMsg = "License expired " + license.GetExpirationDate().ToString();
                }
                throw new InvalidLicenseException(errMsg);
            }

            TimeSpan timeLeft = new TimeSpan(ticksLeft);
            TimeSpan warnPeriod = new TimeSpan(5, 0, 0, 0);
            // With 3 days 12 hours left, Days is 3 and the warning is thrown; exactly 5 days also
            // warns, because the comparison includes equality.
            if (TimeSpan.Compare(timeLeft, warnPeriod) <= 0)
            {
                throw new ShortLicenseTermException("Warning! License expires shortly, days left: " + timeLeft.Days);
            }
        }

        public int GetDaysLeft()
        {
            TimeSpan daysLeft = new TimeSpan(license.GetTicksLeft());
            // Days drops partial days, so 4.9 days returns 4.
            return daysLeft.Days;
        }
    }
}
