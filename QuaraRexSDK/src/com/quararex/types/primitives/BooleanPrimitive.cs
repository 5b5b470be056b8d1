/*
 * Wraps a single bool as one of the SDK's primitive values and converts it between raw .NET
 * objects, JSON, XML text and a binary stream. The static convertFromObject and convertFromXML
 * build instances from incoming data, and the instance methods write the held value back out.
 * Every outward form comes from the same field, so a value written by writeToStream or
 * convertToXML is read back by readFromStream or convertFromXML. Comparison orders false before
 * true.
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
    public class BooleanPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        /// <summary>
        /// Defaults to false, so an instance made with the parameterless constructor reads as false
        /// in every output form.
        /// </summary>
        private Boolean _value = false;
        public BooleanPrimitive() : base() { }

        public BooleanPrimitive (Boolean value)
        {
            setValue(value);
        }

        public Object getValue()
        {
            return _value;
        }

        public Boolean getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }

        public void setValue(Boolean value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<bool>(value);
        }

        public object getSerializedValue()
        {
            return _value;
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue(getTypedValue());
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue(_value);
        }

        public string getStringValue()
        {
            return _value.ToString();
        }

        public int compare(BooleanPrimitive v1, BooleanPrimitive v2)
        {
            // v2's value goes in boxed, which Boolean.CompareTo(object) accepts because it is a
            // boxed bool.
            return v1.getTypedValue().CompareTo(v2.getValue());
        }

        public int CompareTo(Object value)
        {
            // Accepts either another BooleanPrimitive or a raw boxed bool. Any other type fails
            // the cast with InvalidCastException, and null fails the unboxing with
            // NullReferenceException.
            bool otherValue = value is BooleanPrimitive ? ((BooleanPrimitive)value).getTypedValue() : (bool)value;
            return getTypedValue().CompareTo(otherValue);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.BOOLEAN;
        }

        public static BooleanPrimitive convertFromObject(object data)
        {
            // Types not listed here, such as short or decimal, go to the conversion exception
            // helper.
            if (data is bool)
            {
                return new BooleanPrimitive((bool)data);
            }
            else if (data is string)
            {
                return new BooleanPrimitive(StringUtilities.parseBoolean((string)data));
            }
            else if (data is Int32)
            {
                // Numbers map to true when nonzero: 0 gives false and -3 gives true. For float or
                // double, NaN also gives true, because NaN never equals zero.
                return new BooleanPrimitive(((int)data) == 0 ? false : true);
            }
            else if (data is Int64)
            {
                return new BooleanPrimitive(((long)data) == 0 ? false : true);
            }
            else if (data is Single)
            {
                return new BooleanPrimitive(((float)data) == 0.0f ? false : true);
            }
            else if (data is Double)
            {
                return new BooleanPrimitive(((double)data) == 0.0d ? false : true);
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {
                BaseTypes.generateConversionException(data, BaseTypes.BOOLEAN);
            }

            // Reached only if generateConversionException returns instead of throwing.
            return null;
        }

        public IPrimitiveType Clone()
        {
            BooleanPrimitive temp = new BooleanPrimitive();
            temp.setValue(this._value);
            return temp;
        }

        public static BooleanPrimitive convertFromXML(XmlElement content)
        {            
            return new BooleanPrimitive(StringUtilities.parseBoolean(XMLUtilities.getNodeValue(content)));
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static BooleanPrimitive readFromStream(Stream dis)
        {
            // Reads the value in the format that writeToStream writes through NetworkBinaryWriter,
            // so the two must stay paired.
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            return new BooleanPrimitive(reader.ReadBoolean());
        }

        public void writeToStream(Stream dos)
        {
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(this.getTypedValue());
        }
    }
}
