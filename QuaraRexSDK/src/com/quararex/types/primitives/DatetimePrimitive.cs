/*
 * Wraps a DateTime as an SDK primitive and moves it between .NET objects, JSON, XML text and
 * binary streams. In JSON, getSerializedValue and the binary stream, the value travels as the long
 * that DateUtilities.ToJavaTime produces. The long constructor turns such a number back through
 * DateUtilities.ToDateTime. XML and getStringValue use the text of DateUtilities.formatDateTime
 * instead, which convertFromXML reads back with parseDateTime.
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
    public class DatetimePrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        /// <summary>
        /// Holds default(DateTime), the smallest DateTime value, until a value is set.
        /// </summary>
        private DateTime _value = new DateTime();
        public DatetimePrimitive() : base() { }

        public DatetimePrimitive(long value)
        {
            setValue(com.quararex.common.utils.DateUtilities.ToDateTime(value));
        }

        public DatetimePrimitive(DateTime value)
        {
            setValue(value);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.DATETIME;
        }

        public object getValue()
        {
            return _value;
        }

        public DateTime getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }


        public void setValue(DateTime value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<DateTime>(value);
        }

        public void writeToGenerator(JsonWriter generator)
        {
            // Casts the boxed result of getSerializedValue to long, so that method must keep
            // returning a long.
            generator.WriteValue((long)getSerializedValue());
        }

        public object getSerializedValue()
        {
            return DateUtilities.ToJavaTime(_value);
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue((long)getSerializedValue());
        }

        public int CompareTo(Object value)
        {
            // Expects a raw boxed DateTime. Passing a DatetimePrimitive or any other type throws
            // InvalidCastException.
            DateTime otherValue = (DateTime)value;
            return getTypedValue().CompareTo(otherValue);
        }

        public int compare(DatetimePrimitive v1, DatetimePrimitive v2)
        {
            return v1.getTypedValue().CompareTo(v2.getTypedValue());
        }

        public static DatetimePrimitive convertFromObject(object data)
        {
            if (data is DateTime)
            {
                return new DatetimePrimitive((DateTime)data);
            }
            else if (data is Int64)
            {
                // Every numeric branch ends in the long constructor, so a number is read in the
                // same long form that ToJavaTime produces. The Int32 branch below widens to long
                // implicitly.
                return new DatetimePrimitive((long)System.Convert.ChangeType(data, typeof(long)));
            }
            else if (data is Int32)
            {
                return new DatetimePrimitive((int)System.Convert.ChangeType(data, typeof(int)));
            }
            else if (data is Single)
            {
                // Convert.ChangeType rounds Single and Double to the nearest long, with halves
                // going to even: 2.5 becomes 2 and 3.5 becomes 4.
                return new DatetimePrimitive((long)System.Convert.ChangeType(data, typeof(long)));
            }
            else if (data is Double)
            {
                return new DatetimePrimitive((long)System.Convert.ChangeType(data, typeof(long)));
            }
            else if (data is string)
            {
                // An empty string yields null rather than a primitive or an exception, so callers
                // must handle a null result.
                if (String.IsNullOrEmpty((string)data))
                {
                    return null;
                }
                else
                {
                    return new DatetimePrimitive(DateUtilities.parseDateTime((string)data));
                }
                
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {
                BaseTypes.generateConversionException(data, BaseTypes.DATETIME);
            }

            // Reached only if generateConversionException returns instead of throwing.
            return null;
        }

        public string getStringValue()
        {
            return DateUtilities.formatDateTime(this._value);
        }

        public IPrimitiveType Clone()
        {
            DatetimePrimitive temp = new DatetimePrimitive();
            temp.setValue(this._value);
            return temp;
        }

        public static DatetimePrimitive convertFromXML(XmlElement content)
        {
            return new DatetimePrimitive(DateUtilities.parseDateTime(XMLUtilities.getNodeValue(content)));
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static DatetimePrimitive readFromStream(Stream dis)
        {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            // Reads the eight-byte Int64 in ToJavaTime form that writeToStream writes.
            return new DatetimePrimitive(reader.ReadInt64());
        }

        public void writeToStream(Stream dos)
        {
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(DateUtilities.ToJavaTime(this.getTypedValue()));
        }
    }
}
