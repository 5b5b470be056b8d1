/*
 * Tests the connector's AF services (browsing, hierarchy JSON and files, change sets and event
 * frames) through platform calls on the sample AF data. Most tests share the Started fixture,
 * which edits the data before the connector starts. ChangeSetListsWhatChangedInTheData builds its
 * own platform and connector because it stops the connector and rewrites the data. Rows turns an
 * anonymous object into the JSON argument and returns the answer's rows, and Names and Row pick
 * values out of those rows for compact assertions. Because the fixture is shared, the event frame
 * updated by one test stays updated for the others.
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
	/// <summary>AF browse, hierarchy JSON and files, change set and event frames, on the AF sample data, through the platform.</summary>
	public class AFHierarchyTests : IClassFixture<AFHierarchyTests.Started>
	{
		/// <summary>
		/// Ids of the Site1 and Tank01 elements in the sample data, which the parentId and root
		/// assertions below compare against.
		/// </summary>
		private const string Site1 = "e1000000-0000-0000-0000-000000000001", Tank01 = "e1000000-0000-0000-0000-000000000003";
		private const string Trip = "f1000000-0000-0000-0000-000000000001";

		/// <summary>One platform and connector on the sample data, with a database whose name is no folder name and a description in German.</summary>
		public sealed class Started : ConnectorFixture
		{
			/// <summary>
			/// The edits go in before StartBound, so the connector starts on them. They add a
			/// database named North/South with one element, give Mixer01 a German description with
			/// a non-ASCII letter, and add a third event frame, Operator note, running from 03:10
			/// to 03:20.
			/// </summary>
			public Started()
			{
				EditData(Connector, af =>
				{
					((JArray)af["afSystems"][0]["databases"]).Add(JObject.Parse("{'name':'North/South','elements':[{'name':'X'}]}"));
					af.SelectToken("$..elements[?(@.name=='Mixer01')]")["description"] = "Rührwerk";
					((JArray)af.SelectToken("$..eventFrames")).Add(JObject.Parse("{'id':'f1000000-0000-0000-0000-000000000003','name':'Operator note','start':'2024-06-01T03:10:00Z','end':'2024-06-01T03:20:00Z'}"));
				});
				Connector.StartBound(Platform);
			}
		}

		private readonly Started _s;

		public AFHierarchyTests(Started started) { _s = started; }

		/// <summary>
		/// Parses afdata.json from the connector's folder, applies the edit in memory and writes
		/// the whole file back. The change-set test stops the connector before calling this and
		/// starts it again afterwards.
		/// </summary>
		private static void EditData(Support.Connector connector, Action<JObject> edit)
		{
			string path = Path.Combine(connector.Folder, "afdata.json");
			JObject af = JObject.Parse(File.ReadAllText(path));
			edit(af);
			File.WriteAllText(path, af.ToString());
		}

		private static JArray Rows(Platform platform, string service, object args)
		{
			// JObject.FromObject turns the anonymous object's property names into the JSON
			// argument names, so new { database = "Plant" } becomes {"database":"Plant"}.
			return platform.Rows(Support.Connector.Thing, service, JObject.FromObject(args).ToString());
		}

		private JArray Rows(string service, object args) { return Rows(_s.Platform, service, args); }

		/// <summary>
		/// Joins one field of every row with commas in answer order, so order is part of each
		/// assertion. The field is name unless another is given.
		/// </summary>
		private static string Names(JToken rows, string name = "name") { return string.Join(",", rows.Select(r => (string)r[name])); }

		/// <summary>
		/// Single throws unless exactly one row has the value, so a duplicate also fails the test.
		/// </summary>
		private static JToken Row(JToken rows, string name, string key = "name") { return rows.Single(r => (string)r[key] == name); }

		[Fact]
		public void BrowsesDatabasesElementsAndTemplates()
		{
			// Databases come in data order, with the fixture's North/South after Plant.
			Assert.Equal("Plant,North/South", Names(Rows("GetDatabases", new { }), "databaseName"));
			Assert.Equal("Site1,Site2", Names(Rows("GetAFElements", new { database = "Plant", FilterByTopLevelElementName = "", ReturnTopLevelOnly = true })));
			JArray site = Rows("GetAFElements", new { database = "Plant", FilterByTopLevelElementName = "Site1", ReturnTopLevelOnly = true });
			JToken temperature = Row(Row(site, "Site1")["attributes"]["rows"], "Temperature");
			Assert.Equal(("degC", "121.25"), ((string)temperature["uom"], (string)temperature["value"]));
			// With ReturnTopLevelOnly false, the Site1 filter returns the whole subtree depth
			// first, so Mixer01, which sits under Tank01, follows it.
			JArray tree = Rows("GetAFElements", new { database = "Plant", FilterByTopLevelElementName = "Site1", ReturnTopLevelOnly = false });
			Assert.Equal("Site1,Pump01,Tank01,Mixer01", Names(tree));
			Assert.Equal((Tank01, "Tank"), ((string)Row(tree, "Mixer01")["parentId"], (string)Row(tree, "Tank01")["template"]));

			JToken pump = Rows("GetAFElement", new { database = "Plant", elementId = "e1000000-0000-0000-0000-000000000002" }).Single();
			Assert.Equal(("Pump", Site1), ((string)pump["template"], (string)pump["parentId"]));
			JToken flow = Row(pump["attributes"]["rows"], "Flow");
			Assert.Equal(("m3/h", "41", "Double"), ((string)flow["uom"], (string)flow["value"], (string)flow["valueType"]));

			Assert.Equal("Pump,Tank", Names(Rows("GetAFElementTemplates", new { database = "Plant", FilterByElementTemplate = "" })));
			JToken tank = Rows("GetAFElementTemplates", new { database = "Plant", FilterByElementTemplate = "Tank" }).Single();
			Assert.Equal("m3", (string)Row(tank["attributes"]["rows"], "Capacity")["uom"]);
			JObject power = JObject.Parse("{'dataShape':{'fieldDefinitions':{'name':{'name':'name','baseType':'STRING'}}},'rows':[{'name':'Power'}]}");
			// Power is not among the template attributes of the element with this id, so the
			// answer is false.
			Assert.False((bool)Rows("CheckIFAttributeHasTemplate", new { afAttributeInfoTable = power, uniqueID = "e1000000-0000-0000-0000-000000000004" })[0]["result"]);

			// Only the direct children of Site1 come back; Mixer01, a grandchild, does not.
			JArray children = Rows("GetAFElementChildLevelInfoTable", new { database = "Plant", rootUniqueID = Site1 });
			Assert.Equal("Pump01,Tank01", Names(children));
			Assert.Equal(("500", Site1), ((string)Row(Row(children, "Tank01")["attributes"]["rows"], "Capacity")["value"], (string)Row(children, "Tank01")["parentId"]));
		}

		[Fact]
		public void HierarchyJsonIsAnsweredAndWrittenPerDatabase()
		{
			// For each hierarchy service, the JSON answer must equal the file the connector wrote
			// under HierarchyFiles/Plant. That file is named RootAFElements for the root list and
			// after the root id otherwise, and GetAFRootElements is given a null root.
			foreach (var (service, root, file, names) in new[] { ("GetAFRootElements", (string)null, "RootAFElements", "Site1,Site2"),
				("GetAFElementHierarchyForRootID", Site1, Site1, "Pump01,Tank01,Mixer01"), ("GetAFElementChildLevel", Tank01, Tank01, "Mixer01") })
			{
				JToken json = Rows(service, new { database = "Plant", rootUniqueID = root })[0]["result"];
				Assert.Equal(names, Names(json["Elements"], "Name"));
				Assert.True(JToken.DeepEquals(json, JObject.Parse(File.ReadAllText(Path.Combine(_s.Connector.Folder, "HierarchyFiles", "Plant", file + ".json")))), service);
			}
		}

		[Fact]
		public void HierarchyFilesAreSentToTheRepository()
		{
			// The element hierarchy lists elements level by level, unlike the depth-first browse:
			// both sites first, then Pump01 and Tank01, then Mixer01.
			foreach (var (service, file, key, names) in new[] { ("GetAFTemplateHierarchy", "AFElementTemplateHierarchy", "Templates", "Pump,Tank"),
				("GetAFElementHierarchy", "AFElementHierarchy", "Elements", "Site1,Site2,Pump01,Tank01,Mixer01") })
			{
				// These services answer the file's path relative to the repository, and the file
				// lands in the platform's folder under the repository thing's name.
				Assert.Equal("Plant/" + file + ".json", (string)Rows(service, new { database = "Plant" })[0]["result"]);
				JObject sent = JObject.Parse(File.ReadAllText(Path.Combine(_s.Platform.Folder, "files", "OSIPI.HierarchyFilesRepository", "Plant", file + ".json")));
				Assert.Equal(names, Names(sent[key], "Name"));
			}
		}

		[Fact]
		public void ChangeSetListsWhatChangedInTheData()
		{
			// A separate platform and connector, so stopping the connector and rewriting the data
			// leaves the shared fixture alone.
			using (Platform platform = new Platform())
			using (Support.Connector connector = new Support.Connector(platform))
			{
				connector.StartBound(platform);
				// Right after start nothing has changed yet, so both lists are JSON null rather
				// than empty arrays.
				JToken first = Rows(platform, "GetAFChangeSet", new { database = "Plant" })[0]["result"];
				Assert.Equal(JTokenType.Null, first["Elements"].Type);
				Assert.Equal(JTokenType.Null, first["Templates"].Type);
				// The connector is stopped before the data file is rewritten and started again
				// after.
				connector.Stop();
				EditData(connector, af =>
				{
					// The edits change Site2's description and add a top-level Site3. They also
					// give Pump01 a Speed attribute, remove Site1's Temperature attribute and
					// remove Tank01's child elements. Finally they set the unit of the Tank
					// template's Capacity to m.
					JToken db = af["afSystems"][0]["databases"][1], site1 = db["elements"][0];
					db["elements"][1]["description"] = "Remote site B";
					((JArray)db["elements"]).Add(JObject.Parse("{'name':'Site3'}"));
					((JArray)site1["elements"][0]["attributes"]).Add(JObject.Parse("{'name':'Speed','type':'Double','value':3.0}"));
					site1["attributes"][1].Remove();
					((JObject)site1["elements"][1]).Remove("elements");
					db["elementTemplates"][1]["attributeTemplates"][1]["uom"] = "m";
				});
				connector.StartBound(platform);
				JToken changes = Rows(platform, "GetAFChangeSet", new { database = "Plant" })[0]["result"];
				// Renders each change as its type and name, then each attribute change as its
				// type, name and default unit. Speed has no unit, which leaves the trailing space
				// in "Added Speed ".
				Func<JToken, string> list = items => string.Join(";", items.Select(c => c["ModificationType"] + " " + c["Item"]["Name"]
					+ string.Concat(c["AttributeChangeItems"].Select(a => " " + a["ModificationType"] + " " + a["Item"]["Name"] + " " + a["Item"]["DefaultUOM"]))));
				Assert.Equal("Modified Tank Modified Capacity m", list(changes["Templates"]));
				// The template's unit change also shows on Tank01's Capacity attribute. Removing
				// Tank01's children reports Mixer01 as Deleted, and Site3 comes last as Added.
				Assert.Equal("Modified Site1 Deleted Temperature degC;Modified Site2;Modified Pump01 Added Speed ;Modified Tank01 Modified Capacity m;"
					+ "Deleted Mixer01;Added Site3", list(changes["Elements"]));
			}
		}

		[Fact]
		public void EventFramesAreFoundDetailedAndUpdated()
		{
			// Frames are chosen by overlap with the window. The window from 04:30 to 05:00 still
			// catches the trip, and the one from 03:00 to 03:30 catches only the fixture's
			// Operator note.
			Func<string, string, string> frames = (start, end) => Names(Rows("GetAFEventFrames", new { database = "Plant", startTime = "2024-06-01T" + start + "Z", endTime = "2024-06-01T" + end + "Z" }));
			Assert.Equal("Pump01 trip,Tank01 high level", frames("05:00:00", "10:00:00"));
			Assert.Equal("Pump01 trip", frames("04:30:00", "05:00:00"));
			Assert.Equal("", frames("00:00:00", "03:00:00"));
			Assert.Equal("Operator note", frames("03:00:00", "03:30:00"));
			// The fixture's added frame also has details, returned as exactly one row.
			Assert.Single(Rows("GetAFEventFrameDetails", new { database = "Plant", uniqueID = "f1000000-0000-0000-0000-000000000003" }));
			Assert.False((bool)Rows("GetAFEventFrameDetails", new { database = "Plant", uniqueID = "f1000000-0000-0000-0000-000000000002" })[0]["isAcknowledged"]);

			// Reads the full answer, not just its rows, so the same object can be edited and sent
			// back as the afEventFrameInfotable argument.
			Func<JObject> details = () => JObject.Parse(_s.Platform.Service(Support.Connector.Thing, "GetAFEventFrameDetails", JObject.FromObject(new { database = "Plant", uniqueID = Trip }).ToString()).Body);
			JObject frame = details();
			JToken row = frame["rows"][0];
			Assert.Equal(("Pump Failure", "Pump Failure,Power Loss,Planned Maintenance"), ((string)row["reason"], Names(row["enumSet"]["rows"], "enumValue")));
			Assert.Equal(("Bearing noise before trip", "Maintenance called"), ((string)Row(row["customAttributes"]["rows"], "Comment")["value"], (string)row["comments"]["rows"][0]["value"]));

			row["reason"] = "Power Loss";
			Row(row["customAttributes"]["rows"], "Comment")["value"] = "Grid outage";
			row["comments"]["rows"][0]["value"] = "Electrician called";
			// The update answers one history row per changed attribute, keyed by attrName. Its
			// changes field holds the old and new values, and the text ends in a space.
			JArray history = Rows("UpdateAFEventFrame", new { afEventFrameInfotable = frame });
			Assert.Equal("Old Value: Pump Failure New Value: Power Loss ", (string)Row(history, "Reason", "attrName")["changes"]);
			Assert.Equal("Old Value: Bearing noise before trip New Value: Grid outage ", (string)Row(history, "Comment", "attrName")["changes"]);
			// Reading the frame again shows that the reason, the custom attribute and the comment
			// were all stored.
			row = details()["rows"][0];
			Assert.Equal(("Power Loss", "Grid outage", "Electrician called"), ((string)row["reason"], (string)Row(row["customAttributes"]["rows"], "Comment")["value"], (string)row["comments"]["rows"][0]["value"]));
		}

		[Fact]
		public void BadElementIdsAndDatabaseNamesAnswerAnErrorAndTheConnectorRuns()
		{
			// Element ids that are not GUIDs, and the North/South database whose name contains a
			// '/', must each answer 500 rather than stopping the connector.
			foreach (var (service, args) in new (string, object)[] { ("GetAFElement", new { database = "Plant", elementId = "not-a-guid" }),
				("GetAFElementChildLevel", new { database = "Plant", rootUniqueID = "not-a-guid" }), ("GetAFElementHierarchyForRootID", new { database = "Plant", rootUniqueID = "not-a-guid" }),
				("GetAFRootElements", new { database = "North/South" }), ("GetAFElementHierarchy", new { database = "North/South" }) })
			{
				Assert.Equal(HttpStatusCode.InternalServerError, _s.Platform.Service(Support.Connector.Thing, service, JObject.FromObject(args).ToString()).Status);
			}
			// The slash in the database name must not have created a North directory under
			// HierarchyFiles.
			Assert.False(Directory.Exists(Path.Combine(_s.Connector.Folder, "HierarchyFiles", "North")));
			Assert.False(_s.Connector.Process.HasExited);
			// The connector still answers a normal call after the failures.
			Assert.Single(Rows("GetAFElements", new { database = "Plant", FilterByTopLevelElementName = "Site2", ReturnTopLevelOnly = true }));
		}
	}
}
