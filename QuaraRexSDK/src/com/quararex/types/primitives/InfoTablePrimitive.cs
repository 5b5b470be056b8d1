/*
 * Wraps an InfoTable, the SDK's tabular type, as a primitive so a table can travel through the
 * same conversion paths as scalar values. Incoming strings are parsed as JSON, and JObjects, byte
 * arrays, other arrays and XML go to the matching InfoTable factory. Outgoing forms delegate to
 * the table's own toJSON, toXML and writeToStream. JSON and string output fall back to empty
 * results when serialization throws, while XML output lets the exception through.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Xml;
using System.IO;
using com.quararex.common.utils;
using com.quararex.common.exceptions;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.common;

namespace com.quararex.types.primitives
{
    public class InfoTablePrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        /// <summary>
        /// Starts as an empty table, but the InfoTable constructor and setValue accept any value,
        /// including null.
        /// </summary>
        private InfoTable _infoTable = new InfoTable();

        public InfoTablePrimitive() : base() { }
        public InfoTablePrimitive(InfoTable infoTable)
        {
            this._infoTable = infoTable;
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.INFOTABLE;
        }

        /// <summary>
        /// Falls back in two stages: first to the JSON of a new empty table, then to an empty JSON
        /// object if even that fails, so this method never throws.
        /// </summary>
        public JToken getJSONSerializedValue()
        {
            try
            {
                return _infoTable.toJSON();
            } catch (Exception)
            {
                try
                {
                    return (new InfoTable()).toJSON();
                } catch (Exception){
                    return JSONUtilities.createJSON();
                }
            }
        }

        public object getValue()
        {
            return _infoTable;
        }

        public InfoTable getTypedValue()
        {
            return _infoTable;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_infoTable);
        }

        public void writeToGenerator(JsonWriter generator)
        {
            JSONUtilities.writeInfoTableToGenerator(generator, getTypedValue());
        }

        public void setValue(InfoTable value)
        {
            _infoTable = value;
        }

        public void setValue<T>(T value)
        {
            _infoTable = convertValue<InfoTable>(value);
        }
        
        public int CompareTo(Object value)
        {
            // Expects a raw InfoTable, not an InfoTablePrimitive, or the cast throws
            // InvalidCastException.
            InfoTable otherValue = (InfoTable)value;
            return compare(this.getTypedValue(), otherValue);
        }

        public int compare(InfoTablePrimitive v1, InfoTablePrimitive v2)
        {
            return this.compare(v1.getTypedValue(),v2.getTypedValue());
        }

        /// <summary>
        /// Tables whose data shapes do not match compare as 1, whatever the argument order. Only
        /// tables with the same shape are ordered, and only by row count. For example, matching
        /// shapes with 3 and 5 rows give a negative result, and 4 and 4 rows give 0 whatever the
        /// rows contain.
        /// </summary>
        public int compare(InfoTable v1, InfoTable v2)
        {
            int i = 0;

            if (!v1.getDataShape().matches(v2.getDataShape()))
                i = 1;

            if (i == 0)
                i = v1.getRowCount().CompareTo(v2.getRowCount());

            return i;
        }

        public static InfoTablePrimitive convertFromObject(object data)
        {
            if (data is string)
            {
                // An empty string gives an empty table instead of a JSON parse error.
                if (String.IsNullOrEmpty((string)data))
                {
                    return new InfoTablePrimitive(new InfoTable());
                }
                else
                {
                    
                    InfoTable result = InfoTable.fromJSON(com.quararex.common.utils.JSONUtilities.readJSON((string)data));
                    return new InfoTablePrimitive(result);
                }

                
            }
            else if (data is InfoTable)
            {                
                return new InfoTablePrimitive((InfoTable)data);
            }
            else if (data is JObject)
            {
                return new InfoTablePrimitive(InfoTable.fromJSON((JObject)data));
            }
            else if (data is byte[])
            {
                // byte[] must be tested before the general array check below, because a byte array
                // is also an array and would otherwise go to fromArray.
                return new InfoTablePrimitive(InfoTable.fromBinary((byte[])data));
            }else if (data.GetType().IsArray)
            {
                return new InfoTablePrimitive(InfoTable.fromArray(data as Array));
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {                
                BaseTypes.generateConversionException(data, BaseTypes.INFOTABLE);
            }

            return null;
        }

        public IPrimitiveType Clone()
        {            
            return new InfoTablePrimitive((InfoTable)this._infoTable.Clone());
        }

        public static InfoTablePrimitive convertFromXML(XmlElement content)
        {
            // Expects the table under a child element named infoTable, the same tag that
            // convertToXML writes.
            XmlElement infoTableXML = XMLUtilities.getChildElementByTagName(content, "infoTable");            
            InfoTable result = InfoTable.fromXML(infoTableXML);
            return new InfoTablePrimitive(result);
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            try
            {
                return _infoTable.toXML(parent.OwnerDocument, "infoTable");
            }
            catch (Exception)
            {
                throw;
            }


            
        }

        public string getStringValue()
        {
            // Returns an empty string instead of throwing when the table cannot be written as
            // JSON; getSerializedValue hands out this same text.
            try
            {
                return JSONUtilities.writeJSON(_infoTable.toJSON());
            }
            catch (Exception)
            {
                return "";
            }
            
        }

        public object getSerializedValue()
        {
            try
            {
                return getStringValue();
            }
            catch (Exception)
            {
                return "";
            }
            
        }

        public static InfoTablePrimitive readFromStream(Stream dis)
        {
            // The binary layout belongs entirely to InfoTable's own readFromStream and
            // writeToStream.
            return new InfoTablePrimitive(InfoTable.readFromStream(dis));
        }

        public void writeToStream(Stream dos)
        {
            this.getTypedValue().writeToStream(dos);
        }

    }
}
