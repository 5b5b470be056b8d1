/*
 * Drives a ConnectedThingClient against a local Platform and checks the result through the
 * platform's REST service calls. Client builds every client the same way, so the tests differ only
 * in app key and gateway name. Each test shuts the client down in finally, before the Platform is
 * disposed, so this happens even after a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using com.quararex.common.exceptions;
using com.quararex.communications.client;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.communications.common;
using Newtonsoft.Json.Linq;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Client
{
	public class ConnectedThingClientTests
	{
		/// <summary>
		/// Points the client at the platform's URI, authenticates it with the given app key and
		/// registers it under the gateway name.
		/// </summary>
		private static ConnectedThingClient Client(Platform platform, string key, string gateway)
		{
			ClientConfigurator config = new ClientConfigurator();
			config.Uri = platform.Uri;
			config.Claims = SecurityClaims.fromAppKey(key);
			config.Name = gateway;
			config.ConnectRetries = 1;
			return new ConnectedThingClient(config);
		}

		[Fact]
		public void GatewayIsBoundAndAnswersThroughThePlatform()
		{
			using (Platform platform = new Platform())
			{
				ConnectedThingClient client = Client(platform, Platform.Key, "TestGateway");
				try
				{
					client.start();
					Assert.True(client.isConnected());
					// Being connected does not yet mean the platform routes services to the
					// gateway, so the test polls GetVersion until it answers 200 before asserting
					// anything else.
					Platform.Wait(() => platform.Service("TestGateway", "GetVersion").Status == HttpStatusCode.OK, "the gateway to be bound");

					var things = platform.Service("TestGateway", "GetRegisteredThings");
					Assert.Equal(HttpStatusCode.OK, things.Status);
					Assert.Contains(JObject.Parse(things.Body)["rows"], row => (string)row["name"] == "TestGateway");
					// The version relayed by the platform must match the one the client library
					// reports locally, which shows the call reached this client.
					Assert.Equal(BaseClient.getVersion(), (string)JObject.Parse(platform.Service("TestGateway", "GetVersion").Body)["rows"][0]["result"]);
					Assert.False(string.IsNullOrEmpty((string)JObject.Parse(platform.Service("TestGateway", "GetSoftwareVersion").Body)["rows"][0]["result"]));
				}
				finally
				{
					client.shutdown();
				}
				// This check sits after finally, so the disconnect is asserted only when the body
				// passed.
				Assert.False(client.isConnected());
			}
		}

		[Fact]
		public void WrongAppKeyIsRefusedAndAnUnboundThingIsNotFound()
		{
			using (Platform platform = new Platform())
			{
				ConnectedThingClient client = Client(platform, "wrong-key", "OtherGateway");
				try
				{
					// The wrong key makes start throw TwApiException, and the client stays
					// disconnected.
					Assert.Throws<TwApiException>(() => client.start());
					Assert.False(client.isConnected());
				}
				finally
				{
					client.shutdown();
				}
				// The fourth argument is the key for the REST call itself. The wrong key is
				// refused with 401, while the right key gets 404 because the gateway was never
				// bound.
				Assert.Equal(HttpStatusCode.Unauthorized, platform.Service("OtherGateway", "GetVersion", "{}", "wrong-key").Status);
				Assert.Equal(HttpStatusCode.NotFound, platform.Service("OtherGateway", "GetVersion").Status);
			}
		}

		[Fact]
		public void FileTransferThingsKeepTheirDirectoriesAndEventsToThemselves()
		{
			string folder = Directory.CreateTempSubdirectory("outbox").FullName;
			File.WriteAllText(Path.Combine(folder, "a.txt"), "level 3");
			using (Platform platform = new Platform())
			{
				ConnectedThingClient client = Client(platform, Platform.Key, "FilesGateway");
				try
				{
					// Sender maps the virtual directory "out" to the temp folder, and Other has no
					// directories. Both use the same client and are created before start.
					FileTransferVirtualThing sender = new FileTransferVirtualThing("Sender", "", client, new Dictionary<string, string> { { "out", folder } });
					FileTransferVirtualThing other = new FileTransferVirtualThing("Other", "", client, null);
					// Adding "out" again with another path must not replace the first mapping, so
					// getVirtualPath still resolves "/out" to the temp folder.
					sender.AddVirtualDirectory("out", "/elsewhere");
					Assert.Equal(folder, sender.getVirtualPath("/out"));

					int sent = 0, elsewhere = 0;
					sender.FileTransferStateChanged += (s, e) => sent++;
					other.FileTransferStateChanged += (s, e) => elsewhere++;
					client.start();
					// Sending from Sender must raise exactly one state change on Sender and none
					// on Other, even though the two share a client.
					sender.SendFile("/out", "a.txt", "Repository", "/", "a.txt", 10000, false);
					Assert.Equal((1, 0), (sent, elsewhere));
				}
				finally
				{
					client.shutdown();
					// The temp folder and its file are removed after shutdown.
					Directory.Delete(folder, true);
				}
			}
		}
	}
}
