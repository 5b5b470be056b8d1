using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.types.collections;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.types.constants;

namespace com.quararex.metadata.collections {
    /// <summary>
    /// A plain Dictionary with no locking.
    /// </summary>
    public class ConfigurationTableDefinitionCollection : Dictionary<String, ConfigurationTableDefinition> {
        public ConfigurationTableDefinitionCollection() : base() {

        }
    }
    /// <summary>
    /// Serializable Type that is handled Special
    /// </summary>
    public class DataShapeDefinitionCollection : NamedObjectCollection<DataShapeDefinition> {
        /// <summary>
        /// JSON Factory Method for the DataShapeDefinitionCollection
        /// </summary>
        public static DataShapeDefinitionCollection fromJSON(Object obj) {
            // obj must be a JObject, and each property value must be a JObject too. Otherwise the
            // cast throws InvalidCastException.
            JObject jobj = (JObject)obj;
            DataShapeDefinitionCollection collection = new DataShapeDefinitionCollection();
            foreach (var item in jobj) {
                DataShapeDefinition dsd = DataShapeDefinition.fromJSON((JObject)item.Value);
                // Keyed by the JSON property name, which toJSON writes from the same keys, so keys
                // survive a round trip.
                collection.Add(item.Key, dsd);
            }
            return collection;
        }
        /// <summary>
        /// Returns a JSON representation of this.
        /// </summary>
        public JObject toJSON() {
            JObject rawJSON = JSONUtilities.createJSON();
            //we need ot wrap all of the structs into a Json Object named after the name of the struct.
            foreach (string key in this.Keys) {
                rawJSON.Add(key, this[key].toJSON());
            }
            return rawJSON;
        }
    }
    /// <summary>
    /// Serializable Type that is handled Special
    /// </summary>
    public class EventDefinitionCollection : NamedObjectCollection<EventDefinition> {
        /// <summary>
        /// XML Factory Method for EventDefinitionCollection
        /// </summary>
        public static EventDefinitionCollection fromXML(XmlElement element) {
            EventDefinitionCollection collection = new EventDefinitionCollection();
            // Only elements named after the EventDefinition relationship type are read. toXML
            // writes children with that same name.
            List<XmlElement> entityElements = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.EventDefinition.name());
            foreach (XmlElement entityElement in entityElements) {
                EventDefinition def = EventDefinition.fromXML(entityElement);
                // Keyed by the definition's own name, not by anything in the element.
                collection.Add(def.getName(), def);
            }
            return collection;
        }
        /// <summary>
        /// Returns an XML representation of this.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, string name) {
            XmlElement element = doc.CreateElement(name);
            foreach (EventDefinition def in this.Values) {
                // The child tag must match the name that fromXML looks up.
                element.AppendChild(def.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.EventDefinition.name()));
            }
            return element;
        }
        public XmlElement toXMLExport(XmlDocument doc, string name) {
            XmlElement element = doc.CreateElement(name);
            foreach (EventDefinition def in this.Values) {
                element.AppendChild(def.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.EventDefinition.name()));
            }
            return element;
        }
        /// <summary>
        /// JSON Factory Method for the EventDefinitionCollection
        /// </summary>
        public static EventDefinitionCollection fromJSON(Object obj) {
            JObject jobj = (JObject)obj;
            EventDefinitionCollection collection = new EventDefinitionCollection();
            foreach (var item in jobj) {
                EventDefinition pd = EventDefinition.fromJSON((JObject)item.Value);
                // The JSON property name is ignored. The key comes from the definition's name.
                collection.Add(pd.getName(), pd);
            }
            return collection;
        }
        /// <summary>
        /// Returns a JSON representation of this.
        /// </summary>
        public JObject toJSON() {
            JObject rawJSON = JSONUtilities.createJSON();
            //we need ot wrap all of the structs into a Json Object named after the name of the struct.
            foreach (EventDefinition def in this.Values) {
                // Property names come from getName, not from the collection key. JObject.Add
                // throws ArgumentException if two definitions share a name.
                rawJSON.Add(def.getName(), def.toJSON());
            }
            return rawJSON;
        }
        public JObject toJSONExport() {
            JObject rawJSON = JSONUtilities.createJSON();
            //we need ot wrap all of the structs into a Json Object named after the name of the struct.
            foreach (EventDefinition d in this.Values) {
                rawJSON.Add(d.getName(), d.toJSON());
            }
            return rawJSON;

        }
    }
}
