/// <summary>
/// A Thing Shape definition serves as a base definition for a Thing to implement. This definition specifies strict contracts
/// defining the Properties, Services, and Events provided by the Thing. To implement a shape, the Metadata of a Thing Template
/// or Thing, must satisfy these contracts.
/// </summary>
using System;
using System.Xml;

using com.quararex.common.utils;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    /// <summary>
    /// Each of the four collections starts empty. A setter, or fromXML/fromJSON when the input has
    /// that section, replaces it whole. The getters return the live collection, so a caller that
    /// adds to one changes this shape.
    /// </summary>
    public class ThingShapeDefinition
    {
        protected PropertyDefinitionCollection _propertyDefinitionCollection = new PropertyDefinitionCollection();
        protected ServiceDefinitionCollection _serviceDefinitionCollection = new ServiceDefinitionCollection();
        protected ServiceMappingCollection _serviceMappingCollection = new ServiceMappingCollection();
        protected EventDefinitionCollection _eventDefinitionCollection = new EventDefinitionCollection();
        #region Getters and Setters

        public ServiceMappingCollection getServiceMappings() { return _serviceMappingCollection; }
        /// <summary>
        /// Setters keep the reference they are given rather than a copy, so the caller and this
        /// shape share the collection.
        /// </summary>
        public void setServiceMappings(ServiceMappingCollection serviceMappings) { _serviceMappingCollection = serviceMappings; }

        public void setEventDefinitions(EventDefinitionCollection collection) { _eventDefinitionCollection = collection; }
        public void setServiceDefinitions(ServiceDefinitionCollection collection) { _serviceDefinitionCollection = collection; }
        public void setPropertyDefinitions(PropertyDefinitionCollection collection) { _propertyDefinitionCollection = collection; }

        public EventDefinitionCollection getEventDefinitions() { return _eventDefinitionCollection; }
        public PropertyDefinitionCollection getPropertyDefinitions() { return _propertyDefinitionCollection; }
        public ServiceDefinitionCollection getServiceDefinitions() { return _serviceDefinitionCollection; }

        /// <summary>
        /// Returns only the service definitions that are public
        /// </summary>
        /// <returns></returns>
        public ServiceDefinitionCollection getPublicServiceDefinitions()
        {
            // A new collection is built on each call, so adding to or removing from the result
            // leaves this shape's services unchanged. The definitions inside are the same objects.
            ServiceDefinitionCollection services = new ServiceDefinitionCollection();
            foreach (ServiceDefinition d in getServiceDefinitions().Values)
            {
                if (!d.isPrivate())
                {
                    // Keyed by each definition's own name, not by the key it had in the source
                    // collection.
                    services.Add(d.getName(), d);
                }
            }
            return services;
        }

        /// <summary>
        /// These three use the collection indexer directly, so an unknown name behaves however that
        /// indexer does. Only getServiceDefinition checks first.
        /// </summary>
        public ServiceMapping getServiceMapping(String name) { return _serviceMappingCollection[name]; }
        public PropertyDefinition getPropertyDefinition(String name) { return _propertyDefinitionCollection[name]; }
        public EventDefinition getEventDefinition(String name) { return _eventDefinitionCollection[name]; }
        /// <summary>
        /// An unknown name returns null here.
        /// </summary>
        public ServiceDefinition getServiceDefinition(String name) { return _serviceDefinitionCollection.ContainsKey(name) ? _serviceDefinitionCollection[name] : null; }
        #endregion

        public DataShapeDefinition propertiesToDataShape()
        {
            return propertyCollectionToDataShape(getPropertyDefinitions());
        }

        /// <summary>
        /// Every property becomes a field of the new data shape, in the collection's enumeration
        /// order. An empty collection gives a shape with no fields.
        /// </summary>
        public static DataShapeDefinition propertyCollectionToDataShape(PropertyDefinitionCollection properties)
        {
            DataShapeDefinition shapeDefinition = new DataShapeDefinition();
            foreach (PropertyDefinition propertyDefinition in properties.Values)
            {
                shapeDefinition.addFieldDefinition(propertyDefinition);
            }
            return shapeDefinition;
        }

        #region XML Methods
        /// <summary>
        /// Creates a new ThingShapeDefinition from an XML representation that was created using the toXML method.
        /// </summary>
        /// <param name="element">XML Element</param>
        /// <returns></returns>
        public static ThingShapeDefinition fromXML(XmlElement element)
        {
            // Each section is optional: a missing child element leaves that collection empty
            // rather than failing. The tag names are the same relationship type names toXMLGeneric
            // writes, so both must change together.
            ThingShapeDefinition result = new ThingShapeDefinition();

            XmlElement pdElement = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinitions.name());
            if (pdElement != null)
            {
                PropertyDefinitionCollection propertyDefinitions = PropertyDefinitionCollection.fromXML(pdElement);
                result.setPropertyDefinitions(propertyDefinitions);
            }

            XmlElement sdElement = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinitions.name());
            if (sdElement != null)
            {
                ServiceDefinitionCollection serviceDefinitions = ServiceDefinitionCollection.fromXML(sdElement);
                result.setServiceDefinitions(serviceDefinitions);
            }

            XmlElement edElement = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.EventDefinitions.name());
            if (edElement != null)
            {
                EventDefinitionCollection eventDefinitions = EventDefinitionCollection.fromXML(edElement);
                result.setEventDefinitions(eventDefinitions);
            }
            
            XmlElement smbElement = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ServiceMappings.name());
            if (smbElement != null) {
                ServiceMappingCollection serviceMappings = ServiceMappingCollection.fromXML(smbElement);
                result.setServiceMappings(serviceMappings);
            }

            return result;
        }

        /// <summary>
        /// Method to return an XML representation of this object. This method uses the built in .NET XML classes
        /// to create a well-formed XML element. The element with the given name will be appended to the given doc.  
        /// This method should be used when the XML element is provided to an external system, or is meant for public utilization.
        /// Functionality that will be used internally for synchronization or versioning should use toXMLExport.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public XmlElement toXML(XmlDocument doc, String name) { return toXMLGeneric(doc, name, false); }

        /// <summary>
        /// Method to return an XMl representation of this object. This method uses the built in .NET XML classes
        /// to create a well-formed XML element. The element with the given name will be appened to the given doc.
        /// This method should be used when an XML element is needed for syncrhonization.  toXML should be used
        /// when this object will be made avaialbe to print, or other functionality.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public XmlElement toXMLExport(XmlDocument doc, String name) { return toXMLGeneric(doc, name, true); }

        /// <summary>
        /// All four sections are always written, even when empty. isExport switches property,
        /// service and event definitions to their export form. Service mappings use toXML in both
        /// modes.
        /// </summary>
        public XmlElement toXMLGeneric(XmlDocument doc, String name, Boolean isExport)
        {
            // The element is created by doc but not attached to it; the caller appends it where
            // needed.
            XmlElement result = doc.CreateElement(name);

            XmlElement pds;
            if (isExport)
            {
                pds = getPropertyDefinitions().toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinitions.name());
            }
            else
            {
                pds = getPropertyDefinitions().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.PropertyDefinitions.name());
            }
            result.AppendChild(pds);

            XmlElement sds;
            if (isExport)
            {
                sds = getServiceDefinitions().toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinitions.name());
            }
            else
            {
                // The non-export XML form still writes every service, private ones included,
                // whereas toJSONGeneric drops them.
                sds = getServiceDefinitions().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceDefinitions.name());
            }
            result.AppendChild(sds);
            
            XmlElement eds;
            if (isExport)
            {
                eds = getEventDefinitions().toXMLExport(doc, RelationshipTypes.QuararexRelationshipTypes.EventDefinitions.name());
            }
            else
            {
                eds = getEventDefinitions().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.EventDefinitions.name());
            }
            result.AppendChild(eds);

            // Sm: ServiceMappings
            XmlElement sms = getServiceMappings().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ServiceMappings.name());
            result.AppendChild(sms);
            return result;
        }
        #endregion

        #region JSON Methods

        /// <summary>
        /// Static method to create a ThingShapeDefinition from a JObject that represents a parsed JSON string.
        /// This method is public because it allows this data type to be reconstituted when it is serialized as
        /// part of a larger object.  The JSON format is controlled by the toJSON method of this class, so formatting
        /// changes should be made there and reflected appropriately in this method.
        /// </summary>
        /// <param name="obj">JObject representing a ThingShapeDefinition</param>
        /// <returns></returns>
        public static ThingShapeDefinition fromJSON(Object obj)
        {
            // An absent key gives null and its section is skipped. A key holding JSON null or a
            // non-object value makes the cast throw InvalidCastException, as does passing anything
            // but a JObject.
            JObject jsonObject = (JObject)obj;
            ThingShapeDefinition result = new ThingShapeDefinition();
            JObject pdJson = (JObject)jsonObject["propertyDefinitions"];
            if (pdJson != null)
            {
                PropertyDefinitionCollection propertyDefinitions = PropertyDefinitionCollection.fromJSON(pdJson);
                result.setPropertyDefinitions(propertyDefinitions);
            
            }
            JObject sdJson = (JObject)jsonObject["serviceDefinitions"];
            if (sdJson != null)
            {
                ServiceDefinitionCollection serviceDefinitions = ServiceDefinitionCollection.fromJSON(sdJson);
                result.setServiceDefinitions(serviceDefinitions);
            }

            JObject edJson = (JObject)jsonObject["eventDefinitions"];
            if (edJson != null)
            {
                EventDefinitionCollection eventDefinitions = EventDefinitionCollection.fromJSON(edJson);
                result.setEventDefinitions(eventDefinitions);
            }
            
            JObject smbJson = (JObject)jsonObject["serviceMappings"];
            if (smbJson != null)
            {
                ServiceMappingCollection serviceMappings = ServiceMappingCollection.fromJSON(smbJson);
                result.setServiceMappings(serviceMappings);
            }

            return result;
        }

        /// <summary>
        /// Converts a ThingShapeDefinition into a JSON object. This method also converts the Property, Service, and Event definitions
        /// underlying this object.
        /// </summary>
        /// <returns></returns>
        public JObject toJSON() { return toJSONGeneric(false); }

        /// <summary>
        /// Converts a ThingShapeDefinition into a JSON object. This method also converts the Property, Service, and Event definitions
        /// underlying this object.
        /// 
        /// This method is used for synchronization or revision control purposes.
        /// </summary>
        /// <returns></returns>
        public JObject toJSONExport() { return toJSONGeneric(true); }

        /// <summary>
        /// Key names must match those read by fromJSON. Property, event and mapping collections use
        /// toJSON in both modes; only services depend on isExport.
        /// </summary>
        public JObject toJSONGeneric(Boolean isExport)
        {
            JObject result = JSONUtilities.createJSON();

            JObject pds = getPropertyDefinitions().toJSON();
            result.Add("propertyDefinitions", pds);

            // Export keeps private services. The public form leaves out any service whose
            // isPrivate() is true, so private services do not survive a toJSON then fromJSON round
            // trip.
            JObject sds = isExport ? getServiceDefinitions().toJSONExport() : getPublicServiceDefinitions().toJSON();
            result.Add("serviceDefinitions", sds);

            JObject eds = getEventDefinitions().toJSON();
            result.Add("eventDefinitions", eds);

            JObject sms = getServiceMappings().toJSON();
            result.Add("serviceMappings", sms);

            return result;
        }
        #endregion
    }
}
