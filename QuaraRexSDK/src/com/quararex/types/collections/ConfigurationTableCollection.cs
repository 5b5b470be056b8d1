/*
 * Holds named configuration tables and reads or writes single settings in them, treating row 0 of
 * a table as the current values of its fields. getValue, getValueWithDefault, getPrimitive and
 * setValue look a table up by name and then work on its first row; the two getValue forms fall
 * back to the data shape's field default when the table has no rows. The other methods copy the
 * collection, flatten it into a two-column InfoTable, or convert it to and from XML and JSON,
 * where each table serializes itself and the collection supplies the wrapping and the keys.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.types.primitives;

namespace com.quararex.types.collections
{
    public class ConfigurationTableCollection : NamedObjectCollection<ConfigurationTable>
    {
        public ConfigurationTable getConfigurationTable(string tableName)
        {
            return this[tableName];
        }

        /// <summary>
        /// Returns null when the table or the field is unknown. An empty table whose field has a
        /// non-null default yields that default's raw value; in every other case row 0 is read,
        /// even for an empty table without a default.
        /// </summary>
        public Object getValue(string tableName, string propertyName)
        {
            InfoTable theTable = getConfigurationTable(tableName);
            if (theTable == null)
            {
                return null;
            }

            if (theTable.getDataShape().getFieldDefinition(propertyName) == null)
            {
                return null;
            }

            if (theTable.getRowCount() <= 0 &&
                theTable.getDataShape().getFieldDefinition(propertyName).getDefaultValue() != null)
            {
                return theTable.getDataShape().getFieldDefinition(propertyName).getDefaultValue().getValue();
            }
            else
            {
                return theTable.getRow(0).getValue(propertyName);
            }
        }

        /// <summary>
        /// Same lookup as getValue, but every miss yields defaultValue instead of null, including a
        /// null stored in row 0. Example: table T has one row whose speed is null, so
        /// getValueWithDefault("T", "speed", 5) returns 5.
        /// </summary>
        public Object getValueWithDefault(string tableName, string propertyName, object defaultValue)
        {
            InfoTable theTable = getConfigurationTable(tableName);
            if (theTable == null)
            {
                return defaultValue;
            }

            if (theTable.getDataShape().getFieldDefinition(propertyName) == null)
            {
                return defaultValue;
            }

            if (theTable.getRowCount() <= 0 &&
                theTable.getDataShape().getFieldDefinition(propertyName).hasDefaultValue())
            {
                return theTable.getDataShape().getFieldDefinition(propertyName).getDefaultValue().getValue();
            }

            object val = theTable.getRow(0).getValue(propertyName);
            if (val == null)
            {
                val = defaultValue;
            }

            return val;
        }


        /// <summary>
        /// A missing table counts as not multi-row rather than raising an error.
        /// </summary>
        public bool isMultiRow(string tableName)
        {
            ConfigurationTable table = getConfigurationTable(tableName);
            if (table == null)
            {
                return false;
            }
            else
            {
                return table.isMultiRow();
            }
        }

        /// <summary>
        /// Returns null for an unknown or empty table; unlike the getValue forms it never consults
        /// the data shape or the field's default.
        /// </summary>
        public IPrimitiveType getPrimitive(string tableName, string propertyName)
        {
            InfoTable theTable = getConfigurationTable(tableName);
            if (theTable == null)
            {
                return null;
            }

            if (theTable.getRowCount() <= 0)
            {
                return null;
            }

            return theTable.getRow(0).getPrimitive(propertyName);
        }

        /// <summary>
        /// Writes into the existing primitive of row 0 in place: the value is first converted to
        /// the field's declared base type and only that raw value is copied in. Throws when the
        /// table is missing, has no rows, or row 0 holds no primitive for the field.
        /// </summary>
        public void setValue(string tableName, string propertyName, object value)
        {
            InfoTable theTable = getConfigurationTable(tableName);
            if (theTable != null)
            {
                if (theTable.getRowCount() > 0)
                {
                    IPrimitiveType prim = theTable.getRow(0).getPrimitive(propertyName);
                    if (prim != null)
                    {
                        prim.setValue(BaseTypes
                            .ConvertToPrimitive(value, theTable.getDataShape()
                                .getFieldDefinition(propertyName).getBaseType()).getValue());
                    }
                    else
                    {
                        throw new Exception("Table [" + tableName + "] does not have a field named [" + propertyName +
                                            "]");
                    }
                }
                else
                {
                    throw new Exception("Table [" + tableName + "] does not have any data");
                }
            }
            else
            {
                throw new Exception("Table [" + tableName + "] does not exist");
            }
        }

        /// <summary>
        /// Copies name and description and clones each table; copies are keyed by each table's own
        /// name, not by the key it had here.
        /// </summary>
        public object Clone()
        {
            ConfigurationTableCollection result = new ConfigurationTableCollection();

            result.setName(getName());
            result.setDescription(getDescription());

            foreach (ConfigurationTable ct in Values)
            {
                result.Add(ct.getName(), (ConfigurationTable)ct.Clone());
            }

            return result;
        }

        /// <summary>
        /// Produces one row per table with its name and the table wrapped in an InfoTablePrimitive;
        /// any exception while building makes the method return null.
        /// </summary>
        public InfoTable toInfoTable()
        {
            try
            {
                InfoTable result = new InfoTable();
                result.addField(new FieldDefinition("name", BaseTypes.STRING));
                result.addField(new FieldDefinition("configurationData", BaseTypes.INFOTABLE));

                foreach (ConfigurationTable ct in Values)
                {
                    com.quararex.types.collections.ValueCollection row = new com.quararex.types.collections.ValueCollection();
                    row.Add("name", new StringPrimitive(ct.getName()));
                    row.Add("configurationData", new InfoTablePrimitive(ct));
                    result.addRow(row);
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Entries are keyed by each element's name attribute; elements that
        /// ConfigurationTable.fromXML turns into null are skipped.
        /// </summary>
        public static ConfigurationTableCollection fromXML(XmlElement element)
        {
            ConfigurationTableCollection result = new ConfigurationTableCollection();

            List<XmlElement> nodeList = XMLUtilities.getChildElementsByTagName(element, RelationshipTypes.QuararexRelationshipTypes.ConfigurationTable.name());

            foreach (XmlElement fieldElement in nodeList)
            {
                string name = fieldElement.GetAttribute("name");

                ConfigurationTable ct = ConfigurationTable.fromXML(fieldElement);

                if (ct != null)
                {
                    result.Add(name, ct);
                }
            }

            return result;
        }

        /// <summary>
        /// Tags each table element with the same relationship type name that fromXML searches for.
        /// </summary>
        public XmlElement toXML(XmlDocument doc, string name)
        {
            XmlElement theNode = doc.CreateElement(name);

            foreach (ConfigurationTable ct in Values)
            {
                XmlElement configTableElement = ct.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ConfigurationTable.name());
                theNode.AppendChild(configTableElement);
            }

            return theNode;
        }

        /// <summary>
        /// A null object yields an empty collection. Each property value must be a JSON object; the
        /// property name is ignored and the entry is keyed by the parsed table's name.
        /// </summary>
        public static ConfigurationTableCollection fromJSON(JObject jsonObject)
        {
            ConfigurationTableCollection result = new ConfigurationTableCollection();

            if (jsonObject != null)
            {
                foreach (KeyValuePair<string, JToken> keyValuePair in jsonObject)
                {
                    ConfigurationTable ct = ConfigurationTable.fromJSON((JObject)keyValuePair.Value);
                    if (ct != null)
                    {
                        result.Add(ct.getName(), ct);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// One property per table, named by the table's name; two tables sharing a name would make
        /// JObject.Add throw.
        /// </summary>
        public JObject toJSON()
        {
            JObject result = JSONUtilities.createJSON();

            foreach (ConfigurationTable ct in this.Values)
            {
                JObject configTable = ct.toJSON();
                result.Add(ct.getName(), configTable);
            }

            return result;
        }
    }
}
