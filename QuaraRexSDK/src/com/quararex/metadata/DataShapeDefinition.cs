/*
 * Describes a data shape as a collection of field definitions keyed by field name, with lookups,
 * shape comparison, deep and shallow copies, and conversion to and from XML and JSON. Copies take
 * their field order from the collection's ordered list, while comparison and serialization walk
 * its values. Serialized forms nest the fields under a FieldDefinitions element or a
 * fieldDefinitions JSON object.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using com.quararex.common.utils;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
	public class DataShapeDefinition : ICloneable
	{
        /// <summary>
        /// Starts empty, so a shape made with the default constructor can take fields at once. The
        /// constructor taking a collection, and setFields, put the caller's collection in its place
        /// rather than copying it.
        /// </summary>
        protected FieldDefinitionCollection _fields = new FieldDefinitionCollection();

        public DataShapeDefinition()
		{
			
		}
		public DataShapeDefinition(FieldDefinitionCollection fields)
		{
			_fields = fields;
		}

		/// <summary>
		/// Fills a new collection keyed by each definition's name, so later changes to the list do
		/// not reach this shape, though the definitions themselves are shared.
		/// </summary>
		public DataShapeDefinition(List<FieldDefinition> fields)
		{
			_fields = new FieldDefinitionCollection();
			foreach (FieldDefinition fd in fields)
			{
				_fields.addFieldDefinition(fd);
			}
		}

		public bool hasField(string name)
		{
			return _fields.ContainsKey(name);
		}

        public bool hasPrimaryKey()
        {
            foreach (FieldDefinition fd in _fields.Values)
            {
                if (fd.isPrimaryKey())
                    return true;
            }

            return false;
        }

		public void addFieldDefinition(FieldDefinition field)
		{
			this._fields.Add(field.getName(), field);
		}

		public FieldDefinition getFieldDefinition(string name)
		{
			return _fields[name];
		}

		public FieldDefinitionCollection getFields()
		{
			return this._fields;
		}

		public void setFields(FieldDefinitionCollection fields)
		{
			this._fields = fields;
		}

		/// <summary>
		/// Each field is cloned before it is added, so editing a field of the copy leaves this
		/// shape untouched.
		/// </summary>
		public DataShapeDefinition clone()
		{
			DataShapeDefinition metadata = new DataShapeDefinition();
			List<FieldDefinition> fds = this._fields.getOrderedList();
			foreach (FieldDefinition fieldDefinition in fds)
			{
				metadata.addFieldDefinition(fieldDefinition.clone());
			}
			return metadata;
		}

		public object Clone()
		{
			return this.clone();
		}

		/// <summary>
		/// The copy has its own collection but holds the same FieldDefinition objects, so changing
		/// a field through either shape changes it in both.
		/// </summary>
		public DataShapeDefinition shallowClone()
		{
			DataShapeDefinition metadata = new DataShapeDefinition();
			List<FieldDefinition> fds = this._fields.getOrderedList();
			foreach (FieldDefinition fieldDefinition in fds)
			{
				metadata.addFieldDefinition(fieldDefinition);
			}
			return metadata;
		}

		public bool matches(DataShapeDefinition ds1)
		{
			return compare(ds1, this);
		}
		/// <summary>
		/// Only names and base types are compared; descriptions, ordinals and aspects are ignored.
		/// Example: fields a (STRING) and b (STRING) match b (STRING) and a (STRING), but not a
		/// shape where a is INFOTABLE, nor one that adds a third field.
		/// </summary>
		public static bool compare(DataShapeDefinition ds1, DataShapeDefinition ds2)
		{
			if (ds1.getFields().Count != ds2.getFields().Count)
				return false;
			foreach (FieldDefinition fd1 in ds1.getFields().Values)
			{
				FieldDefinition fd2 = ds2.getFieldDefinition(fd1.getName());
				if (fd2 == null)
					return false;
				if (fd2.getBaseType() != fd1.getBaseType())
					return false;
			}
			return true;
		}
        public static int MAX_RECURSION_DEPTH = 5;

        /// <summary>
        /// Returns true as soon as one field has base type TEXT or HTML; an empty shape gives
        /// false.
        /// </summary>
        public bool hasTextContent()
        {
            foreach (FieldDefinition fd in this.getFields().Values)
            {
                if (fd.getBaseType() == BaseTypes.TEXT || fd.getBaseType() == BaseTypes.HTML)
                    return true;
            }

            return false;
        }

        public DataShapeDefinition toSimpleDataShape()
        {
            return this.clone();
        }

        /*
		 * Serialization Methods
		 */
        public static DataShapeDefinition fromXML(XmlElement element)
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();
            try
            {
                // The fields sit under a child element named after the FieldDefinitions
                // relationship type; when that child is absent, the returned shape has no fields.
                XmlElement fieldDefs = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.FieldDefinitions.name());
                if (fieldDefs != null)
                {
                    FieldDefinitionCollection fields = FieldDefinitionCollection.fromXML(fieldDefs);
                    dataShape.setFields(fields);
                }
            }
            catch (Exception e)
            {
                // Any failure while reading the fields is reported as a plain Exception naming the
                // element's name attribute.
                throw new Exception("Error in reading datashape " + element.GetAttribute("name") + " from XML.");
            }
            return dataShape;
        }

        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement entry = doc.CreateElement(name);

            XmlElement fieldDefs = doc.CreateElement(RelationshipTypes.QuararexRelationshipTypes.FieldDefinitions.name());
            foreach (FieldDefinition def in this.getFields().Values)
            {
                XmlElement fieldDef = def.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.FieldDefinition.name());
                fieldDefs.AppendChild(fieldDef);
            }
            entry.AppendChild(fieldDefs);

            return entry;
        }

        public static DataShapeDefinition fromJSON(JObject jsonObject)
        {
            DataShapeDefinition dataShape = new DataShapeDefinition();
            // Requires a fieldDefinitions object whose members are the field definitions. The
            // member keys are not used, because each field is stored under the name it carries.
            JObject fieldDefs = (JObject)jsonObject.GetValue("fieldDefinitions");
            FieldDefinitionCollection fields = FieldDefinitionCollection.fromJSON(fieldDefs);
            dataShape.setFields(fields);
            return dataShape;
        }

        public JObject toJSON()
        {
            JObject obj = JSONUtilities.createJSON();
            JObject fieldDefs = JSONUtilities.createJSON();
            foreach (FieldDefinition def in this.getFields().Values)
            {
                JObject fieldDef = def.toJSON();
                fieldDefs.Add(def.getName(), fieldDef);
            }
            obj.Add("fieldDefinitions", fieldDefs);
            return obj;
        }
    }
}
