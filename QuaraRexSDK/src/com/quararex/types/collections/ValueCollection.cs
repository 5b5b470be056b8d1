/*
 * Stores a row of named primitive values in a string-keyed dictionary and converts it to and from
 * XML, JSON, InfoTable and NamedValueCollection forms. Writes through Add, setValue and the
 * SetValue family replace any existing entry, and the SetValue family first converts raw objects
 * through BaseTypes.ConvertToPrimitive into the requested base type. Reads through get,
 * getPrimitive and the getXValue helpers return null for a missing key or a null entry, whereas
 * the indexer goes straight to the dictionary. The typed XML and JSON readers walk a
 * DataShapeDefinition to decide which fields are read, how each is converted and which defaults
 * fill gaps.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.common;
using com.quararex.common.utils;
using com.quararex.types.primitives;
using com.quararex.metadata;


namespace com.quararex.types.collections
{
    public class ValueCollection : ICloneable
    {
        /// <summary>
        /// Backing store; a key may map to null, which the null-checking getters and the
        /// serializers treat like a missing key.
        /// </summary>
        private Dictionary<string, IPrimitiveType> _col = new Dictionary<string, IPrimitiveType>();

        public ValueCollection() { }

        /// <summary>
        /// Reads straight from the dictionary, so a missing name throws KeyNotFoundException,
        /// unlike get and getPrimitive which return null; the setter adds or replaces.
        /// </summary>
        public IPrimitiveType this[string name]
        {
            get
            {
                return _col[name];
            }
            set
            {
                _col[name] = value;
            }
        }

        public bool isEmpty()
        {
            return (_col.Count == 0);
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        public Dictionary<string, IPrimitiveType>.KeyCollection Keys
        {
            get
            {
                return _col.Keys;
            }
        }

        /// <summary>
        /// Replaces the value when the key exists instead of throwing like Dictionary.Add, so a
        /// repeated key keeps the last value written.
        /// </summary>
        public void Add(string key, IPrimitiveType value)
        {
            if (_col.ContainsKey(key))
            {
                _col[key] = value;
            }
            else
            {
                _col.Add(key, value);
            }
        }

        public bool Remove(string key)
        {
            return _col.Remove(key);
        }

        /// <summary>
        /// Returns null for a missing key, so a caller cannot tell an absent key from one mapped to
        /// null without ContainsKey.
        /// </summary>
        public IPrimitiveType get(string key)
        {
            IPrimitiveType aResult = null;

            if (_col.ContainsKey(key))
            {
                aResult = _col[key];
            }

            return aResult;
        }

        public bool ContainsKey(string key)
        {
            return _col.ContainsKey(key);
        }

        /// <summary>
        /// Null when the name is absent or mapped to null; otherwise the primitive's own serialized
        /// form.
        /// </summary>
        public Object getSerializedValue(string name)
        {
            Object aResult = null;

            if (_col.ContainsKey(name))
            {
                IPrimitiveType aVal = _col[name];
                if (aVal != null)
                {
                    aResult = aVal.getSerializedValue();
                }
            }

            return aResult;
        }

        /// <summary>
        /// Same add-or-replace behavior as Add.
        /// </summary>
        public void setValue(String name, IPrimitiveType value)
        {
            if (_col.ContainsKey(name))
            {
                _col[name] = value;
            }
            else
            {
                _col.Add(name, value);
            }
        }

        /// <summary>
        /// Converts value to the field's base type and stores it under the field's name, replacing
        /// any existing entry.
        /// </summary>
        public void SetValue(FieldDefinition fieldDefinition, Object value)
        {
            IPrimitiveType aValue = BaseTypes.ConvertToPrimitive(value, fieldDefinition.getBaseType());
            string fieldName = fieldDefinition.getName();

            if (_col.ContainsKey(fieldName))
            {
                _col[fieldName] = aValue;
            }
            else
            {
                _col.Add(fieldName, aValue);
            }
        }

        /// <summary>
        /// All typed setters below funnel here, so BaseTypes.ConvertToPrimitive decides which raw
        /// objects each type accepts and what a failed conversion does.
        /// </summary>
        public void SetValue(String name, Object value, BaseTypes baseType)
        {
            IPrimitiveType aValue = BaseTypes.ConvertToPrimitive(value, baseType);

            if (_col.ContainsKey(name))
            {
                _col[name] = aValue;
            }
            else
            {
                _col.Add(name, aValue);
            }
        }


        public void SetBooleanValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.BOOLEAN);
        }

        public void SetNumberValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.NUMBER);
        }

        public void SetIntegerValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.INTEGER);
        }

        public void SetImageValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.IMAGE);
        }

        public void SetTagsValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.TAGS);
        }

        public void SetInfoTableValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.INFOTABLE);
        }

        public void SetDateTimeValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.DATETIME);
        }

        public void SetStringValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.STRING);
        }

        public void SetLocationValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.LOCATION);
        }

        public void SetXMLValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.XML);
        }

        public void SetJSONValue(String name, Object value)
        {
            SetValue(name, value, BaseTypes.JSON);
        }

        /// <summary>
        /// Like getSerializedValue but returns the JSON form; toJSON and toJSONTyped cast the
        /// result to JToken.
        /// </summary>
        public Object getJSONSerializedValue(string name)
        {
            Object aResult = null;

            if (_col.ContainsKey(name))
            {
                IPrimitiveType aVal = _col[name];
                if (aVal != null)
                {
                    aResult = aVal.getJSONSerializedValue();
                }
            }

            return aResult;
        }

        /// <summary>
        /// Returns the primitive's raw value, with null for an absent name or a null entry.
        /// </summary>
        public Object getValue(string name)
        {
            Object aResult = null;

            if (_col.ContainsKey(name))
            {
                IPrimitiveType aVal = _col[name];
                if (aVal != null)
                {
                    aResult = aVal.getValue();
                }
            }

            return aResult;
        }

        public String getStringValue(string name)
        {
            string aResult = null;

            if (_col.ContainsKey(name))
            {
                IPrimitiveType aVal = _col[name];
                if (aVal != null)
                {
                    aResult = aVal.getStringValue();
                }
            }

            return aResult;
        }

        public IPrimitiveType getPrimitive(string name)
        {
            if (_col.ContainsKey(name))
            {
                return _col[name];
            }

            return null;
        }

        /// <summary>
        /// Typed wrapper over the virtual Clone, so the copy's concrete type is whatever an
        /// override of Clone produces.
        /// </summary>
        public ValueCollection clone()
        {
            return (ValueCollection)Clone();
        }

        /// <summary>
        /// Copies each key and calls Clone on its primitive; null entries stay null in the copy.
        /// </summary>
        public virtual object Clone()
        {
            ValueCollection aResult = new ValueCollection();

            foreach (String key in _col.Keys)
            {
                aResult._col.Add(key, _col[key]?.Clone());
            }

            return aResult;
        }

        /// <summary>
        /// Checks only this collection's keys, so extra keys in valuesToCompare are ignored, and
        /// valuesToCompare must not be null. Example: this {a:1} against {a:1, b:2} matches, but
        /// against {} fails because a is missing there. Two null entries count as equal, and a
        /// CompareTo that throws counts as a mismatch.
        /// </summary>
        public Boolean matches(ValueCollection valuesToCompare)
        {
            foreach (string key in _col.Keys)
            {
                IPrimitiveType myPrim = getPrimitive(key);
                IPrimitiveType compPrim = valuesToCompare.getPrimitive(key);

                //If one of the primitives is null and the other isn't they don't match
                //soon as we compare the values, we'll know that they don't match
                if (myPrim == null)
                {
                    if (compPrim == null)
                    {
                        //Continue on to the next set of values otherwise we'll accidentally
                        //return true
                        continue;
                    }

                    return false;
                }
                else
                {
                    if (compPrim == null)
                    {
                        return false;
                    }
                }

                //We've got two non-null values we need to compare
                try
                {
                    int result = myPrim.CompareTo(compPrim);

                    if (result != 0)
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /**
     * From XML, generate a new ValueCollection based on the
     * DataShapeDefinition supplied
     *
     * @param element
     * @param type
     * @return
     */
        public static ValueCollection fromXMLTyped(XmlElement element, DataShapeDefinition type)
        {
            ValueCollection aResult = new ValueCollection();

            XmlNodeList childList = element.ChildNodes;

            for (int i = 0; i < childList.Count; i++)
            {
                XmlNode aNode = childList[i];

                // Text, whitespace and comment nodes are skipped; only element children are
                // considered.
                if (aNode.NodeType == XmlNodeType.Element)
                {
                    XmlElement childElement = (XmlElement)aNode;
                    string childName = childElement.LocalName;

                    FieldDefinition fd = type.getFieldDefinition(childName);
                    // Elements whose local name is not a field of the data shape are ignored.
                    if (fd != null)
                    {
                        BaseTypes aType = fd.getBaseType();

                        try
                        {
                            IPrimitiveType prim = BaseTypes.ConvertXMLToPrimitive(childElement, aType);
                            if (prim != null)
                            {
                                aResult.Add(childElement.LocalName, prim);
                            }
                        }
                        catch (Exception e)
                        {
                            // Rethrows with the field name prefixed; only the message of the
                            // original exception is carried over.
                            throw new Exception("Conversion Error on Field " + childName + " : " + e.Message);
                        }
                    }
                }
            }

            //Now go through the fields defined to be sure we fill out any that are missed as well as any default values
            foreach (FieldDefinition fd in type.getFields().Values)
            {
                // Fills defaults only for fields that produced no value, so a field whose
                // conversion returned null also receives its default here.
                if ((aResult.get(fd.getName()) == null) && fd.getDefaultValue() != null)
                {
                    aResult.Add(fd.getName(), fd.getDefaultValue());
                }
            }

            return (aResult);
        }

        /**
     * Emit an XML representation of the current collection of values using the supplied
     * type definition and wrap it in the element name supplied
     *
     * @param doc
     * @param td
     * @param name
     * @return
     */
        public XmlElement toXMLTyped(XmlDocument doc, DataShapeDefinition td, string name)
        {
            XmlElement rowElement = doc.CreateElement(name);

            // Walks this collection's own keys rather than the data shape's fields, writing one
            // child element per key named after it.
            foreach (string columnName in _col.Keys)
            {
                XmlElement cellEle = doc.CreateElement(columnName);

                IPrimitiveType aVal = getPrimitive(columnName);
                // Null entries produce no cell element at all, while a primitive whose XML
                // conversion yields null still produces an empty cell element.
                if (aVal != null)
                {
                    XmlNode node = getPrimitive(columnName).convertToXML(cellEle);
                    if (node != null)
                    {
                        cellEle.AppendChild(node);
                    }

                    rowElement.AppendChild(cellEle);
                }
            }

            return rowElement;
        }

        /**
     * Convert a JSON object into a value collection based on the DataShapeDefinition
     *
     * @param jsonObject
     * @param type
     * @return
     */
        public static ValueCollection fromJSONTyped(Object obj, DataShapeDefinition type)
        {
            // The argument must be a JObject; the cast throws otherwise.
            JObject jsonObject = (JObject) obj;
            ValueCollection aResult = new ValueCollection();

            // Driven by the data shape, so JSON properties without a matching field are dropped.
            foreach (FieldDefinition fd in type.getFields().Values)
            {
                // GetValue returns null for a missing property, which sends the field to the
                // default branch.
                JToken value = jsonObject.GetValue(fd.getName());

                if (value != null)
                {
                    IPrimitiveType prim = null;
                    try
                    {
                        prim = BaseTypes.ConvertToPrimitive(value, fd.getBaseType());
                        if (prim != null)
                        {
                            aResult.Add(fd.getName(), prim);
                        }
                    }
                    catch (Exception)
                    {
                        //If there's an error just null or set the default value if there is one
                        if (fd.getDefaultValue() != null)
                        {
                            // A failed conversion is swallowed and replaced by the field default,
                            // or the field is left out when it has none.
                            aResult.Add(fd.getName(), fd.getDefaultValue());
                        }
                    }
                }
                else
                {
                    //If there's no value at all, just null or set the default value if there is one
                    if (fd.getDefaultValue() != null)
                    {
                        aResult.Add(fd.getName(), fd.getDefaultValue());
                    }
                }
            }

            return aResult;
        }

        /// <summary>
        /// Unlike fromJSONTyped, absent fields stay absent and a conversion exception propagates to
        /// the caller instead of being replaced by a default.
        /// </summary>
        public static ValueCollection fromJSONTypedWithoutDefaults(JObject jsonObject, DataShapeDefinition type)
        {
            ValueCollection aResult = new ValueCollection();

            foreach (FieldDefinition fd in type.getFields().Values)
            {
                // The JObject indexer returns null for a missing property, so such fields are
                // skipped.
                object value = jsonObject[fd.getName()];

                if (value != null)
                {
                    IPrimitiveType primitive = BaseTypes.ConvertToPrimitive(value, fd.getBaseType());
                    if (primitive != null)
                    {
                        aResult.Add(fd.getName(), primitive);
                    }
                }
            }

            return aResult;
        }

        /**
     * Create a new JSON object which is typed based on the DataShapeDefinition
     *
     * @param td
     * @return
     */
        public JObject toJSONTyped(DataShapeDefinition td)
        {
            JObject result = JSONUtilities.createJSON();

            // Emits only fields named in the data shape, skipping absent or null values, so keys
            // outside the shape are not written.
            foreach (FieldDefinition fd in td.getFields().Values)
            {
                object val = getJSONSerializedValue(fd.getName());
                if (val != null)
                {
                    result.Add(fd.getName(), (JToken)val);
                }
            }

            return result;
        }

        /// <summary>
        /// Emits every key of this collection, omitting null entries; AspectCollection overrides
        /// this.
        /// </summary>
        public virtual JObject toJSON()
        {
            JObject result = JSONUtilities.createJSON();

            foreach (String fieldName in _col.Keys)
            {
                object val = getJSONSerializedValue(fieldName);
                if (val != null)
                {
                    result.Add(fieldName, (JToken)val);
                }
            }

            return result;
        }

        /// <summary>
        /// Same check as ContainsKey.
        /// </summary>
        public bool has(String name)
        {
            return _col.ContainsKey(name);
        }

        /// <summary>
        /// Builds a single-row InfoTable: one field per key, typed from the stored primitive's base
        /// type, after which addRow is given this collection.
        /// </summary>
        public InfoTable toInfoTable()
        {
            InfoTable result = new InfoTable();

            //Create the field data based on the IPrimitive data for each Primitive...the name is the key in the hashmap.
            Dictionary<string, IPrimitiveType>.Enumerator iterator = _col.GetEnumerator();

            while (iterator.MoveNext())
            {
                string key = iterator.Current.Key;
                IPrimitiveType prim = _col[key];

                result.addField(new FieldDefinition(key, (prim.getBaseType())));
            }

            //Add this row into the Infotable...which should result in a field added for every object in the "this" ValueCollection
            result.addRow(this);

            return result;

        }

        public InfoTable toInfoTable(string name)
        {
            //Note that if a name is supplied, it's not doing anything with it.
            return toInfoTable();
        }

        /// <summary>
        /// Converts this value collection to a NamedValueCollection
        /// </summary>
        /// <returns>NamedValueCollection equivalent of this value collection</returns>
        public NamedValueCollection toNamedValueCollection()
        {
            // Copies raw values from getValue, so null entries carry over as null values under
            // their names.
            NamedValueCollection result = new NamedValueCollection();

            foreach (string key in _col.Keys)
            {
                result.Add(key, getValue(key));
            }

            return result;
        }
    }
}
