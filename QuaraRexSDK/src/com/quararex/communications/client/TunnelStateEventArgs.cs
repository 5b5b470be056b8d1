/*
 * Event data for a tunnel state change. The setters are internal, so only this assembly fills it
 * in. Subscribers read the started flag, identifiers, endpoint, times, byte counts and type.
 */
using System;
namespace  com.quararex.communications.client
{
	public class TunnelStateEventArgs : EventArgs
	{
		public bool Started {get; internal set;}
		public string TunnelId {get; internal set;}
		public string ThingName {get; internal set;}
		public string PeerName {get; internal set;}
		public string Host {get; internal set;}
		public short  Port {get; internal set;}
		public ulong StartTime {get; internal set;}
		public ulong EndTime {get; internal set;}
		public ulong BytesSent {get; internal set;}
		public ulong BytesReceived {get; internal set;}
		public string Type {get; internal set;}
	}
}
