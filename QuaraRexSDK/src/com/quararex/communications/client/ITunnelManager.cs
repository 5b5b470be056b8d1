/*
 * Declares a tunnel manager: setup from a client configurator, server updates, stopping tunnels,
 * shutdown, and a state-change event.
 */
using System;

namespace com.quararex.communications.client
{
	public interface ITunnelManager
	{
		event EventHandler<TunnelStateEventArgs> TunnelStateChanged;
		void Initialize(ClientConfigurator config);
		void UpdateTunnelServerInfo(String host, UInt16 port, String appkey);
		void Shutdown();
		void StopTunnel(String id, String msg);
		void StopAllTunnels();
	}
}
