/*
 * Keeps service mappings keyed by name and converts them to and from XML and JSON. The readers
 * build one mapping per child element tagged with the ServiceMapping relationship name, or per
 * JSON member, and store each under the name the mapping carries. The writers produce one child
 * element or JSON member per mapping. The Export variants differ only in calling toXMLExport or
 * toJSONExport on each mapping.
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
    public class ServiceMappingCollection : NamedObjectCollection<ServiceMapping>
    {
        public static ServiceMappingCollection fromXML(XmlElement element)
        {
            ServiceMappingCollection collection = new ServiceMappingCollection();

            // Matching children are parsed in document order.
            List<XmlElement> entries = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ServiceMapping.name());
            for (int i = 0; i < entries.Count; i++)
            {
                XmlElement serviceMappingEl = entries[i];
                ServiceMapping serviceMapping = ServiceMapping.fromXML(serviceMappingEl);
                collection.Add(serviceMapping.getName(), serviceMapping);
            }

            return collection;
        }


        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (ServiceMapping serviceMapping in this.Values)
            {
                // The tag is the one fromXML looks for, so fromXML can find these children again.
                entry.AppendChild(serviceMapping.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceMapping.name()));
            }
            return entry;
        }

        public XmlElement toXMLExport(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            foreach (ServiceMapping serviceMapping in this.Values)
            {
                entry.AppendChild(serviceMapping.toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceMapping.name()));
            }
            return entry;
        }

        public static ServiceMappingCollection fromJSON(object obj)
        {
            JObject jsonObject = (JObject)obj;
            ServiceMappingCollection collection = new ServiceMappingCollection();

            // Each member value must be a JSON object, or the cast fails. Member keys are ignored
            // in favor of each mapping's own name.
            foreach (System.Collections.Generic.KeyValuePair<string, JToken> pair in jsonObject)
            {
                ServiceMapping serviceMapping = ServiceMapping.fromJSON((JObject)pair.Value);
                collection.Add(serviceMapping.getName(), serviceMapping);
            }
            return collection;
        }
        public JObject toJSON()
        {
            JObject obj = JSONUtilities.createJSON();
            // Keys come from each mapping's name, the same name fromJSON uses when reading back.
            foreach (ServiceMapping serviceMapping in this.Values)
            {
                obj.Add(serviceMapping.getName(), serviceMapping.toJSON());
            }
            return obj;
        }

        public JObject toJSONExport()
        {
            JObject obj = JSONUtilities.createJSON();
            foreach (ServiceMapping serviceMapping in this.Values)
            {
                obj.Add(serviceMapping.getName(), serviceMapping.toJSONExport());
            }
            return obj;
        }
    }
}
