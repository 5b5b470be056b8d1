/*
 * Keeps field definitions keyed by name and converts them to and from XML and JSON, to a data
 * shape, and to lists ordered by ordinal. Reading builds one definition per child element or JSON
 * member and keys it by the definition's own name. The plain and Export writers differ only in
 * which method they call on each field. Copies made by toDataShape and clone hold cloned fields,
 * so they can be edited without touching this collection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace com.quararex.metadata.collections
{
    public class FieldDefinitionCollection : NamedObjectCollection<FieldDefinition>
    {
        public static FieldDefinitionCollection fromXML(XmlElement element)
        {
            FieldDefinitionCollection collection = new FieldDefinitionCollection();

            // Each matching child is parsed in document order and stored under the name the parsed
            // field reports.
            List<XmlElement> entries = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name());
            for (int i = 0; i < entries.Count; i++)
            {
                XmlElement fieldDefEl = entries[i];
                FieldDefinition fieldDef = FieldDefinition.fromXML(fieldDefEl);
                collection.Add(fieldDef.getName(), fieldDef);
            }

            return collection;
        }


        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (FieldDefinition fieldDef in this.Values)
            {
                entry.AppendChild(fieldDef.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name()));
            }
            return entry;
        }

        /// <summary>
        /// Same layout as toXML, with each field written by its toXMLExport.
        /// </summary>
        public XmlElement toXMLExport(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (FieldDefinition fieldDef in this.Values)
            {
                entry.AppendChild(fieldDef.toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name()));
            }
            return entry;
        }

        public static FieldDefinitionCollection fromJSON(object obj)
        {
            JObject jsonObject = (JObject)obj;
            FieldDefinitionCollection collection = new FieldDefinitionCollection();

            // The JSON member keys are not consulted: a member keyed "x" whose definition is named
            // "y" is stored as "y".
            foreach (System.Collections.Generic.KeyValuePair<string, JToken> pair in jsonObject)
            {
                FieldDefinition fieldDef = FieldDefinition.fromJSON(pair.Value);
                collection.Add(fieldDef.getName(), fieldDef);
            }
            return collection;
        }
        public JObject toJSON()
        {
            JObject obj = JSONUtilities.createJSON();
            foreach (FieldDefinition fieldDef in this.Values)
            {
                obj.Add(fieldDef.getName(), fieldDef.toJSON());
            }
            return obj;
        }

        /// <summary>
        /// Same layout as toJSON, with each field written by its toJSONExport.
        /// </summary>
        public JObject toJSONExport()
        {
            JObject obj = JSONUtilities.createJSON();
            foreach (FieldDefinition fieldDef in this.Values)
            {
                obj.Add(fieldDef.getName(), fieldDef.toJSONExport());
            }
            return obj;
        }
        /*
		 * Instance Methods
		 */
        public FieldDefinition getFieldDefinition(string name)
        {
            return this[name];
        }
        public void addFieldDefinition(FieldDefinition field)
        {
            this.Add(field.getName(), field);
        }

        /// <summary>
        /// Unlike clone, the result is a DataShapeDefinition, and the collection's own name and
        /// description are not carried over.
        /// </summary>
        public DataShapeDefinition toDataShape()
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();
            foreach (FieldDefinition fieldDef in this.Values)
            {
                FieldDefinition workingFieldDef = fieldDef.clone();
                dataShape.addFieldDefinition(workingFieldDef);
            }

            return dataShape;
        }

        public List<FieldDefinition> getOrderedFields()
        {
            return this.getOrderedList();
        }

        public List<FieldDefinition> getOrderedFieldsByOrdinal()
        {
            return this.getOrderedListByOrdinal();
        }

        /// <summary>
        /// Sorts a fresh list by ascending ordinal and leaves the collection unchanged. Example:
        /// fields a, b, c with ordinals 2, 0, 1 come back as b, c, a. List.Sort is not stable, so
        /// fields that share an ordinal may come back in any order.
        /// </summary>
        public List<FieldDefinition> getOrderedListByOrdinal()
        {
            int size = this.Count;
            List<FieldDefinition> list = new List<FieldDefinition>(size);
            foreach (FieldDefinition fd in this.Values)
            {
                list.Add(fd);
            }
            FieldDefinitionComparer comparer = new FieldDefinitionComparer();
            list.Sort(comparer);
            return list;
        }

        /// <summary>
        /// Copies the collection's name and description, along with deep copies of every field.
        /// </summary>
        public FieldDefinitionCollection clone()
        {
            FieldDefinitionCollection collection = new FieldDefinitionCollection();
            collection.setName(this.getName());
            collection.setDescription(this.getDescription());
            foreach (FieldDefinition fieldDefinition in this.Values)
            {
                FieldDefinition fd = fieldDefinition.clone();
                collection.Add(fd.getName(), fd);
            }
            return collection;
        }

        /// <summary>
        /// Compares by ordinal alone, ascending; names play no part in the order.
        /// </summary>
        class FieldDefinitionComparer : Comparer<FieldDefinition>
        {
            public override int Compare(FieldDefinition entry1, FieldDefinition entry2)
            {
                return entry1.getOrdinal().CompareTo(entry2.getOrdinal());
            }
        }

    }
}
