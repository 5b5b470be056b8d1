/*
 * Extends the base table with a name, description, multi-row flag and ordinal, and carries these
 * through cloning and through XML and JSON, where they sit beside the data shape and typed rows
 * the base class handles. createFromDataShape builds a table from a shape and, for a single-row
 * table, seeds exactly one row of defaults. clone first copies the structure through
 * cloneStructure, then adds a clone of every row rather than the row itself. The XML and JSON
 * readers set the metadata first and the shape second, because the rows are then parsed as typed
 * values against that shape.
 */
using System;
using System.Xml;

using XMLUtilities = com.quararex.common.utils.XMLUtilities;
using StringUtilities = com.quararex.common.utils.StringUtilities;
using JSONUtilities = com.quararex.common.utils.JSONUtilities;

using com.quararex.metadata;
using com.quararex.types.primitives;
using com.quararex.types.collections;
using com.quararex.relationships;
using Newtonsoft.Json.Linq;

namespace com.quararex.types
{
    public class ConfigurationTable : InfoTable, ICloneable
    {
        /// <summary>
        /// Ordinal given to a table whose setOrdinal is never called; it is public and not
        /// readonly, so assigning it changes the starting ordinal of every table constructed
        /// afterwards.
        /// </summary>
        public static int DEFAULT_ORDINAL = 0;

        /// <summary>
        /// Name and description start as empty strings, so toXML and toJSON have a value to write
        /// for a table whose name and description were never set.
        /// </summary>
        protected string _name = "";
        protected string _description = "";
        protected bool _isMultiRow = false;
        protected int _ordinal = ConfigurationTable.DEFAULT_ORDINAL;

        public ConfigurationTable() : base()
        {
        }

        public string getName()
        {
            return _name;
        }

        public void setName(string name)
        {
            this._name = name;
        }

        public string getDescription()
        {
            return _description;
        }

        public void setDescription(string description)
        {
            this._description = description;
        }

        public bool isMultiRow()
        {
            return _isMultiRow;
        }

        public void setMultiRow(bool value)
        {
            _isMultiRow = value;
        }

        public int getOrdinal()
        {
            return this._ordinal;
        }

        public void setOrdinal(int value)
        {
            _ordinal = value;
        }

        /// <summary>
        /// Copies the metadata and a clone of the data shape but no rows; the result is a
        /// ConfigurationTable, whereas the base cloneStructure yields a plain InfoTable.
        /// </summary>
        public ConfigurationTable cloneStructure()
        {
            ConfigurationTable clone = new ConfigurationTable();
            clone.setName(getName());
            clone.setDescription(getDescription());
            clone.setMultiRow(isMultiRow());
            clone.setOrdinal(getOrdinal());
            clone.setDataShape(getDataShape().clone());
            return clone;
        }

        public ConfigurationTable clone()
        {
            ConfigurationTable clone = cloneStructure();
            // The copy receives row.clone() results instead of this table's own row objects.
            foreach (ValueCollection row in _rows)
            {
                clone.addRow(row.clone());
            }
            return clone;
        }

        /// <summary>
        /// Stores the given shape object itself rather than a copy. Any exception thrown during
        /// setup is caught and discarded, and the table is returned with whatever was configured
        /// before the failure.
        /// </summary>
        public static ConfigurationTable createFromDataShape(string name, DataShapeDefinition dataShape, bool isMultiRow, int ordinal)
        {
            ConfigurationTable ct = new ConfigurationTable();
            try
            {
                ct.setName(name);
                ct.setDataShape(dataShape);
                ct.setMultiRow(isMultiRow);
                ct.setOrdinal(ordinal);
                // A single-row table gets exactly one row here; a multi-row table starts with
                // none.
                if (!isMultiRow)
                {
                    // Build the row of defaults.
                    ValueCollection row = new ValueCollection();
                    foreach (FieldDefinition fieldDef in ct.getDataShape().getFields().Values)
                    {
                        // Example: field a with default 5, field b nullable with no default and
                        // field c not nullable with no default give the row {a: 5, c:
                        // BaseTypes.GetDefault of c's base type}; b is left out of the row.
                        IPrimitiveType defaultValue = fieldDef.getDefaultValue();
                        // If there is a default value for the element, add it.
                        if (defaultValue != null)
                        {
                            row.Add(fieldDef.getName(), defaultValue);
                        }
                        // Otherwise, if the element is not nullable,
                        // add a "default" value just in case a default wasn't specified.
                        else if (!fieldDef.isNullable())
                        {
                            row.Add(fieldDef.getName(), BaseTypes.GetDefault(fieldDef.getBaseType()));
                        }
                    }
                    ct.addRow(row);
                }
            }
            catch (Exception)
            {
            }
            return ct;
        }

