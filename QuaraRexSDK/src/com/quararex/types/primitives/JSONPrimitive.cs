/*
 * Wraps a JSON object as an SDK primitive. convertFromObject turns JObjects, JArrays, InfoTables,
 * ValueCollections, strings and XML into a JObject. Output uses the JObject itself for JSON, its
 * written text for strings and binary streams, and a json element holding that text for XML. The
 * text forms fall back to "{}" or to an empty element when writing fails.
 */
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Xml;
using com.quararex.types.collections;
using System.IO;

namespace com.quararex.types.primitives
{
    public class JSONPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        /// <summary>
        /// Starts as a new empty object, but the JObject constructor and setValue accept any value,
        /// including null.
        /// </summary>
        private JObject _values = JSONUtilities.createJSON() ;
        public JSONPrimitive() : base() { }

        public JSONPrimitive(JObject values)
        {
            this._values = values;
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.JSON;
        }

        public JToken getJSONSerializedValue()
        {
            // Returns the held object itself, so changes made through the returned token also
            // change this primitive.
            return _values;
        }

        public object getValue()
        {
            return _values;
        }

        public JObject getTypedValue()
        {
            return _values;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_values);
        }


        public void setValue(JObject value)
        {
            _values = value;
        }

        public void setValue<T>(T value)
        {
            _values = convertValue<JObject>(value);
        }

        public void writeToGenerator(JsonWriter generator)
        {
            JSONUtilities.writeJSONObjectToGenerator(getTypedValue(), generator);
        }

        public int CompareTo(Object value)
        {
            // Expects a raw JObject, so a JSONPrimitive argument throws InvalidCastException.
            JObject otherValue = (JObject)value;
            return compare(getTypedValue(), otherValue);
        }

        public int compare(JSONPrimitive v1, JSONPrimitive v2)
        {
            return compare(v1.getTypedValue(), v2.getTypedValue());
        }

        public int compare(JObject v1, JObject v2)
        {
            return -1;
        }

        public static JSONPrimitive convertFromObject(object data)
        {
            if (data is JObject)
            {
                return new JSONPrimitive((JObject)data);
            }
            else if (data is JArray)
            {
                // A JArray is not a JObject, so JSONUtilities.wrapJSONArray wraps it to fit the
                // object field.
                return new JSONPrimitive(JSONUtilities.wrapJSONArray((JArray)data));
            }
            else if (data is InfoTable)
            {
                // Keeps only the first row, typed by the table's data shape. A table with no rows
                // becomes an empty object, and any further rows are dropped.
                InfoTable table = (InfoTable)data;
                JObject result = JSONUtilities.createJSON();
                if(table.getRowCount() > 0){
                    ValueCollection vc = table.getRow(0);
                    result = vc.toJSONTyped(table.getDataShape());
                }
                return new JSONPrimitive(result);
            }
            else if (data is ValueCollection)
            {
                JObject result = JSONUtilities.createJSON();
                ValueCollection vcResult = (ValueCollection)data;
                // Each key's serialized value becomes a property of the same name; JObject.Add
                // throws if that name is already present.
                foreach(String name in vcResult.Keys){
                    result.Add(name, (JToken)vcResult.getJSONSerializedValue(name));
                }
                return new JSONPrimitive(result);
            }
            else if (data is string)
            {
                if(String.IsNullOrEmpty((string)data))
                {
                    // An empty string gives an empty object instead of a parse error.
                    return new JSONPrimitive();
                }
                else
                {
                    return new JSONPrimitive(JSONUtilities.readJSON((string)data));
                }
                
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {                
                BaseTypes.generateConversionException(data, BaseTypes.JSON);
            }

            return null;
        }

        public IPrimitiveType Clone()
        {
            // DeepClone makes the copy independent of the original's nested tokens, and a null
            // value gives a clone that holds null.
            return new JSONPrimitive((JObject)_values?.DeepClone());
        }

        public static JSONPrimitive convertFromXML(XmlElement content)
        {
            // Reads the text of the child element named json, the tag that convertToXML writes.
            // Missing or empty text yields an empty object.
            String jsonString = XMLUtilities.getElementValueByTagName(content, "json");
            if (StringUtilities.isNonEmpty(jsonString))
            {
                return new JSONPrimitive(JSONUtilities.readJSON(jsonString));
            }

            return new JSONPrimitive();
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            
            XmlElement json = parent.OwnerDocument.CreateElement("json");
            // A serialization failure is swallowed, leaving an empty json element.
            try{
                XmlCDataSection cData = parent.OwnerDocument.CreateCDataSection(JSONUtilities.writeJSON(getTypedValue()));
                json.AppendChild(cData);    
            }catch(Exception){ }
            

            return json;
        }

        public string getStringValue()
        {
            try
            {
                return JSONUtilities.writeJSON(_values);
            }
            catch (Exception)
            {
                return "{}";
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

        public static JSONPrimitive readFromStream(Stream dis)
        {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            // Parses the string that writeToStream wrote, which is "{}" if writing the object had
            // failed.
            return new JSONPrimitive(JSONUtilities.readJSON(reader.ReadString()));
        }

        public void writeToStream(Stream dos)
        {
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            writer.Write(this.getStringValue()); 
        }
    }
}
