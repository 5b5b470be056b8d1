using System;
using com.quararex.common;
using com.quararex.communications.common;

namespace com.quararex.communications.client
{
	/// <summary>
	///  Cross platform communications library configuration support. This
	///  class can be persisted between soft starts/reboots by serializing
	///  this object using native serialization api's provided by each destination
	///  platform.
	/// </summary>
	public class ClientConfigurator
	{
		/// <summary>
		/// The string values stored as the client type. The constructor starts every configurator
		/// as SDK and the setAs...Type methods switch between them. No setter here selects EMS, so
		/// it is reached only through setType.
		/// </summary>
		public static class ClientTypes
		{
			public static readonly string EMS = "EMSGateway";
			public static readonly string SDK = "SDKGateway";
			public static readonly string ConnectionServer = "ConnectionServer";
			public static readonly string QuararexServer = "QuararexServer";
		}

		internal static ushort DefaultPort = 443;


		internal static string DefaultResource = "/Quararex/WS";

		private string _type;

		/// <summary>
		///  Constructor. Default port for WebSockets communications library is 443.
		/// </summary>
		public ClientConfigurator()
		{
			// _type has no property; it is read and changed only through getType, setType and the
			// setAs...Type methods, and copyConfiguration carries it over.
			_type = ClientTypes.SDK;
			// A null Name makes BaseClient.hasGateway return false until a name is set.
			Name = null;
			// The default scheme is http, so BaseClient.start disables encryption for a
			// configurator whose Uri is left as is. An https or wss Uri skips that call.
			Uri = "http://localhost" + RESTAPIConstants.WEBSOCKET_RELATIVE_URI;

			// Claims starts as an empty SecurityClaims rather than null, so callers can fill it in
			// place.
			Claims = new SecurityClaims();

			MaxMessageSize = 64000; // Remote javascript APIs should support 8k chunks of data
			// Chunk and frame sizes start equal at 8192, which meets the rule that
			// MessageChunkSize must not exceed MessageFrameSize. When enlarging chunks, raise the
			// frame size as well.
			MessageChunkSize = 8192;
			MessageFrameSize = 8192;
			MessageTimeout = 10000;
			IdlePingRate = 45;
			PongTimeout = 10000;
			// Computed once from the default MessageTimeout: 10000 * 5 = 50000. Setting
			// MessageTimeout later does not update it, so set both together when changing the
			// timeout.
			StaleMsgCleanupRate = MessageTimeout * 5;
			ConnectTimeout = 10000;
			// -1 means retry without limit, and 0 means no retry. start passes the value to the
			// connect call as is.
			ConnectRetries = -1;
			StreamBlockSize = 256;
			OfflineMsgQueueSize = 16384;
			OfflineMsgStoreDir = "/opt/quararex";
			MaxConnectDelay = 10000;
			// The units are mixed: ReconnectInterval 60 is in seconds, while ConnectTimeout 10000
			// is in milliseconds.
			ReconnectInterval = 60;
			MaxMessages = 500;
			SocketReadTimeout = 10;
			MaxMsgHandlerThreadCount = 4;
			MaxApiTaskerThreadCount = 1;
			// Both start false, so certificate checks stay in force unless a caller opts out.
			AllowSelfSignedCertificates = false;
			DisableCertValidation = false;
			AutoReconnect = true;
			ForceConnectOnReadProperty = false;
			ForceConnectOnWriteProperty = false;
			ForceConnectOnInvokeService = false;
			ForceConnectOnFireEvent = false;
			// All force-connect flags start false, so by their documented behavior, operations
			// made while disconnected are queued rather than triggering a connect.
			ThrowOnOfflineMesssageSave = false;
		}

		/// <summary>
		/// Property used for getting the SecurityClaims object Must be an appKey, sessionToken, or Basic username and password.
		/// </summary>
		/// <value>Returns a SecurityClaims object including WebSocket connection parameters, such as an appKey, an Alternate authentication mechanism, Gateway Name and type, and  Message Encoding type</value>
		public SecurityClaims Claims {get; set;}

