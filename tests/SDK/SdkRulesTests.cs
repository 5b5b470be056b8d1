/*
 * Pins down SDK behaviour the connector depends on: text forms that read the same in any culture
 * and time zone, and structures that read back what they write. It also covers clones independent
 * of their originals, row lookup and sorting, and metadata that leaves shared data shapes
 * unchanged. Further checks cover readers and writers, basic credentials, a task's running state
 * and the order of queued property updates. One helper changes the process culture and TZ variable
 * and restores them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using com.quararex.common;
using com.quararex.common.interfaces;
using com.quararex.common.logging;
using com.quararex.common.utils;
using com.quararex.communications.client;
using com.quararex.communications.common;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.data.sorters;
using com.quararex.types.events;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.types.properties;
using com.quararex.types.properties.collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OSIPIConnector.Tests.SDK
{
	/// <summary>The SDK's rules that the edge link, the services and the settings rest on.</summary>
	public class SdkRulesTests
	{
		/// <summary>
		/// A UTC time with milliseconds, so round trips must keep both the kind and the sub-second
		/// part.
		/// </summary>
		private static readonly DateTime When = new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc);

		/// <summary>Runs the action with a comma decimal separator and a local time zone 5:30 ahead of UTC.</summary>
		private static void InGermanCultureAndIndianTime(Action action)
		{
			// The culture is saved to restore it, while TZ is cleared afterwards. ClearCachedData
			// makes TimeZoneInfo reread the local zone both times.
			CultureInfo culture = CultureInfo.CurrentCulture;
			Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
			TimeZoneInfo.ClearCachedData();
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try { action(); }
			finally
			{
				CultureInfo.CurrentCulture = culture;
				Environment.SetEnvironmentVariable("TZ", null);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void TextFormsReadTheSameInAnyCultureAndTimeZone()
		{
			InGermanCultureAndIndianTime(() =>
			{
				// In de-DE a culture-dependent format would write commas, so reading back 45.5,
				// -7.25 and 100.75 shows the text form is culture-invariant. The constructor takes
				// the longitude first, as the getters show.
				Location location = Location.fromString(new Location(-7.25, 45.5, 100.75).ToString());
				Assert.Equal(new[] { 45.5, -7.25, 100.75 }, new[] { location.getLatitude(), location.getLongitude(), location.getElevation() });
				Assert.Equal("12.5", new NumberPrimitive(12.5).getStringValue());
				Assert.Equal(12.5, (double)NumberPrimitive.convertFromObject("12.5").getValue());

				// At UTC+5:30 the local 03:04:05 on 2 January is 21:34:05 on 1 January in UTC,
				// which the log line must show. ToJavaTime must treat a Local time as that same
				// instant.
				DateTime local = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Local);
				Assert.Equal(DateUtilities.ToJavaTime(local.ToUniversalTime()), DateUtilities.ToJavaTime(local));
				Assert.StartsWith("2026-01-01 21:34:05.000Z", new LogMessage { Timestamp = local }.ToString());
			});
		}

		[Fact]
		public void StructuresReadBackWhatTheyWrite()
		{
			// Integer JSON values 45, -7 and 100 read back as the doubles 45.0, -7.0 and 100.0.
			Location location = Location.fromJSON(JObject.Parse("{\"latitude\":45,\"longitude\":-7,\"elevation\":100}"));
			Assert.Equal(new[] { 45.0, -7.0, 100.0 }, new[] { location.getLatitude(), location.getLongitude(), location.getElevation() });

			// A timespan with only a start must keep a null end in both the map and the JSON form,
			// and its JSON start is the Java-time number.
			Timespan open = new Timespan();
			open.setStart(When);
			Assert.Equal(When, Timespan.fromMap(open.toMap()).getStart());
			Assert.Null(Timespan.fromMap(open.toMap()).getEnd());
			JObject json = (JObject)new TimespanPrimitive(open).getJSONSerializedValue();
			Assert.Equal(DateUtilities.ToJavaTime(When), (long)json[Timespan.START]);
			Assert.Equal(When, Timespan.fromJSON(json).getStart());
			Assert.Null(Timespan.fromJSON(json).getEnd());
			Assert.Equal(0, open.CompareTo(Timespan.fromMap(open.toMap())));
			Assert.Equal(0, new Timespan().CompareTo(new Timespan()));
			Assert.NotEqual(0, new Timespan().CompareTo(open));

			// A default VTQ prints an empty first field followed by the date 0001-01-01 rather
			// than throwing.
			Assert.StartsWith(",0001-01-01", new VTQ().ToString());

			EventDescriptor alarm = new EventDescriptor();
			alarm.setEventName("Alarm");
			Assert.Equal("Alarm", EventDescriptor.fromExternalDescriptor(alarm.getEventDescriptor()).getEventName());
		}

		[Fact]
		public void CopiesAreIndependentOfTheirOriginals()
		{
			// fromString parses Plant:Pumps into one tag, and Assert.Single shows the tag added to
			// the clone did not reach the original.
			TagCollection tags = TagCollection.fromString("Plant:Pumps");
			TagCollection copy = (TagCollection)tags.Clone();
			copy.Add(new TagLink("Plant", "Tanks"));
			Assert.Single(tags);

			ServiceDefinition service = new ServiceDefinition("Read", "");
			service.setResultType(new FieldDefinition("result", BaseTypes.STRING));
			// The clone's aspects are a separate collection: adding to it leaves the original
			// without the key.
			service.clone().getAspects().Add("category", new StringPrimitive("copied"));
			Assert.False(service.getAspects().ContainsKey("category"));

			PropertyDefinition level = new PropertyDefinition("level", "", BaseTypes.NUMBER);
			level.setOrdinal(3);
			level.setSourceName("Tank");
			PropertyDefinition levelCopy = (PropertyDefinition)level.Clone();
			Assert.Equal((3, "Tank"), (levelCopy.getOrdinal(), levelCopy.getSourceName()));

			// The copy must keep each field set here and the type set by
			// setAsConnectionServerType.
			ClientConfigurator configurator = new ClientConfigurator { IdlePingRate = 5, Name = "gateway", MaxMsgHandlerThreadCount = 9, MaxApiTaskerThreadCount = 3 };
			configurator.setAsConnectionServerType();
			ClientConfigurator copied = configurator.copyConfiguration();
			Assert.Equal((5u, "gateway", 9u, 3u, configurator.getType()), (copied.IdlePingRate, copied.Name, copied.MaxMsgHandlerThreadCount, copied.MaxApiTaskerThreadCount, copied.getType()));

			// Variant, JSON and XML clones each hold their own inner value, so changing a clone's
			// content leaves the original as it was; the XML original still prints as <a />.
			VariantPrimitive variant = new VariantPrimitive(new StringPrimitive("pump"));
			((StringPrimitive)((VariantPrimitive)variant.Clone()).getTypedValue()).setValue("tank");
			Assert.Equal("pump", variant.getStringValue());
			JSONPrimitive json = new JSONPrimitive(JObject.Parse("{\"a\":1}"));
			((JSONPrimitive)json.Clone()).getTypedValue()["a"] = 2;
			Assert.Equal(1, (int)json.getTypedValue()["a"]);
			XMLPrimitive xml = new XMLPrimitive("<a/>");
			((XMLPrimitive)xml.Clone()).getTypedValue().DocumentElement.SetAttribute("b", "c");
			Assert.Equal("<a />", xml.getStringValue());
			ValueCollection values = new ValueCollection();
			// A null entry must clone as null without failing.
			values["name"] = null;
			Assert.Null(values.clone()["name"]);
		}

		[Fact]
		public void RowsAreFoundAndSortedByTheirValues()
		{
			InfoTable table = new InfoTable();
			table.addField(new FieldDefinition("name", BaseTypes.STRING));
			table.addField(new FieldDefinition("good", BaseTypes.BOOLEAN));
			foreach ((string name, bool good) in new[] { ("a", true), ("b", false) })
			{
				ValueCollection row = new ValueCollection();
				row.Add("name", new StringPrimitive(name));
				row.Add("good", new BooleanPrimitive(good));
				table.addRow(row);
			}
			ValueCollection wanted = new ValueCollection();
			wanted.Add("good", new BooleanPrimitive(false));
			// find matches on the listed fields only, here good = false, which selects row b.
			Assert.Equal("b", table.find(wanted, new[] { "good" }).getStringValue("name"));
			// An empty sort collection leaves a, the first row added, in front.
			table.sortRows(new SortCollection());
			Assert.Equal("a", table.getFirstRow().getStringValue("name"));

			List<StringPrimitive> names = new List<StringPrimitive> { new StringPrimitive("pump"), new StringPrimitive("flow") };
			// StringPrimitive compares by its text, so flow sorts before pump.
			names.Sort();
			Assert.Equal("flow", names[0].getTypedValue());

			VariantPrimitive variant = new VariantPrimitive();
			// compare puts null first: two nulls give 0, null before a value gives -1, and a value
			// before null gives 1.
			Assert.Equal((0, -1, 1), (variant.compare(null, null), variant.compare(null, variant), variant.compare(variant, null)));
		}

		/// <summary>
		/// Returns the same definition for every name, so the test can see whether metadata code
		/// changes a shape it only borrows.
		/// </summary>
		private sealed class Shapes : IDataShapeDefinitionProvider
		{
			public readonly DataShapeDefinition Shared = new DataShapeDefinition();
			public DataShapeDefinition getDataShapeDefinition(string name) { return Shared; }
		}

		[Fact]
		public void MetadataKeepsItsFieldsAndLeavesSharedShapesAlone()
		{
			Shapes shapes = new Shapes();
			shapes.Shared.addFieldDefinition(new FieldDefinition("tag", BaseTypes.STRING));
			AspectCollection aspects = new AspectCollection();
			aspects.Add(Aspects.ASPECT_DATASHAPE, new StringPrimitive("Points"));
			aspects.Add(Aspects.ASPECT_ISENTITYDATASHAPE, new BooleanPrimitive(true));
			ServiceDefinition service = new ServiceDefinition("Browse", "");
			service.setResultType(new FieldDefinition("result", BaseTypes.INFOTABLE, aspects));
			DataShapeDefinition entity = new DataShapeDefinition();
			entity.addFieldDefinition(new FieldDefinition("extra", BaseTypes.NUMBER));

			// The result combines the shared shape's tag with the entity's extra, giving 2 fields,
			// while the shared shape itself still holds only tag.
			Assert.Equal(2, MetadataUtilities.getDataShapeDefinition(shapes, service, entity).getFields().Count);
			Assert.Equal(new[] { "tag" }, shapes.Shared.getFields().Keys.ToArray());
			// Converting the shared shape to a table must not add fields to it either.
			Assert.Equal(new[] { "tag" }, MetadataUtilities.toInfoTableRecursive(shapes, shapes.Shared, 0).getDataShape().getFields().Keys.ToArray());

			ThingShapeDefinition shape = new ThingShapeDefinition();
			// A private service appears in the export form but is left out of the plain JSON form.
			service.setPrivate(true);
			shape.getServiceDefinitions().Add("Browse", service);
			Assert.NotNull(ThingShapeDefinition.fromJSON(shape.toJSONExport()).getServiceDefinition("Browse"));
			Assert.Null(ThingShapeDefinition.fromJSON(shape.toJSON()).getServiceDefinition("Browse"));
		}

		[Fact]
		public void ReadersAndWritersKeepTheWholeContent()
		{
			// The text is 10001 UTF-8 bytes, one ASCII byte plus 5000 two-byte characters, so the
			// reader must return the whole stream decoded, not a first portion.
			string text = "a" + string.Concat(Enumerable.Repeat("\u00e9", 5000));
			Assert.Equal(text, StringUtilities.readFromStream(new MemoryStream(Encoding.UTF8.GetBytes(text))));

			StringWriter written = new StringWriter();
			JSONUtilities.writeJSONObjectToGenerator(JObject.Parse("{\"a\":1,\"b\":[true,\"x\",null],\"c\":{\"d\":2.5}}"), new JsonTextWriter(written));
			// The written JSON is compact and keeps the input's key order.
			Assert.Equal("{\"a\":1,\"b\":[true,\"x\",null],\"c\":{\"d\":2.5}}", written.ToString());

			// Malformed XML, with b never closed, must raise XmlException from both the stream
			// reader and the XMLPrimitive constructor.
			Assert.Throws<XmlException>(() => XMLUtilities.createDocumentFromStream(new MemoryStream(Encoding.UTF8.GetBytes("<a><b></a>"))));
			Assert.Throws<XmlException>(() => new XMLPrimitive("<a><b></a>"));

			MemoryStream blob = new MemoryStream();
			new BlobPrimitive(new byte[] { 1, 2, 3, 4 }).writeToStream(blob);
			// Only the first 6 bytes of the written blob are offered, so reading must fail with
			// EndOfStreamException; a three-character base64 string is also refused.
			Assert.Throws<EndOfStreamException>(() => BlobPrimitive.readFromStream(new MemoryStream(blob.ToArray(), 0, 6)));
			Assert.Throws<Exception>(() => new BlobPrimitive("QUJ"));

			InfoTable flows = new InfoTable();
			flows.addField(new FieldDefinition("flow rate", BaseTypes.NUMBER));
			ValueCollection flow = new ValueCollection();
			flow.Add("flow rate", new NumberPrimitive(1));
			flows.addRow(flow);
			// A field name containing a space cannot be an XML element name, so XML conversion
			// throws.
			Assert.Throws<XmlException>(() => new InfoTablePrimitive(flows).convertToXML(new XmlDocument().CreateElement("cell")));
			Assert.Throws<InvalidOperationException>(() => InfoTable.fromArray(new XmlNode[] { new XmlDocument().CreateTextNode("text") }));

			string file = Path.Combine(Directory.CreateTempSubdirectory("xml").FullName, "comment.xml");
			XmlDocument commented = new XmlDocument();
			commented.AppendChild(commented.CreateComment("a--b"));
			// An XML comment cannot contain two hyphens in a row, so writing throws
			// ArgumentException. Opening the file with FileShare.None afterwards shows the failed
			// write left it closed.
			Assert.Throws<ArgumentException>(() => XMLUtilities.outputXMLDoc(commented, file));
			new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
			Directory.Delete(Path.GetDirectoryName(file), true);
		}

		[Fact]
		public void BasicCredentialsKeepTheWholePasswordAndHideIt()
		{
			// The password contains a colon, so only the first colon may split user id from
			// password; the claims' text shows the user but not the password.
			SecurityClaims claims = SecurityClaims.fromBasicAuth("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("operator:pa:ss")));
			Assert.Equal(("operator", "pa:ss"), (claims.getClaims()[RESTAPIConstants.PARAM_USERID], claims.getClaims()[RESTAPIConstants.PARAM_PASSWORD]));
			Assert.DoesNotContain("pa:ss", claims.ToString());
			Assert.Contains("operator", claims.ToString());
			// A base64 value whose length is not a multiple of four must be refused.
			Assert.Throws<Exception>(() => SecurityClaims.fromBasicAuth("Basic b3Blcm"));
		}

		[Fact]
		public void PlainTextFormsAreWrittenAndReadAsDocumented()
		{
			ObjectToString description = new ObjectToString("Pump").append("P1").append("flow", 12);
			Assert.Equal("Pump [P1, flow: 12]", description.ToString());
			// Calling ToString twice checks that formatting does not change the builder's state.
			Assert.Equal("Pump [P1, flow: 12]", description.ToString());

			// A string that is not a boolean word reads as false.
			Assert.False(StringUtilities.parseBoolean("-"));

			FixedFieldTraceListener listener = new FixedFieldTraceListener();
			// Both null forms must be accepted without throwing; the casts pick the single-object
			// and the array overloads.
			listener.TraceData(null, "test", TraceEventType.Information, 1, (object)null);
			listener.TraceData(null, "test", TraceEventType.Information, 1, (object[])null);
			listener.Close();
		}

		private sealed class Waiter : com.quararex.dotnet.common.Task
		{
			/// <summary>
			/// run blocks on the shutdown event, so the task stays alive until shutdown signals it.
			/// </summary>
			protected override void run() { getShutdownEvent().WaitOne(); }
		}

		[Fact]
		public void ATaskWaitingForItsShutdownIsRunning()
		{
			Waiter task = new Waiter();
			task.start();
			// The pause gives the thread time to enter run before the check.
			System.Threading.Thread.Sleep(200);
			Assert.True(task.isRunning());
			task.shutdown();
			task.Join();
			Assert.False(task.isRunning());
		}

		[Fact]
		public void RestoredPropertyUpdatesComeBeforeNewerOnes()
		{
			// Draining takes the queued update out and a newer one is queued.
			// replacePropertyUpdates must put the drained older update back ahead of it, giving 1
			// then 2.
			PendingPropertyUpdatesByProperty pending = new PendingPropertyUpdatesByProperty(10);
			pending.queuePropertyUpdate(new PropertyValue("level", new VTQ(new NumberPrimitive(1), When, QualityStatus.GOOD)));
			PendingPropertyUpdatesByProperty drained = pending.drainPendingPropertyUpdates();
			pending.queuePropertyUpdate(new PropertyValue("level", new VTQ(new NumberPrimitive(2), When.AddSeconds(1), QualityStatus.GOOD)));
			pending.replacePropertyUpdates(drained);
			Assert.Equal(new[] { 1.0, 2.0 }, ((List<ValueCollection>)pending.toInfoTable().getRows()).Select(r => Convert.ToDouble(((IPrimitiveType)r.getValue("value")).getValue())));

			// setPropertyUpdate keeps one value per property, chosen by timestamp, not call order.
			// Setting 2 at When plus 1 s and then 1 at When leaves only 2.
			PendingPropertyUpdatesByProperty folded = new PendingPropertyUpdatesByProperty(10);
			folded.setPropertyUpdate(new PropertyValue("level", new VTQ(new NumberPrimitive(2), When.AddSeconds(1), QualityStatus.GOOD)));
			folded.setPropertyUpdate(new PropertyValue("level", new VTQ(new NumberPrimitive(1), When, QualityStatus.GOOD)));
			Assert.Equal(new[] { 2.0 }, ((List<ValueCollection>)folded.toInfoTable().getRows()).Select(r => Convert.ToDouble(((IPrimitiveType)r.getValue("value")).getValue())));
		}
	}
}
