/*
 * Holds a string as a typed primitive and converts it to and from other objects, JSON, XML and a
 * binary stream without changing the text. Comparisons ignore case, so "abc" and "ABC" compare as
 * equal. XML output goes into a CDATA section, and convertFromXML reads the element's node value
 * back.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using com.quararex.common.utils;


namespace com.quararex.types.primitives
{
    public class StringPrimitive : PrimitiveBase, IPrimitiveType, System.IComparable
    {
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        protected string _value = "";

        public StringPrimitive()
        {
        }

        public StringPrimitive(string value)
        {
            setValue(value);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.STRING;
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

        /// <summary>
        /// Accepts either a StringPrimitive or a string; any other type throws InvalidCastException
        /// on the cast. The true argument makes the comparison case-insensitive.
        /// </summary>
        public int CompareTo(object value)
        {
            return string.Compare(getTypedValue(), value is StringPrimitive ? ((StringPrimitive)value).getTypedValue() : (string)value, true);
        }

        public int compare(StringPrimitive v1, StringPrimitive v2)
        {
            return string.Compare(v1.getTypedValue(), v2.getTypedValue(), true);
        }

        /// <summary>
        /// CDATA keeps characters such as &lt; and &amp; unescaped in the output.
        /// </summary>
        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateCDataSection(_value);
        }

        /// <summary>
        /// DateTime values are formatted by DateUtilities.formatDateTime rather than
        /// DateTime.ToString. Any other non-null object uses its own ToString, and null throws
        /// NullReferenceException.
        /// </summary>
        public static StringPrimitive convertFromObject(object data)
        {
            if (data is string)
            {
                return new StringPrimitive((string)data);
            }
            else if (data is DateTime)
            {
                return new StringPrimitive(com.quararex.common.utils.DateUtilities.formatDateTime((DateTime)data));
            }
            else if (data is XmlDocument)
            {
                return convertFromXML(((XmlDocument)data).DocumentElement);
            }
            return new StringPrimitive(data.ToString());
        }

        public IPrimitiveType Clone()
        {
            StringPrimitive copy = new StringPrimitive();
            copy.setValue(_value);
            return copy;
        }

        public static StringPrimitive convertFromXML(XmlElement content)
        {
            return new StringPrimitive(XMLUtilities.getNodeValue(content));
        }

        /// <summary>
        /// Reads exactly the form that writeToStream writes through NetworkBinaryWriter.
        /// </summary>
        public static StringPrimitive readFromStream(System.IO.Stream dis)
        {
            NetworkBinaryReader nbr = new NetworkBinaryReader(dis);
            return new StringPrimitive(nbr.ReadString());
        }

        public void writeToStream(System.IO.Stream dos)
        {
            NetworkBinaryWriter nbw = new NetworkBinaryWriter(dos);
            nbw.Write(getTypedValue());
        }
    }
}
