/*
 * Passes tunnel settings from a ClientConfigurator to the twApi tunnel manager. It raises
 * TunnelStateChanged for each state report the library sends back through one stored callback. One
 * shared Instance exists; Initialize creates the library's manager, which the other calls and
 * Shutdown act on, and each nonzero result code becomes a TwApiException.
 */
using System;
using System.Diagnostics;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.logging;

namespace com.quararex.communications.client
{
	/// <summary>
	/// The tunnel manager of the twApi library: its tunnels' state changes are raised as TunnelStateChanged.
	/// </summary>
	public class TunnelManager : ITunnelManager
	{
		private static readonly TraceSource LOG = LoggerFactory.getLogger(typeof(TunnelManager));

		public static readonly TunnelManager Instance = new TunnelManager();

		/// <summary>
		/// Held in a field for the instance's lifetime, so the delegate handed to
		/// twWTunnelManager_Create stays reachable while the library may call it.
		/// </summary>
		private readonly TwApiWrapper.TwTunnelDelegate _callback;

		public event EventHandler<TunnelStateEventArgs> TunnelStateChanged;

		private TunnelManager()
		{
			// started arrives as a number and becomes a bool, and msg and userdata are not passed
			// on. With no subscribers, the report is dropped.
			_callback = (started, tid, thingName, peerName, host, port, startTime, endTime, bytesSent, bytesRcvd, type, msg, userdata) =>
				TunnelStateChanged?.Invoke(this, new TunnelStateEventArgs
				{
					Started = started != 0, TunnelId = tid, ThingName = thingName, PeerName = peerName, Host = host, Port = port,
					StartTime = startTime, EndTime = endTime, BytesSent = bytesSent, BytesReceived = bytesRcvd, Type = type
				});
		}

		public void Initialize(ClientConfigurator config)
		{
			Uri uri = new Uri(config.Uri);
			string appKey = null;
			// appKey stays null when the claims hold none.
			config.getSecurityClaims().getClaims().TryGetValue(RESTAPIConstants.PARAM_APPKEY, out appKey);
			// Missing certificate, key or X509 settings are replaced by empty objects, so their
			// fields pass as null or zero.
			CertFileInfo serverCert = config.ServerCertFileInfo ?? new CertFileInfo();
			CertFileInfo clientCert = config.ClientCertFileInfo ?? new CertFileInfo();
			KeyFileInfo key = config.ClientKeyFileInfo ?? new KeyFileInfo();
			X509FieldsInfo x509 = config.X509FieldsInfo ?? new X509FieldsInfo();
			// When the URI names no port, Uri.Port gives the scheme's default, such as 443 for
			// wss.
			int result = TwApiWrapper.twWTunnelManager_Create(uri.Host, (short)uri.Port, appKey,
				Convert.ToByte(config.AllowSelfSignedCertificates), Convert.ToByte(config.DisableCertValidation),
				x509.Subject_cn, x509.Subject_o, x509.Subject_ou, x509.Issuer_cn, x509.Issuer_o, x509.Issuer_ou,
				serverCert.FilePath, serverCert.CertType, clientCert.FilePath, key.FilePath, key.Passphrase, key.KeyType, _callback);
			Check(result, "twWTunnelManager_Create");
		}

		public void UpdateTunnelServerInfo(string host, ushort port, string appkey)
		{
			Check(TwApiWrapper.twTunnelManager_UpdateTunnelServerInfo(host, port, appkey), "twTunnelManager_UpdateTunnelServerInfo");
		}

		public void Shutdown()
		{
			TwApiWrapper.twWTunnelManager_Delete();
		}

		public void StopTunnel(string id, string msg)
		{
			Check(TwApiWrapper.twTunnelManager_StopTunnel(id, msg), "twTunnelManager_StopTunnel");
		}

		public void StopAllTunnels()
		{
			Check(TwApiWrapper.twTunnelManager_StopAllTunnels(), "twTunnelManager_StopAllTunnels");
		}

		private static void Check(int result, string function)
		{
			// For example, a result of 5 from twTunnelManager_StopTunnel throws a TwApiException
			// whose message names that function and the value 5.
			if (result != 0)
			{
				throw new TwApiException(result, "Error in the tunnel manager.", LOG, function + " returned {0}.", result);
			}
		}
	}
}