		/// <summary>
		/// Property used for gettins the flag that allows self-sign Certificates
		/// </summary>
		/// <value>True if self-signed certificates are allowed, otherwise false.</value>
		public bool AllowSelfSignedCertificates {get; set;}

		/// <summary>
		/// Property used for getting the connection timeout in milliseconds
		/// </summary>
		/// <value>The length of time the SDK should remain in connection elstablishment before closing the socket</value>
		public uint ConnectTimeout {get; set;}

		/// <summary>
		/// Property used for getting the reconnect interval in seconds
		/// </summary>
		/// <value>The length of time between attempts at connecting to the Server</value>
		public uint ReconnectInterval {get; set;}

		/// <summary>
		/// Property used for setting the rate at which connection pings are sent from the SDK to the Server
		/// </summary>
		/// <value>The length of time between pings. If the SDK is not communicating to the server within this period of time, it sends a ping</value>
		public uint IdlePingRate {get; set;}

		/// <summary>
		/// Property used for getting Maximum websocket message size in bytes
		/// </summary>
		/// <value>The maximum size available for allocation from the memory heap for online and offline messages</value>
		public uint MaxMessageSize {get; set;}

		/// <summary>
		/// Property used for getting Websocket message chunk size in bytes. Must be less than or equal to MessageFrameSize
		/// </summary>
		/// <value>The size of any chunk of data to be fed into the SDK layer</value>
		public ushort MessageChunkSize {get; set;}

		/// <summary>
		/// Property used for getting Websocket message frame size in bytes. Must be greater than or equal to MessageChunkSize
		/// </summary>
		/// <value>The size of a coherent group of message chunks</value>
		public ushort MessageFrameSize {get; set;}

		/// <summary>
		/// Property used for getting the Flag that disables SSL certificate validation. True in order to disable
		/// SSL validation
		/// </summary>
		/// <value>A boolean. True if you disable Certificate validation (insecure), otherwise false</value>
		public bool DisableCertValidation {get; set;}

		/// <summary>
		/// Property used for getting Optional path to server SSL certificate.
		/// </summary>
		/// <value>Returns an object containing the public certificate of a certificate authority (CA) to be used to generate a TLS connection</value>
		public CertFileInfo ServerCertFileInfo {get; set;}

		/// <summary>
		/// Property used for getting Optional path to client SSL certificate.
		/// </summary>
		/// <value>Returns an object containing the client certificate to be trusted by the server</value>
		public CertFileInfo ClientCertFileInfo {get; set;}

		/// <summary>
		/// Property used for getting Optional path to the client certificate key file.
		/// </summary>
		/// <value>Returns an object containing the client certificate private key used to identify the client and prove that the cerificate was issued correctly</value>
		public KeyFileInfo ClientKeyFileInfo {get; set;}

		/// <summary>
		/// Property used for getting an Optional X509 issuer and subject field
		/// override values. Required when using PEM format for x509 client certificates.
		/// </summary>
		/// <value>Returns an object containing information about the client issuer and subject Certificates so the server can trust the client</value>
		public X509FieldsInfo X509FieldsInfo {get; set;}

		/// <summary>
		/// Property used for getting an Optional proxy info definition
		/// </summary>
		/// <value>The value returned is an object containing information about a proxy server that will be involved in communications between the SDK and the platform</value>
		public ProxyInfo ProxyInfo  {get; set;}

		/// <summary>
		/// Property used for getting a Flag if the library should attempt to automatically
		/// reconnect to the websocket server if the connection is dropped.
		/// </summary>
		/// <value>If true, the Websocket attempts reconnection every Reconnect Interval</value>
		public bool AutoReconnect {get; set;}

		/// <summary>
		/// Property used for getting Number of times to reconnect. Only applicable if AutoReconnect = true.
		/// </summary>
		/// <value>Number of attempts the websocket will make to connect to the Server before giving up. If the value is -1, the system attempts connection infinitely. If the value is 0, the client does not retry</value>
		public short ConnectRetries {get; set;}

