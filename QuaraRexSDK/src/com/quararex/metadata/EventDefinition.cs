/*
 * Describes an event: a name and description passed to its base, plus a category, the name of the
 * data shape its payloads follow, aspects, a source name and type, and three flags, each reached
 * through getters and setters. It converts to and from XML and JSON, and to a value collection
 * whose added keys match columns of the table built by createInfoTable. Only the name, category,
 * aspects and data shape name pass through the XML and JSON forms. The source and the flags keep
 * their defaults after reading.
 */
using System;
using System.Xml;
using System.Xml.Schema;

using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
    public class EventDefinition : NamedObject, ICategorizedObject, IAspectContainer
    {
        private string _dataShapeName;
        protected string _category = "";
        protected bool _isInvocable = true;
        protected bool _isPropertyEvent = false;
        protected bool _isLocalOnly = false;
        protected AspectCollection _aspects = new AspectCollection();
        protected string _sourceName = "";
        /// <summary>
        /// Stays Unknown unless setSourceType is called; toValueCollection writes its name() either
        /// way.
        /// </summary>
        protected RelationshipTypes.QuararexRelationshipTypes _sourceType = RelationshipTypes.QuararexRelationshipTypes.Unknown;
        protected ServiceDefinition _serviceDefinition;

        public EventDefinition()
        {

        }

        public EventDefinition(string name, string description) : base(name, description)
        {

        }
        public string getDataShapeName()
        {
            return _dataShapeName;
        }

        public string getCategory()
        {
            return _category;
        }

        public void setCategory(string category)
        {
            _category = category;
        }

        public void setDataShapeName(string value)
        {
            _dataShapeName = value;
        }

        public RelationshipTypes.QuararexRelationshipTypes getSourceType()
        {
            return _sourceType;
        }

        public void setSourceType(RelationshipTypes.QuararexRelationshipTypes value)
        {
            _sourceType = value;
        }

        public string getSourceName()
        {
            return _sourceName;
        }

        public void setSourceName(string value)
        {
            _sourceName = value;
        }

        public void setAspects(AspectCollection value)
        {
            _aspects = value;
        }

        public AspectCollection getAspects()
        {
            return _aspects;
        }

        public bool isInvocable()
        {
            return _isInvocable;
        }

        public void setInvocable(bool value)
        {
            _isInvocable = value;
        }

        public bool isLocalOnly()
        {
            return _isLocalOnly;
        }

        public void setLocalOnly(bool value)
        {
            _isLocalOnly = value;
        }

        public bool isPropertyEvent()
        {
            return _isPropertyEvent;
        }

        public void setPropertyEvent(bool value)
        {
            _isPropertyEvent = value;
        }

        /*
		 * Serialization Methods
		 */
        public static EventDefinition fromXML(XmlElement element)
        {
            EventDefinition eventDef = new EventDefinition();
            SerializationUtilities.readNameFromXML(element, eventDef);
            SerializationUtilities.readCategoryFromXML(element, eventDef);
            SerializationUtilities.readAspectsFromXML(element, eventDef);
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so an event
            // without one gets "" here. By contrast, fromJSON gets null for a missing dataShape
            // key.
            string dataShape = element.GetAttribute("dataShape");
            eventDef.setDataShapeName(dataShape);
            return eventDef;
        }

        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);
            SerializationUtilities.writeNameToXML(entry, this);
            SerializationUtilities.writeCategoryToXML(entry, this);
            SerializationUtilities.writeAspectsToXML(entry, this);
            // The attribute is written only when non-empty, so both a null and an empty name come
            // back from fromXML as an empty string.
            if (StringUtilities.isNonEmpty(this.getDataShapeName()))
            {
                entry.SetAttribute("dataShape", this.getDataShapeName());
            }
            return entry;
        }

        public static EventDefinition fromJSON(Object obj)
        {
            // The argument must be a JObject; any other object fails this cast.
            JObject jsonObject = (JObject)obj;
            EventDefinition eventDef = new EventDefinition();
            SerializationUtilities.readNameFromJSON(jsonObject, eventDef);
            SerializationUtilities.readCategoryFromJSON(jsonObject, eventDef);
            // Aspects are read here with BaseTypes.STRING passed in, which the XML path does not
            // pass.
            SerializationUtilities.readAspectsFromJSON(jsonObject, eventDef, BaseTypes.STRING);
            string dataShape = jsonObject.Value<string>("dataShape");
            eventDef.setDataShapeName(dataShape);
            return eventDef;
        }

        public JObject toJSON()
        {
            JObject obj = JSONUtilities.createJSON();
            SerializationUtilities.writeNameToJSON(obj, this);
            SerializationUtilities.writeCategoryToJSON(obj, this);
            SerializationUtilities.writeAspectsToJSON(obj, this);
            // Same rule as toXML: an empty or missing data shape name leaves the key out.
            if (StringUtilities.isNonEmpty(this.getDataShapeName()))
            {
                obj.Add("dataShape", this.getDataShapeName());
            }
            return obj;
        }

        /*
		 * Instance Methods
		 */
        public static InfoTable createInfoTable()
        {
            // Builds an empty table with seven columns in a fixed order. The five after name and
            // description are the keys toValueCollection adds. The dataShape column is typed
            // DATASHAPENAME, though toValueCollection stores that value as a string primitive.
            InfoTable it = new InfoTable();
            it.addField(new FieldDefinition("name", BaseTypes.STRING));
            it.addField(new FieldDefinition("description", BaseTypes.STRING));
            it.addField(new FieldDefinition("aspects", BaseTypes.INFOTABLE));
            it.addField(new FieldDefinition("sourceName", BaseTypes.STRING));
            it.addField(new FieldDefinition("sourceType", BaseTypes.STRING));
            it.addField(new FieldDefinition("category", BaseTypes.STRING));
            it.addField(new FieldDefinition("dataShape", BaseTypes.DATASHAPENAME));
            return it;
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base method: a caller holding
        /// this object as a NamedObject gets only the base values. It adds the aspects as a nested
        /// InfoTable, the source type by its name(), and the remaining fields as strings.
        /// </summary>
        public new ValueCollection toValueCollection()
        {
            ValueCollection vc = base.toValueCollection();
            vc.Add("aspects", new InfoTablePrimitive(this.getAspects().toInfoTable()));
            vc.Add("sourceName", new StringPrimitive(this.getSourceName()));
            vc.Add("sourceType", new StringPrimitive(this.getSourceType().name()));
            vc.Add("category", new StringPrimitive(this.getCategory()));
            vc.Add("dataShape", new StringPrimitive(getDataShapeName()));

            return vc;
        }
    }
}
