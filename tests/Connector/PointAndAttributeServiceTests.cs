/*
 * Tests attribute edits, PI point services and history calculations on a small data file written
 * by PointDataFixture. The fixture writes afdata.json and starts the connector once for the whole
 * class, so edits made by one test stay visible to the others, and the tests work on different
 * points and attributes. Call sends a service with JSON written using ' for ", and Table builds an
 * INFOTABLE argument. Series renders value rows as UTC "HH:mm=value" text for compact assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using OSIPIConnector.Tests.Support;
using Xunit;

namespace OSIPIConnector.Tests.Connector
{
	/// <summary>One platform and connector, on the data below, for the attribute edit, PI point and history services.</summary>
	public sealed class PointDataFixture : ConnectorFixture
	{
		/// <summary>
		/// Id of the single element, P1, whose attributes mix point references (Flow to a.flow,
		/// Level to h.level) with static values.
		/// </summary>
		public const string E = "e0000000-0000-0000-0000-000000000001";

		public PointDataFixture()
		{
			// h.temp has a 'Shutdown' state at 02:00 among its numbers, and h.level has three
			// values six hours apart, which the summary tests use. Quotes are written as ' and
			// replaced by " before the file is written.
			File.WriteAllText(Path.Combine(Connector.Folder, "afdata.json"), ("{'piServers':[{'name':'PISRV01','points':["
				+ "{'name':'h.temp','id':1,'pointType':'Float64','values':[['2024-06-01T00:00:00Z',10],['2024-06-01T01:00:00Z',20],['2024-06-01T02:00:00Z','Shutdown'],['2024-06-01T03:00:00Z',40],['2024-06-01T04:00:00Z',30]]},"
				+ "{'name':'h.level','id':2,'pointType':'Float64','values':[['2024-06-01T00:00:00Z',2],['2024-06-01T06:00:00Z',3.5],['2024-06-01T12:00:00Z',3]]},"
				+ "{'name':'a.flow','id':3,'pointType':'Float64','values':[['2024-06-01T00:00:00Z',5]]},{'name':'a.count','id':4,'pointType':'Int32','values':[['2024-06-01T00:00:00Z',7]]}]}],"
				+ "'afSystems':[{'name':'AFSRV01','uoms':['m','kW'],'databases':[{'name':'Plant','elementTemplates':[{'name':'Pump','attributeTemplates':[{'name':'Flow','type':'Double','uom':'m'}]}],"
				+ "'elements':[{'id':'" + E + "','name':'P1','template':'Pump','attributes':[{'name':'Flow','point':'a.flow'},{'name':'Model','type':'String','value':'X1'},"
				+ "{'name':'Installed','type':'DateTime','value':'2020-01-01T00:00:00Z'},{'name':'Power','type':'Single','uom':'kW','value':7.5},{'name':'Level','point':'h.level'},{'name':'Max Speed','type':'Int32','value':1450}]}]}]}]}").Replace('\'', '"'));
			Environment.SetEnvironmentVariable("TZ", "America/New_York"); // the answers must not hang on the connector's time zone
			// TZ is cleared in finally, even if the start fails, so processes started later do not
			// inherit it.
			try { Connector.StartBound(Platform); }
			finally { Environment.SetEnvironmentVariable("TZ", null); }
		}
	}

	public class PointAndAttributeServiceTests : IClassFixture<PointDataFixture>
	{
		private const string E = PointDataFixture.E;
		private readonly PointDataFixture _f;

		public PointAndAttributeServiceTests(PointDataFixture f)
		{
			_f = f;
		}

		/// <summary>Calls a service as a platform user does (JSON written with ' for "); the result rows when it answers 200.</summary>
		private JArray Call(string service, string json, HttpStatusCode status = HttpStatusCode.OK)
		{
			// The expected status is passed on to Platform.Rows. The error test passes 500 and
			// ignores the returned rows.
			return _f.Platform.Rows(Support.Connector.Thing, service, json.Replace('\'', '"'), status);
		}

		/// <summary>An INFOTABLE parameter of STRING fields, its data shape as a user writes it (no descriptions).</summary>
		private static string Table(string fields, params string[] rows)
		{
			// Table("name", "{'name':'Flow'}") gives
			// {'dataShape':{'fieldDefinitions':{'name':{'name':'name','baseType':'STRING'}}},'rows':[{'name':'Flow'}]}.
			return "{'dataShape':{'fieldDefinitions':{" + string.Join(",", fields.Split(',').Select(f => "'" + f + "':{'name':'" + f + "','baseType':'STRING'}")) + "}},'rows':[" + string.Join(",", rows) + "]}";
		}

		/// <summary>OSIPI.AFValue rows as "HH:mm=value" (the state when there is no value).</summary>
		private static string Series(JToken rows)
		{
			// FromUnixTimeMilliseconds yields UTC, so the hours read the same in any zone the test
			// runs in. A row without a value falls back to its state.
			return string.Join(" ", rows.Select(r => DateTimeOffset.FromUnixTimeMilliseconds((long)r["timestamp"]).ToString("HH:mm") + "=" + (r["value"] ?? r["state"])));
		}

		/// <summary>An attribute of the element as GetAFElement lists it.</summary>
		private JToken Attribute(string name)
		{
			// Each call reads the element afresh from the connector, so it sees edits made earlier
			// in the test.
			return Call("GetAFElement", "{'database':'Plant','elementId':'" + E + "'}")[0]["attributes"]["rows"].First(a => (string)a["name"] == name);
		}

		[Fact]
		public void AttributeEditsAreWrittenAndReadBack()
		{
			JArray result = Call("UpdateAFAttributes", "{'uniqueID':'" + E + "','afAttributeInfoTable':" + Table("name,description,valueType,uom,value",
				"{'name':'Model','description':'Maker model','valueType':'String','uom':'','value':'X2'}", "{'name':'Flow','valueType':'Double','uom':'m','value':'1'}") + "}");
			// The Model row succeeds, while the Flow row fails because Flow takes its value from a
			// PI point.
			Assert.Equal("True Success|False Could not edit value due to pi tag reference", string.Join("|", result.Select(r => r["Success"] + " " + r["Message"])));
			Assert.True((bool)Call("CheckIFAttributeHasTemplate", "{'uniqueID':'" + E + "','afAttributeInfoTable':" + Table("name", "{'name':'Flow'}") + "}")[0]["result"]);
			Assert.False((bool)Call("CheckIFAttributeHasTemplate", "{'uniqueID':'" + E + "','afAttributeInfoTable':" + Table("name", "{'name':'Power'}") + "}")[0]["result"]);
			Call("UpdateAFAttributeValue", "{'uniqueID':'" + E + "','attrNameSanitized':'Power','attrValue':'8.5'}");
			// The sanitized name MaxSpeed reaches the attribute named Max Speed, as the 1500 read
			// back below shows.
			Call("UpdateAFAttributeValue", "{'uniqueID':'" + E + "','attrNameSanitized':'MaxSpeed','attrValue':'1500'}");
			Call("UpdateAttributeValue", "{'attributeName':'Installed','ElementUniqueId':'" + E + "','valueAsDate':'2024-01-02T03:04:05Z'}");
			// Unlike the table edit above, this service does set Flow, which then reads back as 6.
			Call("UpdateAttributeValue", "{'attributeName':'Flow','ElementUniqueId':'" + E + "','valueAsNumber':6}");
			// Count takes its value, 7, from a.count, and its unit m from the call.
			Call("CreateAttributeFromPIPoint", "{'attributeName':'Count','ElementUniqueId':'" + E + "','pointName':'a.count','uom':'m'}");

			Assert.Equal("Maker model", (string)Attribute("Model")["description"]);
			Assert.Equal("X2 8.5 6 7 1500", string.Join(" ", new[] { "Model", "Power", "Flow", "Count", "Max Speed" }.Select(n => (string)Attribute(n)["value"])));
			Assert.Contains("2024", (string)Attribute("Installed")["value"]);
			Assert.Equal("m", (string)Attribute("Count")["uom"]);
			Assert.Equal(new[] { "m", "kW" }, Call("GetDefaultUoMs", "{}").Select(r => (string)r["item"]));

			// The edit is still read back after the cache is cleared, so it was not held only in
			// the cache.
			Call("ClearAFCache", "{}");
			Assert.Equal("X2", (string)Attribute("Model")["value"]);
		}

		[Fact]
		public void PointsAreFoundCreatedOnceAndRead()
		{
			// The query a. matches the two points whose names start with a., returned in data
			// order.
			Assert.Equal(new[] { "a.flow", "a.count" }, Call("GetPIPoints", "{'query':'a.','loadAttributes':false}").Select(r => (string)r["pointName"]));
			JToken created = Call("CreatePIPoint", "{'pointName':'n.new','piPointType':'Float32'}").Single();
			Assert.Equal("n.new Float32 Quararex created point", created["pointName"] + " " + created["pointType"] + " " + created["descriptor"]);
			// Creating the same point again returns no rows, and the wildcard query then finds the
			// point once.
			Assert.Empty(Call("CreatePIPoint", "{'pointName':'n.new','piPointType':'Float32'}"));
			Assert.Single(Call("GetPIPoints", "{'query':'n.*'}"));
			Assert.Equal(7.0, (double)Call("GetCurrentValueByPIPontName", "{'pointName':'a.count'}")[0]["result"]);
		}

		[Fact]
		public void HistoryIsComputedFromTheRecordedValues()
		{
			string range = "'startDate':'2024-06-01T00:00:00Z','endDate':";
			// The end date is given in Unix milliseconds and falls on the 03:00 sample. That
			// sample is included and the 04:00 value is not.
			Assert.Equal("00:00=10 01:00=20 02:00=Shutdown 03:00=40", Series(Call("GetRecordedValuesByPointName", "{'pointName':'h.temp'," + range + "1717210800000,'maxCount':0}")));
			// Three values from 00:00 to 01:00 fall at 00:00, 00:30 and 01:00. The value at 00:30
			// lies halfway between 10 and 20, giving 15.
			Assert.Equal("00:00=10 00:30=15 01:00=20", Series(Call("GetInterpolatedValuesByPointName", "{'pointName':'h.temp'," + range + "'2024-06-01T01:00:00Z','numberOfValues':3}")));
			// One plot interval keeps the first value (10), the maximum (40 at 03:00) and the last
			// value (30); 20 and the Shutdown state are dropped.
			Assert.Equal("00:00=10 03:00=40 04:00=30", Series(Call("GetPlotValuesByPointName", "{'pointName':'h.temp'," + range + "'2024-06-01T04:00:00Z','intervals':1}")));
			// Level is the attribute that references h.level, so the element's plot values are
			// that point's three values.
			Assert.Equal("00:00=2 06:00=3.5 12:00=3", Series(Call("GetPlotValuesByElementAttributeName", "{'attributeName':'Level','ElementUniqueId':'" + E + "'," + range + "'2024-06-01T12:00:00Z','intervals':1}")));

			Func<string, string, string, JToken> summary = (type, basis, time) => Call("GetSummaryValuesByPointName", "{'pointName':'h.level'," + range
				+ "'2024-06-01T12:00:00Z','AFSummaryType':'" + type + "','AFCalculationBasis':'" + basis + "','AFTimestampCalculation':'" + time + "'}").Single();
			// Time-weighted, the line from 2 to 3.5 averages 2.75 over the first six hours and the
			// line from 3.5 to 3 averages 3.25 over the next six. That gives 3, stamped at the
			// start, 00:00.
			Assert.Equal("00:00=3", Series(new JArray(summary("Average", "TimeWeighted", "EarliestTime"))));
			JToken average = summary("Average", "EventWeighted", "MostRecentTime");
			// Event-weighted, the average is (2 + 3.5 + 3) / 3 = 8.5 / 3, about 2.833, stamped at
			// the range end, 12:00.
			Assert.Equal(8.5 / 3, (double)average["value"], 9);
			Assert.Equal(1717243200000, (long)average["timestamp"]);
			// The maximum is the 3.5 recorded at 06:00.
			Assert.Equal("06:00=3.5", Series(new JArray(summary("Maximum", "EventWeighted", "Auto"))));

			// The range ends at 01:00. So h.temp gives its 00:00 and 01:00 recorded values and
			// three interpolated values, and h.level's plot holds only its 00:00 value.
			JToken data = Call("GetDataByCalculationType", "{" + range + "'2024-06-01T01:00:00Z','pointList':" + Table("pointName,calculationType,intervalCountOrNumber",
				"{'pointName':'h.temp','calculationType':'RecordedValue','intervalCountOrNumber':'0'}", "{'pointName':'h.temp','calculationType':'InterpolationValue','intervalCountOrNumber':'3'}",
				"{'pointName':'h.level','calculationType':'PlotValue','intervalCountOrNumber':'1'}") + "}").Single();
			// Answers come in numbered columns, pointName1 with value1 and onward. The fourth
			// pair, with no point asked for, comes back empty.
			Assert.Equal("h.temp:00:00=10 01:00=20|h.temp:00:00=10 00:30=15 01:00=20|h.level:00:00=2|:", string.Join("|", Enumerable.Range(1, 4).Select(i => data["pointName" + i] + ":" + Series(data["value" + i]["rows"]))));
		}

		[Fact]
		public void MistakesAnswerAnErrorAndTheConnectorRuns()
		{
			// An unknown point, the summary type Mean, and an element id that is not a GUID each
			// answer 500.
			Call("GetCurrentValueByPIPontName", "{'pointName':'no.such'}", HttpStatusCode.InternalServerError);
			Call("GetRecordedValuesByPointName", "{'pointName':'no.such','startDate':0,'endDate':1,'maxCount':0}", HttpStatusCode.InternalServerError);
			Call("GetSummaryValuesByPointName", "{'pointName':'h.level','startDate':0,'endDate':1,'AFSummaryType':'Mean','AFCalculationBasis':'TimeWeighted','AFTimestampCalculation':'Auto'}", HttpStatusCode.InternalServerError);
			Call("UpdateAFAttributeValue", "{'uniqueID':'P1','attrNameSanitized':'Model','attrValue':'X3'}", HttpStatusCode.InternalServerError);
			// The connector keeps running and still answers a normal call afterwards.
			Assert.False(_f.Connector.Process.HasExited);
			Assert.Single(Call("GetCurrentValueByPIPontName", "{'pointName':'h.level'}"));
		}
	}
}
