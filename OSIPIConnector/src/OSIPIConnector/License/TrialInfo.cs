/*
 * Keeps a one-time trial record in an encrypted file named trial.aes beside the executing
 * assembly, and issues a 30-day trial License from it. GetTrialInfo loads that file once into a
 * cached instance, so the file must already exist before the first call or the reading constructor
 * throws. IsTrialGenerated and GenerateTrialLicense both go through that instance.
 * GenerateTrialLicense sets the flag, stamps both times and writes the record back through Save,
 * so any later call, in this run or a later one reading the saved file, throws
 * InvalidLicenseException.
 */
using com.quararex.Configuration;
using com.quararex.osipi.LicenseGenerator;
using com.quararex.osipi.MachineSignature;
using System;
using System.IO;
using System.Reflection;

namespace com.quararex.osipi.OSIPILicense
{
    class TrialInfo
    {
        private static readonly string ExecutionLocation = Assembly.GetExecutingAssembly().Location;
        private static readonly string ExecutionDirectory = Path.GetDirectoryName(ExecutionLocation);

        private bool trialGenerated;
        private DateTime generationDateTime;
        private DateTime expirationDateTime;

        private const char propertySeparator = ';';
        private const string filename = "trial.aes";
        private static TrialInfo instance;

        private TrialInfo() { }

        /// <summary>
        /// Reads the whole file, passes it through Crypto.Decrypt and splits on ';' into flag,
        /// generation time and expiration time, the same order ToString writes them; fewer than
        /// three parts throws IndexOutOfRangeException, and the dates are parsed with the current
        /// culture.
        /// </summary>
        private TrialInfo(string filePath)
        {
            using (StreamReader sr = new StreamReader(filePath))
            {
                String fileContent = sr.ReadToEnd();
                string decryptedContent = Crypto.Decrypt(fileContent);
                string[] properties = decryptedContent.Split(propertySeparator);
                this.trialGenerated = Convert.ToBoolean(properties[0]);
                this.generationDateTime = Convert.ToDateTime(properties[1]);
                this.expirationDateTime = Convert.ToDateTime(properties[2]);
            }
        }

        public static License GenerateTrialLicense()
        {
            TrialInfo trialInfo = GetTrialInfo();
            if (!trialInfo.trialGenerated)
            {
                trialInfo.trialGenerated = true;
                trialInfo.generationDateTime = DateTime.Now;
                // Both times are local; a trial generated at noon on day one expires at noon
                // thirty days later.
                trialInfo.expirationDateTime = DateTime.Now.AddDays(30);

                // Saving before returning is what makes the trial one-time, because the persisted
                // flag is what later runs read back.
                trialInfo.Save();

                return new License(new Signature(), trialInfo.expirationDateTime);
            }
            else
            {
                throw new InvalidLicenseException("Trial license has been already generated!");
            }
        }

        private void Save()
        {
            string encryptedContent = Crypto.Encrypt(this.ToString());
            using (StreamWriter sw = new StreamWriter(Path.Combine(ExecutionDirectory, filename)))
            {
                sw.Write(encryptedContent);
            }

        }

        /// <summary>
        /// Writes a record with the flag false and both times set to now, giving the reading
        /// constructor a file it can load.
        /// </summary>
        private static void InitFile()
        {
            TrialInfo trialInfoInit = new TrialInfo()
            {
                trialGenerated = false,
                generationDateTime = DateTime.Now,
                expirationDateTime = DateTime.Now
            };
            trialInfoInit.Save();
        }

        public static TrialInfo GetTrialInfo()
        {
            if (instance == null)
            {
                // The instance is never reloaded, so edits to the file after the first call are
                // not seen in this process.
                instance = new TrialInfo(Path.Combine(ExecutionDirectory, filename));
            }
            return instance;
        }

        public static bool IsTrialGenerated()
        {
            TrialInfo trialInfo = GetTrialInfo();
            return trialInfo.trialGenerated;
        }

        override
            public string ToString()
        {
            // Produces flag;generation;expiration, such as True;<time>;<time>, with times
            // formatted by the current culture so the reading constructor can parse them back on
            // the same machine.
            return trialGenerated.ToString() + propertySeparator + generationDateTime + propertySeparator + expirationDateTime;
        }
    }
}