        /// <summary>
        /// Reads the metadata from attributes, then the shape, then the rows; the shape must be set
        /// first because the row parser types values with it.
        /// </summary>
        public static ConfigurationTable fromXML(XmlElement element)
        {
            ConfigurationTable infoTable = new ConfigurationTable();

            infoTable.setName(element.GetAttribute("name"));
            infoTable.setDescription(element.GetAttribute("description"));
            // Note: we don't check for isPrimary any more.
            infoTable.setMultiRow(StringUtilities.parseBoolean(element.GetAttribute("isMultiRow")));
            infoTable.setOrdinal(StringUtilities.parseInt(element.GetAttribute("ordinal")));

            // now get the DataShape
            XmlElement ds = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
            // Without a DataShape child the table keeps the empty shape created by the base class
            // field initializer.
            if (ds != null)
            {
                infoTable.setDataShape(DataShapeDefinition.fromXML(ds));
            }

            // now get Rows
            XmlElement rows = XMLUtilities.getChildElementByTagName(element, InfoTable.ROWS_ELEMENT_NAME);
            ValueCollectionList rowsVal = new ValueCollectionList();
            // A missing Rows element leaves an empty row list, and setRows resets the row cursor
            // in either case.
            if (rows != null)
            {
                rowsVal = ValueCollectionList.fromXMLTyped(rows, infoTable.getDataShape());
            }

            infoTable.setRows(rowsVal);
            return infoTable;
        }

        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement result = doc.CreateElement(name);

            // serialize out the name, description, isMultiRow and ordinal as attributes
            result.SetAttribute("name", getName());
            // isMultiRow is written through bool.ToString and the ordinal as its decimal text; the
            // Rows element below is appended even when the table has no rows.
            result.SetAttribute("description", getDescription());
            result.SetAttribute("isMultiRow", isMultiRow().ToString());
            result.SetAttribute("ordinal", getOrdinal().ToString());

            // serialize out the DataShape
            XmlElement dataShape = getDataShape().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
            result.AppendChild(dataShape);

            // serialize out the rows if we have any
            XmlElement rows = getRows().toXMLTyped(doc, getDataShape(), InfoTable.ROWS_ELEMENT_NAME);
            result.AppendChild(rows);

            return result;
        }

        /// <summary>
        /// Reads name, description, isMultiRow and ordinal as top-level properties, then the
        /// dataShape object, then the rows typed against that shape.
        /// </summary>
        public static ConfigurationTable fromJSON(JObject jsonObject)
        {
            ConfigurationTable infoTable = new ConfigurationTable();

            infoTable.setName(jsonObject.Value<string>("name"));
            infoTable.setDescription(jsonObject.Value<string>("description"));

            bool isMultiRow = jsonObject.Value<bool>("isMultiRow");
            infoTable.setMultiRow(isMultiRow);

            int ordinal = jsonObject.Value<int>("ordinal");
            infoTable.setOrdinal(ordinal);

            JObject dataShape = (JObject)jsonObject["dataShape"];
            infoTable.setDataShape(DataShapeDefinition.fromJSON(dataShape));

            JArray rows = (JArray)jsonObject["rows"];

            // If there is no rows array, the table keeps the empty row list it was constructed
            // with.
            if (rows != null)
            {
                infoTable.setRows(ValueCollectionList.fromJSONTyped(rows, infoTable.getDataShape()));
            }
            return infoTable;
        }

        public JObject toJSON()
        {
            JObject jsonObject = JSONUtilities.createJSON();

            jsonObject.Add("name", getName());
            jsonObject.Add("description", getDescription());
            jsonObject.Add("isMultiRow", isMultiRow());
            jsonObject.Add("ordinal", getOrdinal());

            jsonObject.Add("dataShape", getDataShape().toJSON());

            // serialize out the rows if we have any
            if (getRowCount() > 0)
            {
                JArray jsonRows = getRows().toJSONTyped(getDataShape());
                jsonObject.Add("rows", jsonRows);
            }
            else
            {
                // An empty array is still written when there are no rows, so fromJSON finds a rows
                // array in every object this method produces.
                JArray empty = new JArray();
                jsonObject.Add("rows", empty);
            }

            return jsonObject;
        }
    }
}
