using System;
using System.Collections.Generic;
using System.Xml;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.metadata.annotations;
using com.quararex.relationships;
using com.quararex.common.exceptions;
using com.quararex.types.collections;
using com.quararex.metadata.collections;
using com.quararex.types.primitives;

namespace com.quararex.common.utils
{
	/// <summary>
	/// Utility methods for managing configuration table structures and content.
	/// </summary>
	public class ConfigurationTableUtilities
	{
		/// <summary>
		/// Populate the Configuration Tables for a given Entity
		/// </summary>
		/// <param name="tables">Configuration Tables from an Entity</param>
		/// <param name="clazz">Type to be used for annotations</param>
		/// <returns>True if the configuration tables were updated or configured</returns>
		public static bool populateConfigurationTableStructure(ConfigurationTableCollection tables, System.Type clazz)
		{
			// Uses only the non-shared table definitions on the type.
			return populateConfigurationTableStructure(tables, loadConfigurationTableDefinitions(clazz));
		}
		
		/// <summary>
		/// Populate the Shared Configuration Tables for a given Entity
		/// </summary>
		/// <param name="tables">Configuration Tables from an Entity</param>
		/// <param name="clazz">Type to be used for annotations</param>
		/// <returns>True if the configuration tables were updated or configured</returns>
		public static bool populateSharedConfigurationTableStructure(ConfigurationTableCollection tables, System.Type clazz)
		{
			// Uses only the shared definitions. Each populate call removes every table the given
			// definitions do not name, so one collection cannot keep shared and non-shared tables
			// across both calls.
			return populateConfigurationTableStructure(tables, loadSharedConfigurationTableDefinitions(clazz));
		}
		

		/// <summary>
		/// Generate JSON Configuration Table Definition Content for a give PlatformEntity
		/// </summary>
		/// <param name="clazz">Type to be used for annotations</param>
		/// <returns>JSON representing Configuration Table Definitions</returns>
		public Newtonsoft.Json.Linq.JObject generateJSONContent(System.Type clazz)
		{
			// The collection starts empty, so the result reflects only the type's non-shared
			// definitions.
			ConfigurationTableCollection configTables = new ConfigurationTableCollection();
			populateConfigurationTableStructure(configTables, clazz);
			return configTables.toJSON();
		}
		
		/// <summary>
		/// Generate XML Configuration Table Definition Content for a give PlatformEntity
		/// </summary>
		/// <param name="clazz">Type to be used for annotations</param>
		/// <returns>XML representing Configuration Table Definitions</returns>
		public System.Xml.XmlDocument generateXMLContent(System.Type clazz)
		{
			ConfigurationTableCollection configTables = new ConfigurationTableCollection();
			populateConfigurationTableStructure(configTables, clazz);
			XmlDocument doc = XMLUtilities.createDocument();
			doc.AppendChild(configTables.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.ConfigurationTables.name()));
			return doc;
		}
		
