/// <summary>
/// ServiceMapping with named services.
/// </summary>
using System;
using System.Xml;

using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    /// <summary>
    /// Holds three service names (list, query, delete) under the inherited name and description,
    /// and converts them to and from XML attributes and JSON keys with matching names.
    /// </summary>
    public class ServiceMapping : NamedObject
    {
        /// <summary>
        /// All three fields start as empty strings, so an object built by the parameterless or
        /// name-only constructor returns "" rather than null from each getter.
        /// </summary>
        protected String _listService = "";
        protected String _queryService = "";
        protected String _deleteService = "";
        #region Getters and Setters

        public ServiceMapping() : base() { }

        public ServiceMapping(String name, String description, String listService, String queryService, String deleteService) : base(name, description)
        {
            _listService = listService;
            _queryService = queryService;
            _deleteService = deleteService;
        }

        public ServiceMapping(String name, String description) : base(name, description) { }

        public String getListService() { return _listService; }
        public void setListService(String value) { _listService = value; }

        public String getQueryService() { return _queryService; }
        public void setQueryService(String value) { _queryService = value; }

        public String getDeleteService() { return _deleteService; }
        public void setDeleteService(String value) { _deleteService = value; }
        #endregion

        /// <summary>
        /// The three attributes are read independently after the name. A missing attribute yields
        /// an empty string from GetAttribute, which matches the empty default used by fromJSON.
        /// </summary>
        public static ServiceMapping fromXML(XmlElement element)
        {
            ServiceMapping result = new ServiceMapping();
            SerializationUtilities.readNameFromXML(element, result);
            result.setListService(element.GetAttribute("listService"));
            result.setQueryService(element.GetAttribute("queryService"));
            result.setDeleteService(element.GetAttribute("deleteService"));
            return result;
        }

        /// <summary>
        /// Always writes all three attributes, even when empty, so fromXML reads back the same
        /// values.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement result = doc.CreateElement(name);
            SerializationUtilities.writeNameToXML(result, this);
            result.SetAttribute("listService", getListService());
            result.SetAttribute("queryService", getQueryService());
            result.SetAttribute("deleteService", getDeleteService());
            return result;
        }

        /// <summary>
        /// Export adds nothing here, so exported XML is identical to toXML.
        /// </summary>
        public XmlElement toXMLExport(XmlDocument doc, String name) { return toXML(doc, name); }

        public static ServiceMapping fromJSON(JObject jsonObject)
        {
            ServiceMapping serviceMapping = new ServiceMapping();
            SerializationUtilities.readNameFromJSON(jsonObject, serviceMapping);

            // The out variable is reused by all three lookups; each TryGetValue overwrites it
            // before use.
            JToken value = null;
            if (jsonObject.TryGetValue("listService", out value))
            {
                // The token must be a JValue holding a string. A JSON null gives a null service
                // name, and a number or other non-string value throws an InvalidCastException at
                // the cast.
                serviceMapping.setListService((String)((JValue)value).Value);
            }
            else
            {
                // An absent key resets the value to "" explicitly, keeping the empty-string
                // default.
                serviceMapping.setListService("");
            }

            if (jsonObject.TryGetValue("queryService", out value))
            {
                serviceMapping.setQueryService((String)((JValue)value).Value);
            }
            else
            {
                serviceMapping.setQueryService("");
            }

            if (jsonObject.TryGetValue("deleteService", out value))
            {
                serviceMapping.setDeleteService((String)((JValue)value).Value);
            }
            else
            {
                serviceMapping.setDeleteService("");
            }
            return serviceMapping;
        }

        /// <summary>
        /// Name fields are written first, then the three service keys, mirroring the keys fromJSON
        /// looks up.
        /// </summary>
        public JObject toJSON()
        {
            JObject serviceMappingJSON = JSONUtilities.createJSON();
            SerializationUtilities.writeNameToJSON(serviceMappingJSON, this);

            serviceMappingJSON.Add("listService", getListService());

            serviceMappingJSON.Add("queryService", getQueryService());

            serviceMappingJSON.Add("deleteService", getDeleteService());

            return serviceMappingJSON;
        }

        /// <summary>
        /// As with toXMLExport, the export form matches toJSON exactly.
        /// </summary>
        public JObject toJSONExport() { return toJSON(); }
    }
}
