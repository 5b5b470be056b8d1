/*
 * Holds a double as a typed primitive and converts it to and from other objects, strings, JSON,
 * XML text and a binary stream. A new instance holds NaN until a value is set. Strings are parsed
 * and produced with the invariant culture, so "1.5" means the same value on every machine.
 * readFromStream expects exactly the form that writeToStream emits.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using com.quararex.common.utils;


namespace com.quararex.types.primitives
{
    public class NumberPrimitive : PrimitiveBase, IPrimitiveType, System.IComparable
    {
        /// <summary>
        /// NaN marks a value that was never set, and getJSONSerializedValue turns it into null.
        /// </summary>
        private double _value = Double.NaN;

        public NumberPrimitive()
        {
        }

        public NumberPrimitive(double value)
        {
            setValue(value);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.NUMBER;
        }

        public object getValue()
        {
            return _value;
        }

        public double getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }

        public void setValue(double value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<double>(value);
        }

        public object getSerializedValue()
        {
            return _value;
        }

        public JToken getJSONSerializedValue()
        {
            // Deal with +Infinity, -Infinity and Nan
            if (double.IsInfinity(_value) || double.IsNaN(_value))
            {
                // JSON has no literal for NaN or the infinities, so these values become a null
                // token instead of a number.
                return null;
            }
            return new JValue(_value);
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue(getTypedValue());
        }

        /// <summary>
        /// Unboxes value as a double, so a boxed int or a NumberPrimitive throws
        /// InvalidCastException. Under double.CompareTo, NaN sorts before every number and equals
        /// another NaN.
        /// </summary>
        public int CompareTo(object value)
        {
            return getTypedValue().CompareTo((double)value);
        }

        public int compare(NumberPrimitive v1, NumberPrimitive v2)
        {
            // v2.getValue() returns a boxed double, which selects double.CompareTo(object) and
            // gives the same order as comparing the two doubles.
            return v1.getTypedValue().CompareTo(v2.getValue());
        }

        /// <summary>
        /// Checks double, bool (true gives 1, false gives 0), string (parsed with the invariant
        /// culture, so "2.5" gives 2.5) and XmlDocument first. Anything else goes to
        /// Convert.ChangeType, which turns, for example, an int 7 into 7.0.
        /// </summary>
        public static NumberPrimitive convertFromObject(object data)
        {
            if (data is double)
            {
                return new NumberPrimitive((double)data);
            }
            else if (data is bool)
            {
                return new NumberPrimitive((bool)data == true ? 1 : 0);
            }
            else if (data is string)
            {
                return new NumberPrimitive(Double.Parse((string)data, System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (data is XmlDocument)
            {
                return convertFromXML(((XmlDocument)data).DocumentElement);
            }

            try
            {
                double result = (double)Convert.ChangeType(data, typeof(Double));
                return new NumberPrimitive(result);
            }
            catch
            {
                // A null, or any value Convert.ChangeType cannot turn into a double, lands here,
                // and null is returned after the call.
                BaseTypes.generateConversionException(data, BaseTypes.NUMBER);
            }

            return null;
        }

        public IPrimitiveType Clone()
        {
            NumberPrimitive copy = new NumberPrimitive();
            copy.setValue(_value);
            return copy;
        }

        public string getStringValue()
        {
            // Invariant formatting keeps "." as the decimal separator, so convertFromXML can parse
            // the result back. NaN is written as "NaN".
            return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static NumberPrimitive convertFromXML(XmlElement content)
        {
            return new NumberPrimitive(Double.Parse(XMLUtilities.getNodeValue(content), System.Globalization.CultureInfo.InvariantCulture));
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static NumberPrimitive readFromStream(System.IO.Stream dis)
        {
            NetworkBinaryReader nbr = new NetworkBinaryReader(dis);
            return new NumberPrimitive(nbr.ReadDouble());
        }

        public void writeToStream(System.IO.Stream dos)
        {
            NetworkBinaryWriter nbw = new NetworkBinaryWriter(dos);
            nbw.Write(getTypedValue());
        }
    }
}