		/// <summary>
		/// Populate the Configuration Tables for a given Entity based on a given set of configuration table definitions
		/// </summary>
		/// <param name="tables">Target Entity</param>
		/// <param name="definitions">Configuration table definitions to apply</param>
		/// <returns>True if the configuration tables were updated or configured</returns>
		public static bool populateConfigurationTableStructure(ConfigurationTableCollection tables, ConfigurationTableDefinitionCollection definitions)
		{
			// Three passes, in this order: add missing tables, remove tables no definition names,
			// then reconcile each defined table. The third pass relies on the first having created
			// every defined table.
			bool changes = false;
			
			ConfigurationTable table;
			foreach(ConfigurationTableDefinition def in definitions.Values)
			{
				// A table that already exists is kept with its rows; its shape is reconciled in
				// the third pass.
				if(tables.getConfigurationTable(def.getName()) == null)
				{
					//table doesn't exist at all
					//add it
					table = ConfigurationTable.createFromDataShape(def.getName(), def.getDataShape(), def.isMultiRow(), def.getOrdinal());
					tables.Add(table.getName(), table);
					changes = true;
				}
			}
			
			// Delete stale tables
			{
				// Names are collected first and removed after the loop, so tables is not changed
				// while it is being enumerated.
				List<string> tablesToRemove = new List<string>();
				foreach (ConfigurationTable configurationTable in tables.Values)
				{
					// A table is stale when definitions has no entry under its name.
					if (definitions[configurationTable.getName()] == null) {
						tablesToRemove.Add(configurationTable.getName());
					}
				}

				foreach (string key in tablesToRemove)
				{
                    tables.Remove(key);
					changes = true;
				}
			}
			
			//table exists
			//make sure data shape matches
			//return true if changed
			
			//we know that the configuration table exists because we added any missing ones in the code above
			ConfigurationTable tbl;
			foreach(ConfigurationTableDefinition def in definitions.Values)
			{
				// This cannot be null, because the first pass added a table for every definition
				// name.
				tbl = tables.getConfigurationTable(def.getName());
				//update the data shape based on the annotations.  This will add or remove fields.
				if(reconfigureConfigurationTable(tbl, def.getDataShape()))
					changes = true;

				if(def.getOrdinal() != tbl.getOrdinal())
				{
					tbl.setOrdinal(def.getOrdinal());
					changes = true;
				}
				
				// Refresh table descriptions
				if(!def.getDescription().Equals(tbl.getDescription())) {
					tbl.setDescription(def.getDescription());
					changes = true;
				}
			}
			return changes;
		}
		
		/// <summary>
		/// Reconfigure the configuration table such that it's data shape matches the given data shape.
		/// Will add or remove fields as needed to make the definitions match.
		/// </summary>
		/// <param name="table">Configuration Table to reconfigure</param>
		/// <param name="dataShape">Desired data shape</param>
		/// <returns>True if the table was changed</returns>
		public static bool reconfigureConfigurationTable(ConfigurationTable table, DataShapeDefinition dataShape)
		{
			// A single-row table with no rows gets one empty row, so the defaults below have a row
			// to fill. A multi-row table with no rows stays empty.
			if(!table.isMultiRow() && (table.getRowCount() <= 0))
				table.addRow(new ValueCollection());
			return reconfigureInfoTable(table, dataShape);
		}
		
