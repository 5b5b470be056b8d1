/*
 * Wraps a 32-bit int as an SDK primitive and converts it between .NET objects, JSON, XML text and
 * binary streams. convertFromObject handles exact int, bool, string and XML inputs first, then
 * falls back to Convert.ChangeType for any other convertible value. All outward forms come from
 * the same int. The binary form is an Int32, which readFromStream reads back.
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
    public class IntegerPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        private int _value = 0;
        public IntegerPrimitive() : base() { }

        public IntegerPrimitive(int value)
        {
            if (value > Int32.MaxValue)
            {
                setValue(Int32.MaxValue);
            } else if (value < Int32.MinValue)
            {
                setValue(Int32.MinValue);
            }
            else
            {
                setValue(value);
            }
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.INTEGER;
        }

        public object getValue()
        {
            return _value;
        }

        public Int32 getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }
        

        public void setValue(int value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<int>(value);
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
            // Expects a boxed Int32. A boxed long or an IntegerPrimitive throws
            // InvalidCastException.
            Int32 otherValue = (Int32)value;
            return getTypedValue().CompareTo(otherValue);
        }

        public int compare(IntegerPrimitive v1, IntegerPrimitive v2)
        {
            // v2 goes in boxed, which Int32.CompareTo(object) accepts.
            return v1.getTypedValue().CompareTo(v2.getValue());
        }

        public static IntegerPrimitive convertFromObject(object data)
        {
            if (data is int)
            {
                return new IntegerPrimitive((int)data);
            }
            else if (data is bool)
            {
                // true maps to 1 and false maps to 0.
                return new IntegerPrimitive((bool)data == true ? 1 : 0);
            }
            else if (data is string)
            {            
                // Convert.ToInt32 throws FormatException for text that is not a number and
                // OverflowException for values outside the int range.
                return new IntegerPrimitive(Convert.ToInt32((string)data));
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {
                try {
                    // Convert.ChangeType rounds floating values to the nearest int with halves
                    // going to even, so 2.5 becomes 2 and 3.5 becomes 4. A long outside the int
                    // range throws OverflowException, which the catch turns into a conversion
                    // exception.
                    int value = (int)Convert.ChangeType(data, typeof(int));
                    return new IntegerPrimitive(value);
                }
                catch { 
                    BaseTypes.generateConversionException(data, BaseTypes.INTEGER);
                }
            }

            // Reached only if generateConversionException returns instead of throwing.
            return null;
        }

        public IPrimitiveType Clone()
        {
            IntegerPrimitive temp = new IntegerPrimitive();
            temp.setValue(this._value);
            return temp;
        }


        public string getStringValue()
        {
            return _value.ToString();
        }

        public static IntegerPrimitive convertFromXML(XmlElement content)
        {
            // int.Parse throws for text that is not a whole number, and nothing here catches it.
            return new IntegerPrimitive(int.Parse(XMLUtilities.getNodeValue(content)));
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static IntegerPrimitive readFromStream(Stream dis)
        {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            return new IntegerPrimitive(reader.ReadInt32());
        }

        public void writeToStream(Stream dos)
        {
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(this.getTypedValue());
        }
    }
}
