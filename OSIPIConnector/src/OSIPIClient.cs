/*
 * Runs the connector's client loop on a dedicated thread: start launches run, which creates an
 * OSIPIThing once, binds it to this client when it is not yet bound, and opens the Platform
 * connection through the base class. While connected, each pass refreshes the thing's write
 * permissions, then waits on the shutdown event for the retry interval. shutdown stops any pending
 * connection attempt and signals that event; run consumes it, shuts the base client down and waits
 * for it to finish, while shutdown joins the thread for a bounded time.
 */
using com.quararex.common.logging;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using System;
using System.Threading;

namespace com.quararex.osipi
{
    public class OSIPIClient : ConnectedThingClient
    {
        private OSIPIThing _thing;

        private System.Diagnostics.TraceSource _logger = LoggerFactory.getLogger(typeof(OSIPIClient));

        /// <summary>
        /// Auto-reset, so a Set that arrives while run is busy stays signalled until the next
        /// WaitOne consumes it.
        /// </summary>
        private AutoResetEvent _shutdownEvent = new AutoResetEvent(false);
        private Thread _thread = null;
        private string _name = "";

        private System.Collections.Generic.Dictionary<string, string> virtualDirectories;

        public const int InitializationDelay = 15000;
        public const int MaxWaitBeforeAbortingThreads = 16000;

        #region Constructors
        public OSIPIClient(ClientConfigurator config, string name) : base(config)
        {
            _name = name;
            virtualDirectories = new System.Collections.Generic.Dictionary<string, string>();
        }
        #endregion

        #region Start, Shutdown, and run
        /// <summary>
        /// start - begins execution of a separate thread for the client
        /// </summary>
        public override void start()
        {
            var execution = new ThreadStart(run);
            this._thread = new Thread(execution);
            this._thread.Start();
        }

        /// <summary>
        /// shutdown - cancels a connection attempt and ends the thread execution
        /// </summary>
        public override void shutdown()
        {
            BaseClient.stopConnectionAttempt();
            this._shutdownEvent.Set();

            // Skipped when start was never called, since the thread is only created there.
            if (this._thread != null && this._thread.IsAlive)
            {
                // Waits at most 16 seconds; if run is still polling isShutdown after that, only a
                // warning is logged and the thread keeps running.
                bool success = this._thread.Join(MaxWaitBeforeAbortingThreads);
                if (!success)
                {
                    LoggerFactory.Log(this._logger, System.Diagnostics.TraceEventType.Warning, "OSIPI client thread did not end in time.");
                }
            }
        }

        /// <summary>
        /// run - the start point for the client's execution
        /// </summary>
        private void run()
        {
            bool connectFirstTime = true;
            // Milliseconds between passes: 5 seconds until the first successful connection, then
            // the configured reconnect interval.
            UInt32 retryInterval = 5000;

            while (!isShutdown())
            {
                // A failure here is only logged; the loop retries on its next pass after the wait.
                try
                {
                    if (_thing == null)
                    {
                        LoggerFactory.Log(this._logger, System.Diagnostics.TraceEventType.Verbose, "Initializing new OSIPI Thing: {0}", this._name);
                        _thing = new OSIPIThing(this._name, "OSIPI Thing Implementation", this, this.virtualDirectories);
                    }

                    // do the (potentially) long running step of binding and subscribing asynchronously
                    if (_thing != null && getThing(_thing.getBindingName()) == null)
                    {
                        LoggerFactory.Log(this._logger, System.Diagnostics.TraceEventType.Verbose, "Binding (async) OSIPI Thing: {0}", this._name);
                        bindThing(_thing);
                    }

                    // Stays true until the first connection succeeds, so the base connection is
                    // started again on any pass where no attempt is in progress.
                    if (connectFirstTime && !BaseClient.isConnectionInProgress())
                    {
                        LoggerFactory.Log(this._logger, System.Diagnostics.TraceEventType.Verbose, "Initiating connection to Platform for OSIPI Thing: {0}", this._name);
                        base.start();
                    }
                }
                catch (Exception eStart)
                {
                    LoggerFactory.Log(this._logger, System.Diagnostics.TraceEventType.Error, "Error while initializing new OSIPI Thing, or opening connection to Platform.", eStart);
                }

                if (isConnected())
                {
                    if (connectFirstTime)
                    {
                        // The configured interval is in seconds, e.g. 30 becomes a 30000 ms wait
                        // on every later pass.
                        retryInterval = this._config.ReconnectInterval * 1000;
                        connectFirstTime = false;
                    }

                    _thing.UpdateWritePermissions();
                }

                if (_shutdownEvent.WaitOne(Convert.ToInt32(retryInterval)))
                {
                    // Shutdown was requested: close the base connection and poll once a second
                    // until it reports shutdown, which also ends the outer loop.
                    base.shutdown();
                    while (!isShutdown())
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
        }
        #endregion
    }
}
