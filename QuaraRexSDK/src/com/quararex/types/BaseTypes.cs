/*
 * Defines a fixed registry of value types. Each type holds three converter delegates, which build
 * a primitive from a plain object, from a binary stream or from an XML element. Every instance is
 * added to one static list as its static field is initialized, and its position in that list
 * becomes its one-byte wire code. ConvertToPrimitive and ConvertXMLToPrimitive pick the delegate
 * of the requested type. WritePrimitiveToStream and ReadPrimitiveFromStream put each value's code
 * in front of it, so the reader can choose the matching stream delegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json.Linq;

namespace com.quararex.types
{
	/// <summary>
	/// The base types of QuaraRex values: each maps to the primitive class that holds its values,
	/// and its code is the byte that precedes a value in the binary form.
	/// </summary>
	public sealed class BaseTypes
	{
		/// <summary>
		/// Must stay declared before the instance fields: static initializers run in textual order,
		/// and each constructor call appends to this list, so the list has to exist first.
		/// </summary>
		private static readonly List<BaseTypes> _values = new List<BaseTypes>();

		/// <summary>
		/// Codes follow declaration order, starting with NOTHING at 0, so STRING is 1, NUMBER 2 and
		/// BASETYPENAME 25. Inserting or reordering a field renumbers every later type and changes
		/// how stored binary data is read. NOTHING has no converters, so conversions to it yield
		/// null and reading it consumes no payload.
		/// </summary>
		public static readonly BaseTypes NOTHING = new BaseTypes("NOTHING", null, null, null);
		public static readonly BaseTypes STRING = Text("STRING");
		public static readonly BaseTypes NUMBER = new BaseTypes("NUMBER", NumberPrimitive.convertFromObject, NumberPrimitive.readFromStream, NumberPrimitive.convertFromXML);
		public static readonly BaseTypes INTEGER = new BaseTypes("INTEGER", IntegerPrimitive.convertFromObject, IntegerPrimitive.readFromStream, IntegerPrimitive.convertFromXML);
		public static readonly BaseTypes BOOLEAN = new BaseTypes("BOOLEAN", BooleanPrimitive.convertFromObject, BooleanPrimitive.readFromStream, BooleanPrimitive.convertFromXML);
		public static readonly BaseTypes DATETIME = new BaseTypes("DATETIME", DatetimePrimitive.convertFromObject, DatetimePrimitive.readFromStream, DatetimePrimitive.convertFromXML);
		public static readonly BaseTypes TIMESPAN = new BaseTypes("TIMESPAN", TimespanPrimitive.convertFromObject, TimespanPrimitive.readFromStream, TimespanPrimitive.convertFromXML);
		public static readonly BaseTypes INFOTABLE = new BaseTypes("INFOTABLE", InfoTablePrimitive.convertFromObject, InfoTablePrimitive.readFromStream, InfoTablePrimitive.convertFromXML);
		public static readonly BaseTypes LOCATION = new BaseTypes("LOCATION", LocationPrimitive.convertFromObject, LocationPrimitive.readFromStream, LocationPrimitive.convertFromXML);
		public static readonly BaseTypes XML = new BaseTypes("XML", XMLPrimitive.convertFromObject, XMLPrimitive.readFromStream, XMLPrimitive.convertFromXML);
		public static readonly BaseTypes JSON = new BaseTypes("JSON", JSONPrimitive.convertFromObject, JSONPrimitive.readFromStream, JSONPrimitive.convertFromXML);
		/// <summary>
		/// QUERY reuses the JSON converters, so its values are built by JSONPrimitive.
		/// </summary>
		public static readonly BaseTypes QUERY = new BaseTypes("QUERY", JSONPrimitive.convertFromObject, JSONPrimitive.readFromStream, JSONPrimitive.convertFromXML);
		public static readonly BaseTypes IMAGE = new BaseTypes("IMAGE", ImagePrimitive.convertFromObject, ImagePrimitive.readFromStream, ImagePrimitive.convertFromXML);
		public static readonly BaseTypes PASSWORD = new BaseTypes("PASSWORD", PasswordPrimitive.convertFromObject, PasswordPrimitive.readFromStream, PasswordPrimitive.convertFromXML);
		public static readonly BaseTypes HTML = Text("HTML");
		public static readonly BaseTypes TEXT = Text("TEXT");
		public static readonly BaseTypes TAGS = new BaseTypes("TAGS", TagCollectionPrimitive.convertFromObject, TagCollectionPrimitive.readFromStream, TagCollectionPrimitive.convertFromXML);
		public static readonly BaseTypes GUID = new BaseTypes("GUID", GUIDPrimitive.convertFromObject, GUIDPrimitive.readFromStream, GUIDPrimitive.convertFromXML);
		public static readonly BaseTypes BLOB = new BaseTypes("BLOB", BlobPrimitive.convertFromObject, BlobPrimitive.readFromStream, BlobPrimitive.convertFromXML);
		public static readonly BaseTypes VARIANT = new BaseTypes("VARIANT", VariantPrimitive.convertFromObject, VariantPrimitive.readFromStream, VariantPrimitive.convertFromXML);
		public static readonly BaseTypes USERNAME = Text("USERNAME");
		public static readonly BaseTypes DATASHAPENAME = Text("DATASHAPENAME");
		public static readonly BaseTypes THINGSHAPENAME = Text("THINGSHAPENAME");
		public static readonly BaseTypes THINGTEMPLATENAME = Text("THINGTEMPLATENAME");
		public static readonly BaseTypes THINGNAME = Text("THINGNAME");
		public static readonly BaseTypes BASETYPENAME = Text("BASETYPENAME");

		private readonly string _name;
		private readonly byte _code;
		private readonly Func<object, IPrimitiveType> _fromObject;
		private readonly Func<Stream, IPrimitiveType> _fromStream;
		private readonly Func<XmlElement, IPrimitiveType> _fromXML;

		private BaseTypes(string name, Func<object, IPrimitiveType> fromObject, Func<Stream, IPrimitiveType> fromStream, Func<XmlElement, IPrimitiveType> fromXML)
		{
			_name = name;
			// This is the count before this instance is added, which is the index it will occupy,
			// so fromCode can index the list directly.
			_code = (byte)_values.Count;
			_fromObject = fromObject;
			_fromStream = fromStream;
			_fromXML = fromXML;
			_values.Add(this);
		}

		/// <summary>
		/// All text-like types share the StringPrimitive converters, and isStringBaseType
		/// recognizes them by that shared stream delegate.
		/// </summary>
		private static BaseTypes Text(string name)
		{
			return new BaseTypes(name, StringPrimitive.convertFromObject, StringPrimitive.readFromStream, StringPrimitive.convertFromXML);
		}

		public static IList<BaseTypes> values
		{
			// A read-only view over the live registry, in code order.
			get { return _values.AsReadOnly(); }
		}

		public string name()
		{
			return _name;
		}

		public byte code()
		{
			return _code;
		}

		public override string ToString()
		{
			return _name;
		}

		/// <returns>the base type of that name, or null when there is none</returns>
		public static BaseTypes valueOf(string name)
		{
			// Exact, case-sensitive match on the name.
			return _values.Find(bt => bt._name == name);
		}

		public static BaseTypes fromCode(byte code)
		{
			// Codes are list indexes, so any byte at or past the count (26 types here) has no
			// type.
			if (code >= _values.Count)
			{
				throw new ArgumentException("Unknown base type code " + code);
			}
			return _values[code];
		}

		public static BaseTypes fromDotNetType(Type type)
		{
			if (type == typeof(string)) return STRING;
			// long is classed as NUMBER, not INTEGER; only int, short and byte become INTEGER.
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal) || type == typeof(long)) return NUMBER;
			if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) return INTEGER;
			if (type == typeof(bool)) return BOOLEAN;
			if (type == typeof(DateTime)) return DATETIME;
			if (type == typeof(Guid)) return GUID;
			if (type == typeof(byte[])) return BLOB;
			// From here on, subclasses of InfoTable, JObject and XmlNode also match, while the
			// earlier checks need the exact type, so for example int? or uint falls through to
			// NOTHING.
			if (typeof(InfoTable).IsAssignableFrom(type)) return INFOTABLE;
			if (typeof(JObject).IsAssignableFrom(type)) return JSON;
			if (typeof(XmlNode).IsAssignableFrom(type)) return XML;
			if (type == typeof(Location)) return LOCATION;
			if (type == typeof(Timespan)) return TIMESPAN;
			return NOTHING;
		}

		public static bool isTrue(object value)
		{
			if (value is bool)
			{
				return (bool)value;
			}
			if (value is string)
			{
				// Strings are never parsed as numbers: " True " is true, but "1" is false.
				return "true".Equals(((string)value).Trim(), StringComparison.OrdinalIgnoreCase);
			}
			try
			{
				// Anything else is true when it converts to a nonzero double, such as 2 or 0.5;
				// null, zero and values that Convert throws on all give false.
				return value != null && Convert.ToDouble(value) != 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool isStringBaseType(BaseTypes baseType)
		{
			// Delegates made from the same static method compare equal, so this holds for STRING,
			// HTML, TEXT, USERNAME and the five *NAME types; NOTHING's null delegate never
			// matches.
			return baseType != null && baseType._fromStream == STRING._fromStream;
		}

		public static IPrimitiveType ConvertToPrimitive(object value, BaseTypes baseType)
		{
			if (value is IPrimitiveType)
			{
				// A primitive already of the requested type is returned as is; one of another type
				// is unwrapped to its raw value and converted anew.
				if (((IPrimitiveType)value).getBaseType() == baseType)
				{
					return (IPrimitiveType)value;
				}
				value = ((IPrimitiveType)value).getValue();
			}
			// Json.NET scalars are unwrapped to their underlying .NET value before conversion.
			if (value is JValue)
			{
				value = ((JValue)value).Value;
			}
			// A null input, a null type or NOTHING (which has no converter) yields null rather
			// than throwing.
			if (value == null || baseType == null || baseType._fromObject == null)
			{
				return null;
			}
			return baseType._fromObject(value);
		}

		public static IPrimitiveType ConvertXMLToPrimitive(XmlElement element, BaseTypes baseType)
		{
			if (element == null || baseType == null || baseType._fromXML == null)
			{
				return null;
			}
			return baseType._fromXML(element);
		}

		public static IPrimitiveType GetDefault(BaseTypes baseType)
		{
			// Checked first, so every text-like type gets an empty string.
			if (isStringBaseType(baseType)) return new StringPrimitive("");
			if (baseType == NUMBER) return new NumberPrimitive(0.0);
			if (baseType == INTEGER) return new IntegerPrimitive(0);
			if (baseType == BOOLEAN) return new BooleanPrimitive(false);
			// The current UTC time, so two calls give different defaults.
			if (baseType == DATETIME) return new DatetimePrimitive(DateTime.UtcNow);
			if (baseType == INFOTABLE) return new InfoTablePrimitive(new InfoTable());
			// Every other type, NOTHING included, has no default.
			return null;
		}

		public static void generateConversionException(object value, BaseTypes baseType)
		{
			// Always throws; the message names the runtime type and value, so converting an int 5
			// to GUID gives "Unable to convert Int32 [5] to GUID".
			throw new InvalidCastException("Unable to convert " + (value == null ? "null" : value.GetType().Name + " [" + value + "]") + " to " + baseType);
		}

		/// <summary>Writes the base type code of the primitive, then its value (NOTHING for null).</summary>
		public static void WritePrimitiveToStream(Stream stream, IPrimitiveType value)
		{
			// A null value is written as the single NOTHING code byte with no payload, which
			// ReadPrimitiveFromStream turns back into null.
			if (value == null)
			{
				stream.WriteByte(NOTHING.code());
				return;
			}
			// The code byte goes first, so the reader knows which stream converter parses the
			// payload that follows.
			stream.WriteByte(value.getBaseType().code());
			value.writeToStream(stream);
		}

		/// <returns>the primitive that follows its base type code in the stream, null for NOTHING</returns>
		public static IPrimitiveType ReadPrimitiveFromStream(Stream stream)
		{
			int code = stream.ReadByte();
			// ReadByte returns -1 at the end of the stream.
			if (code < 0)
			{
				throw new EndOfStreamException();
			}
			// An unknown code makes fromCode throw ArgumentException.
			BaseTypes baseType = fromCode((byte)code);
			// NOTHING has no stream converter, so nothing more is read and null is returned.
			return baseType._fromStream == null ? null : baseType._fromStream(stream);
		}
	}
}
