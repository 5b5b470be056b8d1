using System;
using System.Net;
using com.quararex.common.exceptions;
using com.quararex.communications.client;
using com.quararex.communications.common;
using Newtonsoft.Json.Linq;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Client
{
	public class ConnectedThingClientTests
	{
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
					Platform.Wait(() => platform.Service("TestGateway", "GetVersion").Status == HttpStatusCode.OK, "the gateway to be bound");

					var things = platform.Service("TestGateway", "GetRegisteredThings");
					Assert.Equal(HttpStatusCode.OK, things.Status);
					Assert.Contains(JObject.Parse(things.Body)["rows"], row => (string)row["name"] == "TestGateway");
					Assert.Equal(BaseClient.getVersion(), (string)JObject.Parse(platform.Service("TestGateway", "GetVersion").Body)["rows"][0]["result"]);
					Assert.False(string.IsNullOrEmpty((string)JObject.Parse(platform.Service("TestGateway", "GetSoftwareVersion").Body)["rows"][0]["result"]));
				}
				finally
				{
					client.shutdown();
				}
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
					Assert.Throws<TwApiException>(() => client.start());
					Assert.False(client.isConnected());
				}
				finally
				{
					client.shutdown();
				}
				Assert.Equal(HttpStatusCode.Unauthorized, platform.Service("OtherGateway", "GetVersion", "{}", "wrong-key").Status);
				Assert.Equal(HttpStatusCode.NotFound, platform.Service("OtherGateway", "GetVersion").Status);
			}
		}
	}
}