		/// <summary>
		/// Makes the table's fields and values match dataShape. It adds missing fields, fills or
		/// converts values, drops extra fields and finally replaces the table's shape. Returns true
		/// if anything changed. A null dataShape returns false without touching the table.
		/// </summary>
		public static bool reconfigureInfoTable(InfoTable table, DataShapeDefinition dataShape)
		{
			bool changes = false;
			
			try
			{
				//field renames are not handled
				//there shouldn't be a problem with removing fields because I have to remove them from each row
				if(dataShape == null)
					return false;
				
				//first, add new field definitions
				foreach(FieldDefinition def in dataShape.getFields().Values)
				{
					// Missing fields are added as clones, so later edits to the table's shape do
					// not reach the definitions in dataShape.
					FieldDefinition fd = table.getDataShape().getFieldDefinition(def.getName());
					if(fd == null) {
						table.getDataShape().addFieldDefinition(def.clone());
						changes = true;
					}
				}
				
				//now reconcile the values
				IPrimitiveType value;
				IPrimitiveType newValue;
				IPrimitiveType defValue;
				// A missing value gets the field's default value. Failing that, a non-nullable
				// field gets its base type's default. A nullable field with no default stays
				// absent but still counts as a change.
				foreach(ValueCollection row in table.getRows())
				{
					foreach(FieldDefinition def in dataShape.getFields().Values)
					{
						value = row.get(def.getName());
						if(value == null)
						{
							//if the value is null, either add the default value, or blank row
							table.getDataShape().addFieldDefinition(def);
							defValue = def.getDefaultValue();
							if(defValue != null)
							{
								row.Add(def.getName(), defValue);
							}
							else if(!def.isNullable())
							{
								row.Add(def.getName(), BaseTypes.GetDefault(def.getBaseType()));
							}
							
							changes = true;
						}
						else
						{
							//value exists, check to make sure it's the correct type
							if(value.getBaseType() != BaseTypes.GetDefault(def.getBaseType()).getBaseType())
							{
								//try to do the type conversion
								try
								{
									// A type mismatch is detected against the base type of
									// BaseTypes.GetDefault. If conversion returns null on a
									// nullable field, the old value is left in the row. If
									// conversion throws, the same fallback as for missing values
									// applies. Either way the row counts as changed.
									newValue = BaseTypes.ConvertToPrimitive(value.getValue(), def.getBaseType());
									if(newValue != null)
									{
										// - replaced the old value
                                        row.Add(def.getName(), newValue);
									}
									else if(!def.isNullable())
									{
										row.Add(def.getName(), BaseTypes.GetDefault(def.getBaseType()));
									}
								}
								catch(Exception)
								{
									defValue = def.getDefaultValue();
									if(defValue != null)
									{
										row.Add(def.getName(), defValue);
									}
									else if(!def.isNullable())
									{
										row.Add(def.getName(), BaseTypes.GetDefault(def.getBaseType()));
									}
								}
								
								changes = true;
							}
						}
					}
				}
				
				//finally, remove any field values that don't exist in the data shape
				string fieldName;
				FieldDefinition fieldDef;

				{
					// Extra fields are collected and removed after the loop, so the field
					// collection is not changed while it is being enumerated.
					List<string> fieldsToRemove = new List<string>();
					foreach(FieldDefinition fd in table.getDataShape().getFields().Values)
					{
						fieldName = fd.getName();
						fieldDef = dataShape.getFieldDefinition(fieldName);
						if(fieldDef == null)
						{
							fieldsToRemove.Add(fieldName);
						}
						else
						{
							// Fields present in both shapes are updated in place for base type,
							// aspects and ordinal, and each difference counts as a change.
							if(fd.getBaseType() != fieldDef.getBaseType())
							{
								fd.setBaseType(fieldDef.getBaseType());
								changes = true;
							}
							if(!fd.aspectsMatch(fieldDef.getAspects()))
							{
                                fd.setAspects(fieldDef.getAspects());
								changes = true;
							}
							if(!fd.getOrdinal().Equals(fieldDef.getOrdinal()))
							{
								fd.setOrdinal(fieldDef.getOrdinal());
								changes = true;
							}
						}
					}

					foreach (string key in fieldsToRemove)
					{
						// A removed field is also dropped from every row. A row that lacks it is
						// skipped.
						table.getDataShape().getFields().Remove(key);
						changes = true;
						
						//remove from the rows
						foreach (ValueCollection row in table.getRows())
						{
							try {
								row.Remove(key);
							} catch(Exception) {
								//ignored
							}
						}
					}
				}
				
				//update the data shape in case a validation rule has changed
				table.setDataShape(dataShape);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			
			return changes;
		}
		
		/// <summary>
		/// Return the configuration table's primary key field name
		/// </summary>
		/// <param name="table">Configuration Table</param>
		/// <returns>The name of the table's primary key field</returns>
		/// <exception cref="Exception">Will throw an exception if the table is not a multi-row table or does not have a primary key assigned</exception>
		public static string getKeyField(ConfigurationTable table)
		{
			// If several fields are marked as primary key, the last one enumerated wins.
			string keyField = null;
			
			if(!table.isMultiRow())
			{
				// A single-row table throws a plain Exception, while a missing key field below
				// throws InvalidRequestException with a not-found status.
				throw new Exception(table.getName() + " is not a multi-row table");
			}
			
			foreach(FieldDefinition def in table.getDataShape().getFields().Values)
			{
				if(def.isPrimaryKey()) {
					keyField = def.getName();
				}
			}
			
			if(keyField == null)
			{
				throw new InvalidRequestException(table.getName() + " does not have a primary key field assigned", RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
			}
			return keyField;
		}
		
		/// <summary>
		/// Return the row index of the record containing the specified key
		/// </summary>
		/// <param name="table">Configuration Table</param>
		/// <param name="key">Primary key used to locate a row</param>
		/// <returns>An integer representing the index of the found row, or -1 if not found</returns>
		public static int findConfigurationTableRow(ConfigurationTable table, string key)
		{
			// Linear scan that returns the first matching row. string.Equals compares
			// case-sensitively and ordinally. Returns -1 when no row matches, and exceptions from
			// getKeyField propagate.
			string keyField = getKeyField(table);
			int i = 0;
			int count = table.getRowCount();
			for(i=0; i < count; i ++)
			{
				ValueCollection row = table.getRow(i);
				string testKey = row.getStringValue(keyField);
				if(testKey.Equals(key))
				{
					return i;
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Loads a Configuration Table Definition for a given PlatformEntity
		/// </summary>
		/// <param name="entityType">Target PlatformEntity Type Class</param>
		/// <returns>Collection of table definitions</returns>
		public static ConfigurationTableDefinitionCollection loadConfigurationTableDefinitions(Type entityType)
		{
			ConfigurationTableDefinitionCollection configTables = new ConfigurationTableDefinitionCollection();
			if (entityType != null) {
				// With inherit set to true, attributes declared on base types are included too. A
				// null type returns an empty collection.
				QuararexConfigurationTableDefinitionAttribute[] tableRefs = (QuararexConfigurationTableDefinitionAttribute[])entityType.GetCustomAttributes(typeof(QuararexConfigurationTableDefinitionAttribute), true);
				foreach(QuararexConfigurationTableDefinitionAttribute tableRef in tableRefs) {
					if(!tableRef.isShared) {
						ConfigurationTableDefinition table = loadTableDefinition(tableRef);
						configTables.Add(table.getName(), table);
					}
				}
			}
			
			return configTables;
		}
		
		/// <summary>
		/// Loads a Shared Configuration Table Definition for a given PlatformEntity
		/// </summary>
		/// <param name="entityType">Target PlatformEntity Type Class</param>
		/// <returns>Collection of table definitions</returns>
		public static ConfigurationTableDefinitionCollection loadSharedConfigurationTableDefinitions(Type entityType)
		{
			ConfigurationTableDefinitionCollection configTables = new ConfigurationTableDefinitionCollection();
			if (entityType != null) {
				QuararexConfigurationTableDefinitionAttribute[] tableRefs = (QuararexConfigurationTableDefinitionAttribute[])entityType.GetCustomAttributes(typeof(QuararexConfigurationTableDefinitionAttribute), true);
				foreach(QuararexConfigurationTableDefinitionAttribute tableRef in tableRefs) {
					if(tableRef.isShared) {
						ConfigurationTableDefinition table = loadTableDefinition(tableRef);
						configTables.Add(table.getName(), table);
					}
				}
			}
			
			return configTables;
		}
		
		/// <summary>
		/// Creates a Configuration Table Definition from a Quararex Configuration Annotation
		/// </summary>
		/// <param name="table">QuararexConfigurationTableDefinition annotation</param>
		/// <returns>Configuration Table definition instance</returns>
		protected static ConfigurationTableDefinition loadTableDefinition(QuararexConfigurationTableDefinitionAttribute table)
		{
			// Only name, description, category, multi-row and ordinal are copied from the
			// attribute.
			ConfigurationTableDefinition cfgTableDefinition = new ConfigurationTableDefinition();
			cfgTableDefinition.setName(table.name);
			cfgTableDefinition.setDescription(table.description);
			cfgTableDefinition.setCategory(table.category);
			cfgTableDefinition.setMultiRow(table.isMultiRow);
			cfgTableDefinition.setOrdinal(table.ordinal);
			return cfgTableDefinition;
		}
	}
}
