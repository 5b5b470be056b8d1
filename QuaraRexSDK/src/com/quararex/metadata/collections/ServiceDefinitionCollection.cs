/*
 * Keeps service definitions keyed by name and reads and writes them as XML and JSON. The readers
 * build one definition per matching child element or JSON member and store it under the name the
 * definition carries. The writers emit one child element per definition under an element with the
 * caller's name, or one JSON member per definition keyed by its name.
 */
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
    public class ServiceDefinitionCollection : NamedObjectCollection<ServiceDefinition>
    {
        public static ServiceDefinitionCollection fromXML(XmlElement element)
        {
            ServiceDefinitionCollection collection = new ServiceDefinitionCollection();

            // Children are matched by the ServiceDefinition relationship name and parsed in
            // document order.
            List<XmlElement> entries = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinition.name());
            for (int i = 0; i < entries.Count; i++)
            {
                XmlElement ServiceDefEl = entries[i];
                ServiceDefinition ServiceDef = ServiceDefinition.fromXML(ServiceDefEl);
                collection.Add(ServiceDef.getName(), ServiceDef);
            }

            return collection;
        }


        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            // Each child is tagged with the ServiceDefinition relationship name, the same tag
            // fromXML looks for, so fromXML can find these children again.
            foreach (ServiceDefinition serviceDef in this.Values)
            {
                entry.AppendChild(serviceDef.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinition.name()));
            }
            return entry;
        }

        public XmlElement toXMLExport(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (ServiceDefinition serviceDef in this.Values)
            {
                entry.AppendChild(serviceDef.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinition.name()));
            }
            return entry;
        }

        public static ServiceDefinitionCollection fromJSON(object obj)
        {
            JObject jsonObject = (JObject)obj;
            ServiceDefinitionCollection collection = new ServiceDefinitionCollection();

            // Each member value must be a JSON object, or the cast fails. The member's key is not
            // consulted, so a member keyed "a" whose definition is named "b" is stored as "b".
            foreach (System.Collections.Generic.KeyValuePair<string, JToken> pair in jsonObject)
            {
                ServiceDefinition serviceDef = ServiceDefinition.fromJSON((JObject)pair.Value);
                collection.Add(serviceDef.getName(), serviceDef);
            }
            return collection;
        }
        public JObject toJSON()
        {
            JObject obj = JSONUtilities.createJSON();
            // Member order follows the collection's enumeration of its values, and each member is
            // keyed by the definition's own name.
            foreach (ServiceDefinition serviceDef in this.Values)
            {
                obj.Add(serviceDef.getName(), serviceDef.toJSON());
            }
            return obj;
        }

        public JObject toJSONExport()
        {
            JObject obj = JSONUtilities.createJSON();
            foreach (ServiceDefinition serviceDef in this.Values)
            {
                obj.Add(serviceDef.getName(), serviceDef.toJSON());
            }
            return obj;
        }
    }
}
