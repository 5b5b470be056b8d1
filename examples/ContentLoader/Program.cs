using System;
using System.Threading;
using com.quararex.communications.client;
using com.quararex.communications.client.things;

namespace com.quararex.examples
{
	/// <summary>
	/// Binds the SDK's ContentLoaderVirtualThing to the platform, so that its services (GetText, GetJSON, PostJSON, ...)
	/// fetch from and post to URLs on the platform's behalf.
	/// Usage: ContentLoaderExample &lt;platform uri, e.g. ws://127.0.0.1:8080/Quararex/WS&gt; &lt;appKey&gt; [thingName]
	/// </summary>
	public class Program
	{
		public static void Main(string[] args)
		{
			ClientConfigurator config = new ClientConfigurator();
			config.Uri = args[0];
			config.Claims = com.quararex.communications.common.SecurityClaims.fromAppKey(args[1]);
			config.ConnectRetries = 3;

			ConnectedThingClient client = new ConnectedThingClient(config);
			client.bindThing(new ContentLoaderVirtualThing(args.Length > 2 ? args[2] : "ContentLoader", "Loads content from URLs", client));
			client.start();
			Console.WriteLine("Connected: " + client.isConnected());

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
			stop.WaitOne();
			client.shutdown();
		}
	}
}
