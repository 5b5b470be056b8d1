/*
 * Runs the connector as a long-lived process. Main reads the configuration, checks the licence and
 * starts its check, and tries once to install the platform extension and the remote thing. It then
 * builds the client settings from the configuration and runs the client until SIGTERM or SIGINT
 * arrives or the client shuts itself down. An exception outside the install step is logged as
 * critical and ends the process with exit code 1.
 */
using com.quararex.common;
using com.quararex.common.logging;
using com.quararex.communications.client;
using com.quararex.communications.common;
using com.quararex.osipi.LicenseGenerator;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace com.quararex.osipi
{
    /// <summary>
    /// The connector's start as a service process: settings, licence, installer, client; until SIGTERM, Ctrl+C or the Shutdown service
    /// </summary>
    public static class Program
    {
        private static readonly TraceSource _logger = LoggerFactory.getLogger(typeof(Program));

        public static void Main()
        {
            TraceSource.Initializing += (sender, e) =>
            {
                // Each trace source initialized after this point logs Information and above to the
                // console.
                e.TraceSource.Switch.Level = SourceLevels.Information;
                e.TraceSource.Listeners.Add(new ConsoleTraceListener());
            };
            try
            {
                // On first start, this writes the configuration file with its defaults.
                OSIPIConfiguration config = new OSIPIConfiguration();

                OSIPILicenseCheck licenseCheck = OSIPILicenseCheck.GetInstance();
                licenseCheck.TryReadLicenseFile();
                try
                {
                    licenseCheck.CheckLicense();
                }
                catch (ShortLicenseTermException e)
                {
                    // A short remaining term only warns; any other licence error reaches the outer
                    // catch and stops the process.
                    LoggerFactory.Log(_logger, TraceEventType.Warning, e.Message);
                }
                licenseCheck.Start();

                try
                {
                    QuaraRexComponentInstaller installer = new QuaraRexComponentInstaller(config.ServerAddress, config.ServerPort, config.AppKey);
                    if (!config.IsExtensionUploaded)
                    {
                        installer.UploadExtensionToQuaraRex();
                        // Set only after a successful upload, so a failed upload is tried again at
                        // the next start.
                        config.IsExtensionUploaded = true;
                    }
                    if (!config.IsThingCreated)
                    {
                        // The result becomes the flag, so a false result leads to a retry at the
                        // next start.
                        config.IsThingCreated = installer.CreateRemoteThing(config.ThingName);
                    }
                }
                catch (Exception eInstall)
                {
                    LoggerFactory.Log(_logger, TraceEventType.Warning, "Could not install the OSIPI extension or thing on the platform, trying again at the next start.", eInstall);
                }

                ClientConfigurator clientConfig = new ClientConfigurator();
                clientConfig.Uri = (config.DisableEncryption ? "ws://" : "wss://") + config.ServerAddress + ":" + config.ServerPort + RESTAPIConstants.WEBSOCKET_RELATIVE_URI;
                clientConfig.Claims = SecurityClaims.fromAppKey(config.AppKey);
                clientConfig.Name = config.GatewayName;
                clientConfig.ReconnectInterval = 15;

                OSIPIClient client = new OSIPIClient(clientConfig, config.ThingName);
                ManualResetEvent stop = new ManualResetEvent(false);
                // Cancel stops the runtime from ending the process on the signal, so the loop
                // below ends and the client shuts down in order.
                Action<PosixSignalContext> onSignal = context => { context.Cancel = true; stop.Set(); };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
                {
                    LoggerFactory.Log(_logger, TraceEventType.Information, "Starting OSIPI client {0} for {1}", config.ThingName, clientConfig.Uri);
                    client.start();
                    // the Shutdown service shuts the client down itself (OSIPIThing.shutdownThread)
                    while (!stop.WaitOne(1000) && !client.isShutdown())
                    {
                    }
                }
                LoggerFactory.Log(_logger, TraceEventType.Information, "Shutting down OSIPI client {0}", config.ThingName);
                // Also called when the client has already shut itself down.
                client.shutdown();
            }
            catch (Exception e)
            {
                LoggerFactory.Log(_logger, TraceEventType.Critical, "OSIPI connector stopped.", e);
                Environment.Exit(1);
            }
            // the licence check and the PI connection monitor run on threads of their own
            Environment.Exit(0);
        }
    }
}
