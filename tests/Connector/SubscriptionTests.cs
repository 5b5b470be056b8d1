/*
 * Drives the connector's subscription services through a test platform and checks the connector's
 * output, its config file and the thing's properties. A class fixture starts one connector for all
 * these tests, so points and elements added by one test stay subscribed for the others; the tests
 * use different point names. Helpers build the parameter JSON the services expect and pull row
 * names out of results.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Connector
{
	/// <summary>One connector for the class: started once with the defaults, then restarted with writes disabled and a 1 s scan rate.</summary>
	public sealed class SubscribedConnector : ConnectorFixture
	{
		/// <summary>
		/// The first start writes the config file that is edited afterwards. Waiting for the
		/// writes-enabled message shows the connector reached the platform before it is stopped.
		/// Only the first settings row is changed.
		/// </summary>
		public SubscribedConnector()
		{
			Connector.StartBound(Platform);
			Platform.Wait(() => Platform.Output.Contains("write permissions of OSIPIThing: writes enabled"), "the write permissions");
			Connector.Stop();
			JObject config = JObject.Parse(File.ReadAllText(Config));
			config["Settings"]["rows"][0]["AFAttributeScanRate"] = "1000";
			config["Settings"]["rows"][0]["isWritePermissionsDisabled"] = true;
			File.WriteAllText(Config, config.ToString());
			Connector.StartBound(Platform);
		}

		public string Config { get { return Path.Combine(Connector.Folder, "OSIPIConnector.config"); } }
	}

	public class SubscriptionTests : IClassFixture<SubscribedConnector>
	{
		private readonly Platform _platform;
		private readonly SubscribedConnector _c;

		/// <summary>
		/// xUnit passes the shared fixture, so every test here talks to the same connector and
		/// platform.
		/// </summary>
		public SubscriptionTests(SubscribedConnector connector)
		{
			_c = connector;
			_platform = connector.Platform;
		}

		/// <summary>
		/// Calls a service on the connector's thing and returns the HTTP status with the response
		/// body; json is the parameter object, empty by default.
		/// </summary>
		private (HttpStatusCode Status, string Body) Call(string service, string json = "{}")
		{
			return _platform.Service(Support.Connector.Thing, service, json);
		}

		/// <summary>A PIPointItems table of the given rows as the parameter "items".</summary>
		private (HttpStatusCode Status, string Body) Points(string service, string rows, string more = "")
		{
			// Every field is declared as STRING in the data shape, whatever the row values are.
			// The value of more is appended inside the outer object after items, so it must start
			// with a comma.
			string fields = string.Join(",", new[] { "name", "Source", "BaseType", "SourceType" }.Select(f => $$"""
				"{{f}}":{"name":"{{f}}","description":"","baseType":"STRING"}
				"""));
			return Call(service, """{"items":{"dataShape":{"fieldDefinitions":{""" + fields + """}},"rows":[""" + rows + "]}" + more + "}");
		}

		private static string Point(string name, string source)
		{
			return $$"""{"name":"{{name}}","Source":"{{source}}","BaseType":"NUMBER","SourceType":"System.Double"}""";
		}

		/// <summary>
		/// Reads the thing's properties, or a single property when name is a path suffix such as
		/// /WatchListOfPoints, and returns the first row.
		/// </summary>
		private JToken Properties(string name = "")
		{
			return JObject.Parse(_platform.Send(HttpMethod.Get, "/Quararex/Things/OSIPIThing/Properties" + name).Body)["rows"][0];
		}

		/// <summary>
		/// Reads the name column of the top-level rows, or of the named table inside the object,
		/// such as a section of the config file.
		/// </summary>
		private static string[] Names(string json, string table = null)
		{
			JObject o = JObject.Parse(json);
			return (table == null ? o : o[table])["rows"].Select(r => (string)r["name"]).ToArray();
		}

		[Fact]
		public void SubscribedPointsArePushedKeptAndSurviveARestart()
		{
			string phase = """{"name":"Phase","Source":"BA:PHASE.1","BaseType":"STRING","SourceType":"System.String"}""";
			// The row with source no.such.tag sits among valid rows; the call still returns OK,
			// and only the other points are bound and checked.
			Assert.Equal(HttpStatusCode.OK, Points("AddPIPointsForSubscription", Point("removed", "no.such.tag") + "," + Point("sinusoid", "sinusoid") + "," + Point("BA_LEVEL_1", "BA:LEVEL.1") + "," + phase).Status);
			foreach (string name in new[] { "sinusoid", "BA_LEVEL_1", "Phase" })
			{
				Assert.Equal(HttpStatusCode.OK, Call("SetRemotePropertyBinding", $$"""{"propertyName":"{{name}}"}""").Status);
			}
			// Waits for the first values of the three bound points to appear in the thing's
			// properties.
			Platform.Wait(() => (double?)Properties()["sinusoid"] == 25.0 && (double?)Properties()["BA_LEVEL_1"] == 3.0 && (string)Properties()["Phase"] == "Phase3", "the current values", 10);
			// Except leaves any expected name missing from the list, so empty means both points
			// were saved in the config and are returned by the browse service.
			Assert.Empty(new[] { "sinusoid", "BA_LEVEL_1" }.Except(Names(File.ReadAllText(_c.Config), "OSIPIPointSubscriptions")));
			Assert.Empty(new[] { "sinusoid", "BA_LEVEL_1" }.Except(Names(Call("BrowseSubscribedPIPoints").Body)));

			// The value appended to sinusoid in afdata.json, in the connector folder, must reach
			// the property within the 1000 ms scan rate set by the fixture.
			string data = Path.Combine(_c.Connector.Folder, "afdata.json");
			JObject af = JObject.Parse(File.ReadAllText(data));
			((JArray)af.SelectToken("piServers[0].points[?(@.name=='sinusoid')].values")).Add(new JArray("2024-06-01T12:00:00Z", 61.5));
			File.WriteAllText(data, af.ToString());
			Platform.Wait(() => (double?)Properties()["sinusoid"] == 61.5, "the new value pushed within the scan rate", 5);

			Assert.Equal(0, _c.Connector.Stop());
			// Output before mark belongs to earlier starts, so only text after the restart counts;
			// the pushed values show the subscriptions were loaded from the config file.
			int mark = _platform.Output.Length;
			_c.Connector.StartBound(_platform);
			Platform.Wait(() => _platform.Output.Substring(mark).Contains("sinusoid=61.5") && _platform.Output.Substring(mark).Contains("BA_LEVEL_1=3"), "the values pushed after the restart", 10);
		}

		[Fact]
		public void AddingPointsRefusesADuplicateNameAndMissingFields()
		{
			// The first add succeeds; each row after that fails on its own with a 500 status and a
			// matching message in the connector output.
			Assert.Equal(HttpStatusCode.OK, Points("AddPIPointsForSubscription", Point("pump01_runhours", "pump01.runhours")).Status);
			foreach ((string row, string message) in new[] {
				(Point("pump01_runhours", "pump01.runhours"), "The name [pump01_runhours] already exists."),
				("""{"name":"cdt","BaseType":"NUMBER","SourceType":"System.Double"}""", "The source must be supplied."),
				("""{"name":"cdt","Source":"cdt158","SourceType":"System.Double"}""", "The base type must be supplied."),
				("""{"name":"cdt","Source":"cdt158","BaseType":"NUMBER"}""", "The source type must be supplied."),
				("""{"name":"cdt","Source":"cdt158","BaseType":"NUMBER","SourceType":"System.Dooble"}""", "The source type [System.Dooble] is invalid.") })
			{
				Assert.Equal(HttpStatusCode.InternalServerError, Points("AddPIPointsForSubscription", row).Status);
				Platform.Wait(() => _c.Connector.Output.Contains(message), message, 5);
			}
			Assert.DoesNotContain("cdt", Names(Call("BrowseSubscribedPIPoints").Body));
		}

		[Fact]
		public void RemovingPointsKeepsBoundOnesUnlessForced()
		{
			Assert.Equal(HttpStatusCode.OK, Points("AddPIPointsForSubscription", Point("cdt158", "cdt158") + "," + Point("pump01_flow", "pump01.flow")).Status);
			Assert.Equal(HttpStatusCode.OK, Call("SetRemotePropertyBinding", """{"propertyName":"pump01_flow"}""").Status);

			// Removing a mix of bound and unbound points fails as a whole call but still removes
			// the unbound cdt158, keeping only the bound pump01_flow.
			Assert.Equal(HttpStatusCode.InternalServerError, Points("RemovePIPointsFromSubscription", """{"name":"cdt158"},{"name":"pump01_flow"}""").Status);
			Platform.Wait(() => _c.Connector.Output.Contains("The following item(s) are bound and could not be removed:  [pump01_flow]."), "the message", 5);
			string[] subscribed = Names(Call("BrowseSubscribedPIPoints").Body);
			Assert.DoesNotContain("cdt158", subscribed);
			Assert.Contains("pump01_flow", subscribed);

			// forceRemove, passed through more, removes a bound point too. The point goes from the
			// config and from the thing's property definitions, while other properties such as
			// PIPointType remain.
			Assert.Equal(HttpStatusCode.OK, Points("RemovePIPointsFromSubscription", """{"name":"pump01_flow"}""", ""","forceRemove":true""").Status);
			Assert.DoesNotContain("pump01_flow", Names(File.ReadAllText(_c.Config), "OSIPIPointSubscriptions"));
			JObject properties = (JObject)JObject.Parse(Call("GetMetadata").Body)["rows"][0]["result"]["propertyDefinitions"];
			Assert.Contains("PIPointType", properties.Properties().Select(p => p.Name));
			Assert.DoesNotContain("pump01_flow", properties.Properties().Select(p => p.Name));
		}

		[Fact]
		public void AnAttributeChangeOfASubscribedElementFiresUpdatedAttributeValue()
		{
			Assert.Equal(HttpStatusCode.OK, Call("AddElementsForSubscription", """
				{"items":{"dataShape":{"fieldDefinitions":{"name":{"name":"name","description":"","baseType":"STRING"},
				"uniqueId":{"name":"uniqueId","description":"","baseType":"STRING"},"database":{"name":"database","description":"","baseType":"STRING"}}},
				"rows":[{"name":"Removed","uniqueId":"e1000000-0000-0000-0000-0000000000ff","database":"Plant"},{"name":"Mixer01","uniqueId":"e1000000-0000-0000-0000-000000000004","database":"Plant"}]}}
				""").Status);
			Assert.Contains("e1000000-0000-0000-0000-000000000004", JObject.Parse(File.ReadAllText(_c.Config))["OSIElementAttributeSubscriptions"]["rows"].Select(r => (string)r["uniqueId"]));

			// Writing an attribute of the subscribed element must come back as an
			// UpdatedAttributeValue event. Its row carries the element's uniqueId in elemName and
			// the value as the string 9.25.
			Assert.Equal(HttpStatusCode.OK, Call("UpdateAttributeValue", """{"attributeName":"Power","ElementUniqueId":"e1000000-0000-0000-0000-000000000004","valueAsNumber":9.25}""").Status);
			// Splitting by line makes both phrases match within one logged event rather than
			// anywhere in the output.
			Platform.Wait(() => _platform.Output.Split('\n').Any(line => line.Contains("event UpdatedAttributeValue fired on OSIPIThing")
				&& line.Contains("""
				"rows":[{"attrName":"Power","attrType":"Single","elemName":"e1000000-0000-0000-0000-000000000004","value":"9.25"}]
				""")), "the UpdatedAttributeValue event", 5);
		}

		[Fact]
		public void ThePlatformLearnsTheWritePermissionsSettingOnConnect()
		{
			// Needs no action of its own: the fixture's restart with writes disabled must be
			// reported to the platform.
			Platform.Wait(() => _platform.Output.Contains("write permissions of OSIPIThing: writes disabled"), "the write permissions", 10);
		}

		[Fact]
		public void ThePlatformReadsTheEnumerationsAndWritesTheWatchList()
		{
			// Each enumeration property is a table whose rows hold enumValue; one known member of
			// each is checked.
			JToken properties = Properties();
			foreach ((string name, string value) in new[] { ("PIPointType", "Float64"), ("AFSummaryTypes", "Average"), ("AFCalculationBasis", "TimeWeighted"),
				("AFTimestampCalculation", "MostRecentTime"), ("CalculationTypes", "PlotValue") })
			{
				Assert.Contains(value, properties[name]["rows"].Select(r => (string)r["enumValue"]));
			}

			JObject watchList = JObject.Parse("""
				{"dataShape":{"fieldDefinitions":{"pointName":{"name":"pointName","description":"","baseType":"STRING","ordinal":0,"aspects":{}},
				"intervalCountOrNumber":{"name":"intervalCountOrNumber","description":"","baseType":"INTEGER","ordinal":1,"aspects":{}}}},
				"rows":[{"pointName":"sinusoid","intervalCountOrNumber":24},{"pointName":"cdt158","intervalCountOrNumber":6}]}
				""");
			// The PUT body wraps the table in an object under the property name; reading the
			// property back must give the same rows.
			Assert.Equal(HttpStatusCode.OK, _platform.Send(HttpMethod.Put, "/Quararex/Things/OSIPIThing/Properties/WatchListOfPoints", new JObject { ["WatchListOfPoints"] = watchList }.ToString()).Status);
			Assert.True(JToken.DeepEquals(watchList["rows"], Properties("/WatchListOfPoints")["WatchListOfPoints"]["rows"]));
		}
	}
}
