/*
 * Wraps a client's twApi connection. start() initializes the API from the ClientConfigurator,
 * turns off TLS for ws or http URIs and connects. shutdown() disconnects if connected and shuts
 * the API down. Service calls and events go to the API with the configurator's flags for
 * connecting on demand and for offline messages.
 */
using System;
using System.Diagnostics;
using com.quararex.common.logging;
using com.quararex.types;
using com.quararex.types.collections;
using QuararexEntityTypes = com.quararex.relationships.RelationshipTypes.QuararexEntityTypes;

namespace com.quararex.communications.client
{
	/// <summary>
	/// The connection of a client to the QuaraRex platform, through the twApi library:
	/// start() initializes the API from the ClientConfigurator and connects, shutdown() disconnects and
	/// shuts the API down; services are invoked and events fired on the platform's entities.
	/// </summary>
	public class BaseClient
	{
		private static readonly TraceSource LOG = LoggerFactory.getLogger(typeof(BaseClient));

		protected ClientConfigurator _config;

		/// <summary>
		/// Volatile, so a thread polling isShutdown() sees a change that shutdown() makes on
		/// another thread.
		/// </summary>
		private volatile bool _isShutdown = false;

		public BaseClient(ClientConfigurator config)
		{
			_config = config;
		}

		public virtual void start()
		{
			// Cleared first, so a restarted client reports itself running again.
			_isShutdown = false;
			TwApiWrapper.Initialize(_config);
			string scheme = new Uri(_config.Uri).Scheme;
			// Encryption is turned off after Initialize and before Connect; any other scheme keeps
			// TLS.
			if (scheme == "ws" || scheme == "http")
			{
				TwApiWrapper.DisableEncryption();
			}
			LoggerFactory.Log(LOG, TraceEventType.Information, "Connecting to {0}", _config.Uri);
			TwApiWrapper.Connect(_config.ConnectTimeout, _config.ConnectRetries);
		}

		public virtual void shutdown()
		{
			try
			{
				if (isConnected())
				{
					TwApiWrapper.Disconnect("Client shutdown");
				}
				TwApiWrapper.Shutdown();
			}
			finally
			{
				// Set in finally, so even a failing disconnect or API shutdown marks the client as
				// shut down, which ends Program's wait loop.
				_isShutdown = true;
			}
		}

		public static void stopConnectionAttempt()
		{
			TwApiWrapper.StopConnectionAttempt();
		}

		public static bool isConnectionInProgress()
		{
			return TwApiWrapper.IsConnectionInProgress();
		}

		public static string getVersion()
		{
			// Major, minor and build numbers of this assembly, such as "1.2.3".
			return typeof(BaseClient).Assembly.GetName().Version.ToString(3);
		}

		public bool isShutdown()
		{
			return _isShutdown;
		}

		public bool isConnected()
		{
			return TwApiWrapper.IsConnected();
		}

		public ClientConfigurator getClientConfigurator()
		{
			return _config;
		}

		public bool hasGateway()
		{
			// The client has a gateway when the configurator holds a non-empty name.
			return !String.IsNullOrEmpty(_config.getName());
		}

		public string getGatewayName()
		{
			return _config.getName();
		}

		public InfoTable invokeService(QuararexEntityTypes entityType, string entityName, string serviceName, ValueCollection parameters, int timeout)
		{
			InfoTable result;
			TwApiWrapper.InvokeService(entityType, entityName, serviceName, parameters.toInfoTable(), out result, timeout,
				_config.ForceConnectOnInvokeService, _config.ThrowOnOfflineMesssageSave);
			return result;
		}

		public void fireEvent(QuararexEntityTypes entityType, string entityName, string eventName, ValueCollection parameters, int timeout)
		{
			TwApiWrapper.FireEvent(entityType, entityName, eventName, parameters.toInfoTable(), timeout,
				_config.ForceConnectOnFireEvent, _config.ThrowOnOfflineMesssageSave);
		}
	}
}
