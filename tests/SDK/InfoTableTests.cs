/*
 * Round-trips one table through the SDK's binary and JSON forms and checks that every column type
 * comes back. It also checks which values BaseTypes.ConvertToPrimitive accepts or refuses for a
 * target type. Sample builds the table and AssertSample is the shared check, so both round trips
 * are compared against the same expected values.
 */
using System;
using System.IO;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OSIPIConnector.Tests.SDK
{
	public class InfoTableTests
	{
		/// <summary>
		/// Set once for the class, so the id and time AssertSample expects match what Sample wrote.
		/// </summary>
		private static readonly Guid Id = Guid.NewGuid();
		private static readonly DateTime When = new DateTime(2026, 3, 4, 5, 6, 7, 890, DateTimeKind.Utc);

		private static InfoTable Sample()
		{
			InfoTable inner = new InfoTable();
			inner.addField(new FieldDefinition("tag", BaseTypes.STRING));
			ValueCollection innerRow = new ValueCollection();
			innerRow.Add("tag", new StringPrimitive("sinusoid"));
			inner.addRow(innerRow);

			InfoTable table = new InfoTable();
			table.addField(new FieldDefinition("name", BaseTypes.STRING));
			table.addField(new FieldDefinition("value", BaseTypes.NUMBER));
			table.addField(new FieldDefinition("count", BaseTypes.INTEGER));
			table.addField(new FieldDefinition("good", BaseTypes.BOOLEAN));
			table.addField(new FieldDefinition("time", BaseTypes.DATETIME));
			table.addField(new FieldDefinition("id", BaseTypes.GUID));
			table.addField(new FieldDefinition("json", BaseTypes.JSON));
			table.addField(new FieldDefinition("points", BaseTypes.INFOTABLE));
			ValueCollection row = new ValueCollection();
			// The accented character checks that text encoding keeps non-ASCII characters.
			row.Add("name", new StringPrimitive("Pump \u00e9 1"));
			row.Add("value", new NumberPrimitive(-12.5));
			// 70000 lies outside the 16-bit range, so the count checks that the integer is not
			// narrowed.
			row.Add("count", new IntegerPrimitive(70000));
			row.Add("good", new BooleanPrimitive(true));
			row.Add("time", new DatetimePrimitive(When));
			row.Add("id", new GUIDPrimitive(Id.ToString()));
			row.Add("json", new JSONPrimitive(JObject.Parse("{\"a\":[1,2],\"b\":\"x\"}")));
			// A table nested in a cell checks that round trips recurse into inner tables.
			row.Add("points", new InfoTablePrimitive(inner));
			table.addRow(row);
			return table;
		}

		private static void AssertSample(InfoTable table)
		{
			// Eight fields, one per base type set in Sample.
			Assert.Equal(8, table.getDataShape().getFields().Count);
			Assert.Equal(BaseTypes.GUID, table.getField("id").getBaseType());
			ValueCollection row = table.getFirstRow();
			Assert.Equal("Pump \u00e9 1", row.getStringValue("name"));
			Assert.Equal(-12.5, (double)row.getValue("value"));
			Assert.Equal(70000, Convert.ToInt32(row.getValue("count")));
			Assert.True((bool)row.getValue("good"));
			// Converting to UTC lets the check pass whether the value comes back as UTC or local
			// time.
			Assert.Equal(When, ((DateTime)row.getValue("time")).ToUniversalTime());
			Assert.Equal(Id.ToString(), row.getStringValue("id"));
			Assert.True(JToken.DeepEquals(JObject.Parse("{\"a\":[1,2],\"b\":\"x\"}"), (JObject)row.getValue("json")));
			InfoTable inner = (InfoTable)row.getValue("points");
			Assert.Equal("sinusoid", inner.getFirstRow().getStringValue("tag"));
		}

		[Fact]
		public void BinaryRoundTripKeepsEveryBaseType()
		{
			MemoryStream stream = new MemoryStream();
			// ToArray takes every written byte regardless of the stream position, which sits at
			// the end after writing.
			InfoTable.toBinary(stream, Sample());
			AssertSample(InfoTable.fromBinary(stream.ToArray()));
		}

		[Fact]
		public void JsonRoundTripKeepsEveryBaseType()
		{
			// Re-parsing the text form makes fromJSON read JSON as it would arrive, not the object
			// toJSON built.
			JObject json = JObject.Parse(Sample().toJSON().ToString());
			AssertSample(InfoTable.fromJSON(json));
		}

		[Fact]
		public void ConvertToPrimitiveTakesTheValuesTheConnectorPasses()
		{
			// Each value is converted to a type of a different kind; for example, true as a NUMBER
			// becomes 1.0.
			Assert.Equal(3.0, BaseTypes.ConvertToPrimitive(3, BaseTypes.NUMBER).getValue());
			Assert.Equal(42, BaseTypes.ConvertToPrimitive(42.0, BaseTypes.INTEGER).getValue());
			Assert.Equal("2.5", BaseTypes.ConvertToPrimitive(2.5, BaseTypes.STRING).getValue());
			Assert.Equal(7.25, BaseTypes.ConvertToPrimitive("7.25", BaseTypes.NUMBER).getValue());
			Assert.Equal(When, BaseTypes.ConvertToPrimitive(When, BaseTypes.DATETIME).getValue());
			Assert.Equal(true, BaseTypes.ConvertToPrimitive(true, BaseTypes.BOOLEAN).getValue());
			Assert.Equal(1.0, BaseTypes.ConvertToPrimitive(true, BaseTypes.NUMBER).getValue());
			// valueOf returns null for a name that is not a base type rather than throwing.
			Assert.Null(BaseTypes.valueOf("FLOAT"));
		}

		[Fact]
		public void ConvertToPrimitiveRefusesAValueItCannotConvert()
		{
			// ThrowsAny accepts any exception type, so these checks fix only that conversion
			// fails, not how.
			Assert.ThrowsAny<Exception>(() => BaseTypes.ConvertToPrimitive(new object(), BaseTypes.NUMBER));
			Assert.ThrowsAny<Exception>(() => BaseTypes.ConvertToPrimitive("not a number", BaseTypes.NUMBER));
			Assert.ThrowsAny<Exception>(() => BaseTypes.ConvertToPrimitive(When, BaseTypes.BOOLEAN));
		}
	}
}
