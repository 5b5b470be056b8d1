/*
 * Keeps property definitions keyed by name, reads and writes them as XML and JSON, and derives
 * data shapes from them. toDataShape copies each property as a field. toVTQDataShape and
 * toVTQADataShape instead turn each property into an INFOTABLE field whose local data shape holds
 * time, quality and value columns, the last typed like the property; toVTQADataShape also adds
 * alert and unack flags. The first two number the outer fields alphabetically by property name
 * through their ordinals. The readers key each definition by the name it carries, and the Export
 * writers differ from the plain ones only in the method called on each property.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


namespace com.quararex.metadata.collections
{
    public class PropertyDefinitionCollection : NamedObjectCollection<PropertyDefinition>
    {
        public DataShapeDefinition toDataShape()
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();

            List<string> keys = new List<string>();

            // The loop variable is typed FieldDefinition, so each property is used through its
            // FieldDefinition members, and the shape holds clones rather than the properties
            // themselves.
            foreach (FieldDefinition property in this.Values)
            {
                keys.Add(property.getName());
                dataShape.addFieldDefinition(property.clone());
            }
            // Ordinals follow sorted name order, not collection order. Example: properties speed,
            // alpha and mode get alpha 0, mode 1, speed 2. The sort uses the default
            // culture-sensitive string comparison.
            keys.Sort();
            int index = 0;
            for (index = 0; index < keys.Count; index++)
            {
                dataShape.getFieldDefinition(keys[index]).setOrdinal(index);
            }

            return dataShape;
        }

        public DataShapeDefinition toVTQDataShape()
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();

            List<string> keys = new List<string>();

            foreach (FieldDefinition property in this.Values)
            {
                keys.Add(property.getName());

                // The outer field keeps the property's name and description, but its type becomes
                // INFOTABLE; the property's own type moves to the value column built below.
                FieldDefinition vtqField = new FieldDefinition(property.getName(), property.getDescription());
                vtqField.setBaseType(BaseTypes.INFOTABLE);

                DataShapeDefinition localDataShape = new DataShapeDefinition();


                FieldDefinition timeField = new FieldDefinition(VTQ.TIME, "", BaseTypes.DATETIME);
                localDataShape.addFieldDefinition(timeField);


                FieldDefinition qualityField = new FieldDefinition(VTQ.QUALITY, "", BaseTypes.STRING);
                localDataShape.addFieldDefinition(qualityField);


                FieldDefinition valueField = new FieldDefinition(VTQ.VALUE, "", property.getBaseType());
                // For INFOTABLE properties, only the dataShape aspect is carried onto the value
                // column, so that column names the same data shape. All other aspects are dropped.
                // Example: an INFOTABLE property with aspects dataShape and isMultiRow yields a
                // value column holding just dataShape. Properties of other types give a value
                // column with no aspects.
                if (property.getBaseType() == BaseTypes.INFOTABLE && property.getAspects().ContainsKey("dataShape"))
                {
                    AspectCollection aspects = new AspectCollection();
                    aspects.Add("dataShape", property.getAspects().getAspect("dataShape"));
                    valueField.setAspects(aspects);
                }
                localDataShape.addFieldDefinition(valueField);

                vtqField.setLocalDataShape(localDataShape);

                dataShape.addFieldDefinition(vtqField);
            }
            // Same alphabetical numbering as toDataShape, applied to the outer INFOTABLE fields.
            keys.Sort();
            int index = 0;
            for (index = 0; index < keys.Count; index++)
            {
                dataShape.getFieldDefinition(keys[index]).setOrdinal(index);
            }

            return dataShape;
        }

        // Like "toVTQDataShape", with the added alert and unack fields in each local data shape.
        public DataShapeDefinition toVTQADataShape()
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();

            foreach (FieldDefinition property in this.Values)
            {
                FieldDefinition vtqField = new FieldDefinition(property.getName(), property.getDescription());
                vtqField.setBaseType(BaseTypes.INFOTABLE);
                try
                {
                    // Gives the outer field an isMultiRow aspect of false, parsed from the text
                    // "isMultiRow: false".
                    vtqField.setAspects(AspectCollection.fromString("isMultiRow" + ": false"));
                }
                catch (System.Exception e)
                {
                    // Not expected
                }

                DataShapeDefinition localDataShape = new DataShapeDefinition();

                // The time, quality and value columns are built as in toVTQDataShape, and the two
                // boolean columns follow them in the local shape.
                FieldDefinition timeField = new FieldDefinition(VTQ.TIME, "", BaseTypes.DATETIME);
                localDataShape.addFieldDefinition(timeField);

                FieldDefinition qualityField = new FieldDefinition(VTQ.QUALITY, "", BaseTypes.STRING);
                localDataShape.addFieldDefinition(qualityField);

                FieldDefinition valueField = new FieldDefinition(VTQ.VALUE, "", property.getBaseType());
                if (property.getBaseType() == BaseTypes.INFOTABLE && property.getAspects().ContainsKey("dataShape"))
                {
                    AspectCollection aspects = new AspectCollection();
                    aspects.Add("dataShape", property.getAspects().getAspect("dataShape"));
                    valueField.setAspects(aspects);
                }
                localDataShape.addFieldDefinition(valueField);

                FieldDefinition aField = new FieldDefinition("alert", "Are there active alerts", BaseTypes.BOOLEAN);
                localDataShape.addFieldDefinition(aField);

                FieldDefinition unackField = new FieldDefinition("unack", "Are there unacknowledged alerts", BaseTypes.BOOLEAN);
                localDataShape.addFieldDefinition(unackField);

                vtqField.setLocalDataShape(localDataShape);
                dataShape.addFieldDefinition(vtqField);
            }
            return dataShape;
        }



        /// <summary>
        /// For each property, writes a leading space, then the name, an arrow and the base type's
        /// name. For properties a and b the result reads " a -&gt; T1 b -&gt; T2", where T1 and T2
        /// are their type names. An empty collection gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (PropertyDefinition property in this.Values)
            {
                builder.Append(" ");
                builder.Append(property.getName());
                builder.Append(" -> ");
                builder.Append(property.getBaseType().name());
            }

            return builder.ToString();
        }


        public static PropertyDefinitionCollection fromXML(XmlElement element)
        {
            PropertyDefinitionCollection collection = new PropertyDefinitionCollection();

            // Each child tagged with the PropertyDefinition relationship name is parsed in
            // document order and keyed by the name the parsed definition reports.
            List<XmlElement> entries = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinition.name());
            for (int i = 0; i < entries.Count; i++)
            {
                XmlElement propertyDefEl = entries[i];
                PropertyDefinition propDef = PropertyDefinition.fromXML(propertyDefEl);
                collection.Add(propDef.getName(), propDef);
            }

            return collection;
        }


        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (PropertyDefinition propDef in this.Values)
            {
                entry.AppendChild(propDef.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinition.name()));
            }
            return entry;
        }

        /// <summary>
        /// Same layout as toXML, but each property is written by its toXMLExport.
        /// </summary>
        public XmlElement toXMLExport(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (PropertyDefinition propDef in this.Values)
            {
                entry.AppendChild(propDef.toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinition.name()));
            }
            return entry;
        }


        public static PropertyDefinitionCollection fromJSON(object obj)
        {
            JObject jsonObject = (JObject)obj;
            PropertyDefinitionCollection collection = new PropertyDefinitionCollection();

            // Every member value must be a JSON object, or the cast fails. Member keys are not
            // consulted, since each definition is stored under its own name.
            foreach (System.Collections.Generic.KeyValuePair<string, JToken> pair in jsonObject)
            {
                PropertyDefinition propDef = PropertyDefinition.fromJSON((JObject)pair.Value);
                collection.Add(propDef.getName(), propDef);
            }
            return collection;
        }
        public JObject toJSON()
        {
            JObject obj = JSONUtilities.createJSON();
            foreach (PropertyDefinition propDef in this.Values)
            {
                obj.Add(propDef.getName(), propDef.toJSON());
            }
            return obj;
        }

        /// <summary>
        /// Same layout as toJSON, but each property is written by its toJSONExport.
        /// </summary>
        public JObject toJSONExport()
        {
            JObject obj = JSONUtilities.createJSON();
            foreach (PropertyDefinition propDef in this.Values)
            {
                obj.Add(propDef.getName(), propDef.toJSONExport());
            }
            return obj;
        }
    }
}