		/// <summary>
		/// Property used for getting an Optional configuration settings for the number of times
		/// to use the connection on/off.
		/// </summary>
		/// <value>Returns an object that contains information about the duty cycle (power up/power down) for the Websocket connection to Server</value>
		public DutyCycleInfo DutyCycleInfo {get; set;}

		/// <summary>
		/// Property used for getting the Optional tunnel manager configuration information.
		/// Required only in order to use tunnel features.
		/// </summary>
		/// <value>Returns an object containing information regarding the SDK client and how Things will tunnel (SSH) to the Server</value>
		public TunnelManagerInfo TunnelManagerInfo {get; set;}

		/// <summary>
		/// Property used for getting the Optional file transfer configuration information.
		/// Required only in order to use file transfer features.
		/// </summary>
		/// <value>Returns an object containing information about the client Things and the type and size of files that they are transferring to the Server</value>
		public FileTransferInfo FileTransferInfo {get; set;}

		/// <summary>
		/// Property used for getting or setting the flag indicating if this client should reconnect
		/// to the platform when an vthing tries to read a property value while we are disconnected.
		/// </summary>
		/// <value>If true, the vthing will attempt to connect to the platform instance so it can query for the latest value instead of using cached data</value>
		public bool ForceConnectOnReadProperty {get; set;}

		/// <summary>
		/// Property used for getting or setting the flag indicating if this client should reconnect
		/// to the platform when an vthing tries to write a property value while we are disconnected.
		/// </summary>
		/// <value>If true, the SDK client will automatically send updates of the current value of properties to the platform. If false, updates are queued until connection is established</value>
		public bool ForceConnectOnWriteProperty {get; set;}

		/// <summary>
		/// Property used for getting or setting the flag indicating if this client should reconnect
		/// to the platform when an vthing tries to invoke a service while we are disconnected.
		/// </summary>
		/// <value>If true, the SDK client will immediately connect and transmit service invocation messages to the server when a service is invoked. If false, service messages are queued until connection is established</value>
		public bool ForceConnectOnInvokeService {get; set;}

		/// <summary>
		/// Property used for getting or setting the flag indicating if this client should reconnect
		/// to the platform when an vthing tries to fire an event while we are disconnected.
		/// </summary>
		/// <value>If true, the SDK client will immediately connect and transmit fired events to the server. If false, events are queued until connection is established</value>
		public bool ForceConnectOnFireEvent {get; set;}

		/// <summary>
		/// Property used for getting Time to wait before expiring a message.
		/// </summary>
		/// <value>Length of time before a message is abandonded during a websocket connection before being sent.</value>
		public uint MessageTimeout {get; set;}

		/// <summary>
		/// Property used for getting Time to wait before considering a connection broken. The websocket
		/// will detect broken connections by sending a "ping" request each Idle Ping Rate time period.
		/// This value controls how long to wait before flagging this connection as broken.
		/// </summary>
		/// <value>The time the client has to receive a response to an idle ping message before flagging the connection as "broken"</value>
		public uint PongTimeout {get; set;}

		/// <summary>
		/// Property used for getting How frequently to check for and delete stale messages. Stale means an 
		/// outbound message has expired before it was sent.
		/// </summary>
		/// <value>The time before a message that has not been transmitted is removed from the SDK memory heap memory space</value>
		public uint StaleMsgCleanupRate {get; set;}

		/// <summary>
		/// Property used for getting  The size in bytes of a single chunk of a stream.
		/// </summary>
		/// <value>Stream blocks specify how large of an area in memory will be allocated in order to process incoming and outgoing data streams</value>
		public ushort StreamBlockSize {get; set;}

		/// <summary>
		/// Property used for getting Maximum size of the offline message queue.
		/// </summary>
		/// <value>The maximum size of the SDK heap memory space is used for processing online and offline messages</value>
		public uint OfflineMsgQueueSize {get; set;}

		/// <summary>
		/// Property used for getting Directory where offline message data files are stored.
		/// </summary>
		/// <value>Could be any directory in an embedded file system</value>
		public string OfflineMsgStoreDir {get; set;}

