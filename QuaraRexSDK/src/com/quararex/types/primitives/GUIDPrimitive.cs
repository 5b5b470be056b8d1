/*
 * Holds a string identifier as an SDK primitive and converts it to and from .NET objects, JSON,
 * XML and binary streams. The text is kept exactly as given, and nothing checks that it has GUID
 * syntax. getNewGUID is the only place that produces a fresh value. Comparison ignores case, so
 * two spellings that differ only in letter case compare equal.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Xml;
using System.IO;
using com.quararex.common.utils;
using com.quararex.common.exceptions;

namespace com.quararex.types.primitives
{
    public class GUIDPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        /// <summary>
        /// Starts as an empty string, which every output form then carries unchanged.
        /// </summary>
        protected string _value = "";
        public GUIDPrimitive() : base() { }

        public GUIDPrimitive(string value)
        {
            setValue(value);
        }

        public static GUIDPrimitive getNewGUID()
        {
            // Guid.ToString() with no format gives the 36-character hyphenated lowercase form.
            return new GUIDPrimitive(Guid.NewGuid().ToString());
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.GUID;
        }

        public object getValue()
        {
            return _value;
        }

        public string getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }

        public string getStringValue()
        {
            return _value;
        }

        public void setValue(string value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<string>(value);
        }

        public object getSerializedValue()
        {
            return _value;
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue(_value);
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue(getTypedValue());
        }

        public int CompareTo(Object value)
        {
            // Expects a raw string, so a GUIDPrimitive argument throws InvalidCastException. A
            // null argument is allowed, and string.Compare sorts null before any string.
            string otherValue = (string)value;
            return string.Compare(getTypedValue(), otherValue, true);
        }

        public int compare(GUIDPrimitive v1, GUIDPrimitive v2)
        {
            return string.Compare(v1.getTypedValue(), v2.getTypedValue(), true);
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            // CDATA keeps the text unescaped, and convertFromXML reads it back through
            // XMLUtilities.getNodeValue.
            return parent.OwnerDocument.CreateCDataSection(this._value);            
        }

        public static GUIDPrimitive convertFromObject(object data)
        {
            if (data is string)
            {
                return new GUIDPrimitive((string)data);
            }
            else if (data is DateTime)
            {
                // A DateTime becomes its formatDateTime text, the same string form that
                // DatetimePrimitive uses.
                return new GUIDPrimitive(DateUtilities.formatDateTime((DateTime)data));
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {
                // Any other type is taken by its ToString(), so this method never reports a
                // conversion failure. A null argument throws NullReferenceException here.
                return new GUIDPrimitive(data.ToString());
            }
            
        }

        public IPrimitiveType Clone()
        {
            GUIDPrimitive temp = new GUIDPrimitive();
            temp.setValue(this._value);
            return temp;
        }

        public static GUIDPrimitive convertFromXML(XmlElement content)
        {
            return new GUIDPrimitive(XMLUtilities.getNodeValue(content));
        }

        public static GUIDPrimitive readFromStream(Stream dis)
        {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            // Pairs with the string write in writeToStream; the encoding of the string's length
            // belongs to NetworkBinaryReader and NetworkBinaryWriter.
            return new GUIDPrimitive(reader.ReadString());
        }

        public void writeToStream(Stream dos)
        {
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(this.getTypedValue());
        }
    }
}