		/// <summary>
		/// Property used for getting Maximum wait time for reconnect delay.
		/// </summary>
		/// <value>The maximum wait time for reconnect delay. This is the time the SDK will take to reconnect to the Server after a reconnect event</value>
		public uint MaxConnectDelay {get; set;}

		/// <summary>
		/// Property used for getting Maximum number of messages to allow in the queues.
		/// </summary>
		/// <value>The maximum amount of messages of any type allowed in memory at one time for the SDK</value>
		public uint MaxMessages {get; set;}

		/// <summary>
		/// Property used for getting Socket timeout during websocket reads. If a message is not received during this timeframe the SDK will close the connection and throw a socket timeout error.
		/// </summary>
		/// <value>This value is the length of time the SDK will wait to receive a subsequent message chunk after receiving an initial message chunk</value>
		public uint SocketReadTimeout {get; set;}

		/// <summary>
		/// Property used for getting Number of threads to use for handling incoming messages from the server.
		/// </summary>
		/// <value>The number of concurrent threads the SDK will execute when processing messages from the QuaraRex Platform</value>
		public uint MaxMsgHandlerThreadCount {get; set;}

		/// <summary>
		/// Property used for getting Number of threads to use for handling Virtual Things APIs.
		/// </summary>
		/// <value>The number of concurrent threads the SDK will execute when APIs on the VirtualThing are invoked</value>
		public uint MaxApiTaskerThreadCount {get; set;}

        /// <summary>
        /// Determines if messages saved to the offline queue should
        /// raise exceptions. If the SDK doesnt throw Exceptions the subscribing client will not get any errors from the SDK API. Errors from
	/// transmitting the payload will always be generated by the api wrapper.
        /// </summary>
        public bool ThrowOnOfflineMesssageSave {get; set;}

		/// <summary>
		/// The path to the URL.
		/// </summary>
		public string Uri {get; set;}

        /// <summary>
        /// An arbitrary name for the client configurator. May be useful when registering with a multi-client
        /// container.
        /// </summary>
		public string Name {get; set;}
		
		#region DEPRECATED
		/// <summary>
		/// These accessors wrap the properties above and read or write the same values, so old and
		/// new call styles can be mixed.
		/// </summary>
		[Obsolete("Deprecated, use Claims property instead.")]
		public SecurityClaims getSecurityClaims()
		{
			return Claims;
		}

		/// <summary>
		/// Parses Uri on each call. A null Uri throws ArgumentNullException, and a relative or
		/// malformed one throws UriFormatException.
		/// </summary>
		public System.Uri toUri ()
		{
			return new System.Uri(getUri());
		}

		[Obsolete("Deprecated, use Uri property instead.")]
		public string getUri()
		{
			return Uri;
		}

		/// <summary>
		/// Maps only to AllowSelfSignedCertificates; DisableCertValidation is a separate flag these
		/// methods do not touch.
		/// </summary>
		[Obsolete("Deprecated, use AllowSelfSignedCertificates property instead.")]
		public bool ignoreSSLErrors()
		{
			return AllowSelfSignedCertificates;
		}

		[Obsolete("Deprecated, use IdlePingRate property instead.")]
		public uint getIdlePingRate()
		{
			return IdlePingRate;
		}

		[Obsolete("Deprecated, use ConnectTimeout property instead.")]
		public uint getConnectTimeout()
		{
			return ConnectTimeout;
		}

		[Obsolete("Deprecated, use ReconnectInterval property instead.")]
		public uint getReconnectInterval()
		{
			return ReconnectInterval;
		}

		[Obsolete("Deprecated, use Name property instead.")]
		public string getName()
		{
			return Name;
		}

		/// <summary>
		/// Not marked obsolete: there is no property for the type, so this and setType remain its
		/// accessors.
		/// </summary>
		public string getType()
		{
			return _type;
		}

		[Obsolete("Deprecated, use AllowSelfSignedCertificates property instead.")]
		public void ignoreSSLErrors(bool value)
		{
			AllowSelfSignedCertificates = value;
		}

		[Obsolete("Deprecated, use Claims property instead.")]
		public void setSecurityClaims(SecurityClaims value)
		{
			Claims = value;
		}

		[Obsolete("Deprecated, use Uri property instead.")]
		public void setUri(string uri)
		{
			Uri = uri;
		}

		[Obsolete("Deprecated, use IdlePingRate property instead.")]
		public void setIdlePingRate(uint value)
		{
			IdlePingRate = value;
		}

		[Obsolete("Deprecated, use ConnectTimeout property instead.")]
		public void setConnectTimeout(uint connectTimeout)
		{
			ConnectTimeout = connectTimeout;
		}

		[Obsolete("Deprecated, use ReconnectInterval property instead.")]
		public void setReconnectInterval(uint reconnectInterval)
		{
			ReconnectInterval = reconnectInterval;
		}

		[Obsolete("Deprecated, use Name property instead.")]
		public void setName(string value)
		{
			Name = value;
		}

		/// <summary>
		/// Any string is accepted; the ClientTypes values are the ones the setAs...Type methods
		/// use.
		/// </summary>
		public void setType(string value)
		{
			_type = value;
		}

		public void setAsSDKType()
		{
			setType(ClientTypes.SDK);
		}

		public void setAsConnectionServerType()
		{
			setType(ClientTypes.ConnectionServer);
		}

		public void setAsQuararexServerType()
		{
			setType(ClientTypes.QuararexServer);
		}
		#endregion

		/// <summary>
		/// Builds a new configurator and overwrites the constructor defaults with this one's
		/// values. The initializer runs after the constructor, so a member left out of this list
		/// keeps its default in the copy; add each new property here. Values are assigned as they
		/// are, with no cloning of the settings objects.
		/// </summary>
		public ClientConfigurator copyConfiguration ()
		{
			return new ClientConfigurator
			{
				Uri = Uri,
				ConnectTimeout = ConnectTimeout,
				ReconnectInterval = ReconnectInterval,
				Claims = Claims,
				AllowSelfSignedCertificates = AllowSelfSignedCertificates,
				MaxMessageSize = MaxMessageSize,
				MessageChunkSize = MessageChunkSize,
				MessageFrameSize = MessageFrameSize,
				DisableCertValidation = DisableCertValidation,
				ServerCertFileInfo = ServerCertFileInfo,
				ClientCertFileInfo = ClientCertFileInfo,
				ClientKeyFileInfo = ClientKeyFileInfo,
				X509FieldsInfo = X509FieldsInfo,
				ProxyInfo = ProxyInfo,
				AutoReconnect = AutoReconnect,
				ConnectRetries = ConnectRetries,
				DutyCycleInfo = DutyCycleInfo,
				ForceConnectOnReadProperty = ForceConnectOnReadProperty,
				ForceConnectOnWriteProperty = ForceConnectOnWriteProperty,
				ForceConnectOnInvokeService = ForceConnectOnInvokeService,
				ForceConnectOnFireEvent = ForceConnectOnFireEvent,
				TunnelManagerInfo = TunnelManagerInfo,
				FileTransferInfo = FileTransferInfo,
				MessageTimeout = MessageTimeout,
				PongTimeout = PongTimeout,
				StaleMsgCleanupRate = StaleMsgCleanupRate,
				StreamBlockSize = StreamBlockSize,
				OfflineMsgQueueSize = OfflineMsgQueueSize,
				OfflineMsgStoreDir = OfflineMsgStoreDir,
				MaxConnectDelay = MaxConnectDelay,
				MaxMessages = MaxMessages,
				SocketReadTimeout = SocketReadTimeout,
				ThrowOnOfflineMesssageSave = ThrowOnOfflineMesssageSave,
				IdlePingRate = IdlePingRate,
				Name = Name,
				_type = _type,
				MaxMsgHandlerThreadCount = MaxMsgHandlerThreadCount,
				MaxApiTaskerThreadCount = MaxApiTaskerThreadCount
			};
		}
	}
}
