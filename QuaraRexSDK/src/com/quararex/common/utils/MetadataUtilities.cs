/*
 * Builds descriptions of a thing's services, events and properties in three forms: XML elements,
 * JSON objects, and ValueCollection rows that hold InfoTables. Every serializer first resolves a
 * data shape through one of the getDataShapeDefinition overloads, which read the field's own shape
 * or ask the IDataShapeDefinitionProvider by name. It then nests that shape under a
 * relationship-type key such as Inputs, Outputs, EventData or DataShape. The two recursive methods
 * expand infotable-typed fields into nested shapes, down to MAX_RECURSION_DEPTH levels.
 * createJSONMetadata and createMetadata are the entry points that walk a ThingShapeDefinition and
 * call the per-definition serializers; the static depth limit is the only state they share.
 */
using System;
using System.Xml;

using Newtonsoft.Json.Linq;

using com.quararex.common.interfaces;

using com.quararex.metadata;
using com.quararex.metadata.collections;

using com.quararex.relationships;

using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;

namespace com.quararex.common.utils {
	/// <summary>
	/// Holds only static methods; every call takes the provider explicitly, so no instance is
	/// needed.
	/// </summary>
	public class MetadataUtilities {
		/// <summary>
		/// Public, static and not readonly, so assigning it changes the nesting limit for every
		/// later call in the process. A recursive call made at this depth still lists its fields
		/// but attaches no nested "dataShape" to any of them.
		/// </summary>
		public static int MAX_RECURSION_DEPTH = 5;
		/// <summary>
		/// Works out the output shape of a service from its result type. For an INFOTABLE result it
		/// starts from the result field's resolved shape, then appends the StreamEntry or
		/// DataTableEntry fields when the result is flagged that way, and finally the entity's
		/// fields when isEntityDataShape is set. Any other result becomes a shape with a single
		/// field, which is a clone of the result definition. Example: a STRING result named "out"
		/// yields a shape whose one field is "out"; a NOTHING result yields an empty shape.
		/// </summary>
		public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition, DataShapeDefinition entityDataShape) {
			DataShapeDefinition dataShape = null;
			// Only INFOTABLE results carry a shape of their own; every other base type is handled
			// by the single-field branch at the end.
			if (serviceDefinition.getResultType().getBaseType() == BaseTypes.INFOTABLE) {
				if (serviceDefinition.getResultType().hasDataShape()) {
					dataShape = getDataShapeDefinition(dataShapeProvider, serviceDefinition.getResultType());
					// A declared shape name that the provider cannot resolve falls back to an
					// empty shape, so the stream, data table and entity fields below still have a
					// shape to be added to.
					if (dataShape == null) {
						dataShape = new DataShapeDefinition();
					}
					// StreamEntry takes precedence: a result flagged as both a stream entry and a
					// data table entry only gets the StreamEntry fields. The extra fields go into
					// the clone, not into the shape the provider or the field returned.
					if (serviceDefinition.getResultType().isStreamEntry()) {
						dataShape = dataShape.clone();
						DataShapeDefinition streamEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.StreamEntry.name());
						foreach (FieldDefinition fieldDefinition in streamEntry.getFields().Values) {
							dataShape.addFieldDefinition(fieldDefinition);
						}
					} else
						if (serviceDefinition.getResultType().isDataTableEntry()) {
							dataShape = dataShape.clone();
							DataShapeDefinition dataTableEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.DataTableEntry.name());
							foreach (FieldDefinition fieldDefinition in dataTableEntry.getFields().Values) {
								dataShape.addFieldDefinition(fieldDefinition);
							}
						}
				} else {
					// The result has no data shape, so the merged fields below are the only fields
					// in the output shape.
					dataShape = new DataShapeDefinition();
					if (serviceDefinition.getResultType().isStreamEntry()) {
						dataShape = dataShape.clone();
						DataShapeDefinition streamEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.StreamEntry.name());
						foreach (FieldDefinition fieldDefinition in streamEntry.getFields().Values) {
							dataShape.addFieldDefinition(fieldDefinition);
						}
					} else
						if (serviceDefinition.getResultType().isDataTableEntry()) {
							dataShape = dataShape.clone();
							var dataTableEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.DataTableEntry.name());
							foreach (FieldDefinition fieldDefinition in dataTableEntry.getFields().Values) {
								dataShape.addFieldDefinition(fieldDefinition);
							}
						}
				}
				// Runs after the stream and data table merge, so the entity's fields come after
				// those fields. A null entityDataShape skips the step even when the flag is set,
				// which is how the two-argument overload behaves.
				if (serviceDefinition.getResultType().isEntityDataShape() && entityDataShape != null) {
					dataShape = dataShape.clone();
					foreach (FieldDefinition fieldDefinition in entityDataShape.getFields().Values) {
						dataShape.addFieldDefinition(fieldDefinition);
					}
				}
			} else {
				dataShape = new DataShapeDefinition();
				// NOTHING means the service returns no value, so its shape stays empty instead of
				// holding a field for the result.
				if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING) {
					dataShape.addFieldDefinition(serviceDefinition.getResultType().clone());
				}
			}
			return dataShape;
		}
		/// <summary>
		/// Same result without entity fields: isEntityDataShape results get only their declared and
		/// stream or data table fields.
		/// </summary>
		public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition) {
			return getDataShapeDefinition(dataShapeProvider, serviceDefinition, null);
		}
		/// <summary>
		/// Resolves the nested shape of an INFOTABLE field and returns null for every other base
		/// type. A locally defined shape wins over a named one, and a name is looked up in the
		/// provider only when it is non-empty. Example: an INFOTABLE field with no local shape and
		/// data shape name "Orders" returns provider.getDataShapeDefinition("Orders"); a STRING
		/// field returns null even if it names a shape.
		/// </summary>
		public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, FieldDefinition fieldDefinition) {
			if (fieldDefinition.getBaseType() == BaseTypes.INFOTABLE) {
				if (fieldDefinition.getLocalDataShape() != null) {
					return fieldDefinition.getLocalDataShape();
				}
				String dataShapeName = fieldDefinition.getDataShapeName();
				if (StringUtilities.isNonEmpty(dataShapeName)) {
					return dataShapeProvider.getDataShapeDefinition(dataShapeName);
				}
			}
			return null;
		}
		/// <summary>
		/// Events have no base-type check: any non-empty data shape name is passed to the provider.
		/// An empty name gives null, and callers then omit the event data entirely.
		/// </summary>
		public static DataShapeDefinition getDataShapeDefinition(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition) {
			if (StringUtilities.isNonEmpty(eventDefinition.getDataShapeName())) {
				return dataShapeProvider.getDataShapeDefinition(eventDefinition.getDataShapeName());
			}
			return null;
		}
		/// <summary>
		/// Serializes a shape as {"fieldDefinitions": {name: fieldJson}} and descends into every
		/// field that resolves to a nested shape. depth is the level of this call; pass 0 at the
		/// top. Field names must be distinct, because JObject.Add throws on a repeated key.
		/// </summary>
		public static JObject toJSONMetadataRecursive(IDataShapeDefinitionProvider dataShapeProvider, DataShapeDefinition entity, int depth) {
			JObject json = JSONUtilities.createJSON();
			JObject fields = JSONUtilities.createJSON();
			int originalDepth = depth;
			foreach (FieldDefinition fieldDefinition in entity.getFields().Values) {
				JObject fieldJson = fieldDefinition.toJSON();
				// At the limit the field is still written, but its "dataShape" key is left out,
				// which ends the recursion even for shapes that reference themselves.
				if (depth < MAX_RECURSION_DEPTH) {
					DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, fieldDefinition);
					DataShapeDefinition tempDataShape = dataShape;
					if (dataShape != null) {
						// Same StreamEntry-first merge as the service overload, applied here to
						// nested fields. A null shape, from a non-infotable field or an unresolved
						// name, leaves the field without a "dataShape" key.
						if (fieldDefinition.isStreamEntry()) {
							DataShapeDefinition streamEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.StreamEntry.name());
							tempDataShape = dataShape.clone();
							foreach (FieldDefinition fieldDefinition2 in streamEntry.getFields().Values) {
								tempDataShape.addFieldDefinition(fieldDefinition2);
							}
						} else
							if (fieldDefinition.isDataTableEntry()) {
								DataShapeDefinition dataTableEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.DataTableEntry.name());
								tempDataShape = dataShape.clone();
								foreach (FieldDefinition fieldDefinition2 in dataTableEntry.getFields().Values) {
									tempDataShape.addFieldDefinition(fieldDefinition2);
								}
							}
						// The pre-increment passes depth + 1 to the child but also changes the
						// local variable. Example: entering at 0, the child call gets 1, and the
						// reset below puts depth back to 0 before the next sibling field is
						// processed.
						JObject dataShapeJSON = toJSONMetadataRecursive(dataShapeProvider, tempDataShape, ++depth);
						fieldJson.Add("dataShape", dataShapeJSON);
					}
				}
				fields.Add(fieldDefinition.getName(), fieldJson);
				// Without this reset, every sibling after the first nested field would start one
				// level deeper and hit the limit early.
				depth = originalDepth;
			}
			json.Add("fieldDefinitions", fields);
			return json;
		}
		/// <summary>
		/// Builds the same nested JSON as toJSONMetadataRecursive and turns it into a data shape
		/// for a new InfoTable. The table gets that data shape and no rows, so callers use it to
		/// carry field metadata rather than data.
		/// </summary>
		public static InfoTable toInfoTableRecursive(IDataShapeDefinitionProvider dataShapeProvider, DataShapeDefinition entity, int depth) {
			InfoTable infotable = new InfoTable();
			JObject json = JSONUtilities.createJSON();
			JObject fields = JSONUtilities.createJSON();
			int originalDepth = depth;
			foreach (FieldDefinition fieldDefinition in entity.getFields().Values) {
				JObject fieldJson = fieldDefinition.toJSON();
				if (depth < MAX_RECURSION_DEPTH) {
					DataShapeDefinition dataShape = getDataShapeDefinition(dataShapeProvider, fieldDefinition);
					DataShapeDefinition tempDataShape = dataShape;
					if (dataShape != null) {
						if (fieldDefinition.isStreamEntry()) {
							DataShapeDefinition streamEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.StreamEntry.name());
							tempDataShape = dataShape.clone();
							foreach (FieldDefinition fieldDefinition2 in streamEntry.getFields().Values) {
								tempDataShape.addFieldDefinition(fieldDefinition2);
							}
						} else
							if (fieldDefinition.isDataTableEntry()) {
								DataShapeDefinition dataTableEntry = dataShapeProvider.getDataShapeDefinition(RelationshipTypes.QuararexRelationshipTypes.DataTableEntry.name());
								tempDataShape = dataShape.clone();
								foreach (FieldDefinition fieldDefinition2 in dataTableEntry.getFields().Values) {
									tempDataShape.addFieldDefinition(fieldDefinition2);
								}
							}
						// Nested levels are built by toJSONMetadataRecursive, not by this method,
						// so only the outermost shape is turned into an InfoTable; the depth
						// counting matches the JSON version.
						JObject dataShapeJSON = toJSONMetadataRecursive(dataShapeProvider, tempDataShape, ++depth);
						fieldJson.Add("dataShape", dataShapeJSON);
					}
				}
				fields.Add(fieldDefinition.getName(), fieldJson);
				depth = originalDepth;
			}
			json.Add("fieldDefinitions", fields);
			// The assembled JSON is parsed back with DataShapeDefinition.fromJSON, so the nested
			// "dataShape" entries only reach the table as far as fromJSON reads them.
			infotable.setDataShape(DataShapeDefinition.fromJSON(json));
			return infotable;
		}
		/// <summary>
		/// Writes an event as an element named by the caller, with name, category, aspects and
		/// source attributes. The event's data shape, when it resolves, is added as a child element
		/// named EventData.
		/// </summary>
		public static XmlElement toXMLSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition, XmlDocument doc, String name) {
			XmlElement element = doc.CreateElement(name);
			SerializationUtilities.writeNameToXML(element, eventDefinition);
			SerializationUtilities.writeCategoryToXML(element, eventDefinition);
			SerializationUtilities.writeAspectsToXML(element, eventDefinition);
			element.SetAttribute("sourceName", eventDefinition.getSourceName());
			element.SetAttribute("sourceType", eventDefinition.getSourceType().name());
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, eventDefinition);
			if (dataShapeDefinition != null) {
				// The child is created in the same owner document as the element, as
				// XmlNode.AppendChild requires.
				XmlElement eventData = dataShapeDefinition.toXML(element.OwnerDocument, RelationshipTypes.QuararexRelationshipTypes.EventData.name());
				element.AppendChild(eventData);
			}
			return element;
		}
		/// <summary>
		/// JSON counterpart of the event XML writer. The EventData object is the shape's JSON plus
		/// an "aspects" object that records the data shape name.
		/// </summary>
		public static JObject toJSONSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition) {
			JObject json = JSONUtilities.createJSON();
			SerializationUtilities.writeNameToJSON(json, eventDefinition);
			SerializationUtilities.writeCategoryToJSON(json, eventDefinition);
			SerializationUtilities.writeAspectsToJSON(json, eventDefinition);
			json.Add("sourceName", eventDefinition.getSourceName());
			json.Add("sourceType", eventDefinition.getSourceType().name());
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, eventDefinition);
			if (dataShapeDefinition != null) {
				JObject eventDataJSON = dataShapeDefinition.toJSON();
				// The data shape name is written here without a null check: the shape resolves
				// only for a non-empty name, so a name is always present on this path.
				AspectCollection aspects = new AspectCollection();
				aspects.Add("dataShape", new StringPrimitive(eventDefinition.getDataShapeName()));
				eventDataJSON.Add("aspects", aspects.toJSON());
				json.Add(RelationshipTypes.QuararexRelationshipTypes.EventData.name(), eventDataJSON);
			}
			return json;
		}
		/// <summary>
		/// Starts from the event's own value collection, then adds the shape name and an EventData
		/// InfoTable. Both keys are left out when the shape does not resolve.
		/// </summary>
		public static ValueCollection toValueCollection(IDataShapeDefinitionProvider dataShapeProvider, EventDefinition eventDefinition) {
			ValueCollection valueCollection = eventDefinition.toValueCollection();
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, eventDefinition);
			if (dataShapeDefinition != null) {
				// The null branch writes an empty string instead of no value; the event overload
				// of getDataShapeDefinition only returns a shape for a non-empty name, so that
				// branch does not run for events.
				if (eventDefinition.getDataShapeName() != null) {
					valueCollection.Add("dataShape", new StringPrimitive(eventDefinition.getDataShapeName()));
				} else {
					valueCollection.Add("dataShape", new StringPrimitive(""));
				}
				// Recursion starts at depth 0, so the event data is expanded to the full
				// MAX_RECURSION_DEPTH.
				valueCollection.Add(RelationshipTypes.QuararexRelationshipTypes.EventData.name(), new InfoTablePrimitive(toInfoTableRecursive(dataShapeProvider, dataShapeDefinition, 0)));
			}
			return valueCollection;
		}
		/// <summary>
		/// Property version of the XML writer. It adds baseType and ordinal attributes and, when
		/// the property's shape resolves, a DataShape child element.
		/// </summary>
		public static XmlElement toXMLSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, PropertyDefinition propertyDefinition, XmlDocument doc, String name) {
			XmlElement element = doc.CreateElement(name);
			SerializationUtilities.writeNameToXML(element, propertyDefinition);
			SerializationUtilities.writeCategoryToXML(element, propertyDefinition);
			SerializationUtilities.writeAspectsToXML(element, propertyDefinition);
			element.SetAttribute("sourceName", propertyDefinition.getSourceName());
			element.SetAttribute("sourceType", propertyDefinition.getSourceType().name());
			element.SetAttribute("baseType", propertyDefinition.getBaseType().name());
			element.SetAttribute("ordinal", propertyDefinition.getOrdinal().ToString());
			// A property whose shape does not resolve produces an element with no children beyond
			// those the SerializationUtilities writers add.
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, propertyDefinition);
			if (dataShapeDefinition != null) {
				XmlElement property = dataShapeDefinition.toXML(doc, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
				element.AppendChild(property);
			}
			return element;
		}
		/// <summary>
		/// JSON counterpart of the property XML writer. The ordinal is written as a JSON value from
		/// getOrdinal(), while the XML writer turns it into a string attribute.
		/// </summary>
		public static JObject toJSONSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, PropertyDefinition propertyDefinition) {
			JObject json = JSONUtilities.createJSON();
			SerializationUtilities.writeNameToJSON(json, propertyDefinition);
			SerializationUtilities.writeCategoryToJSON(json, propertyDefinition);
			SerializationUtilities.writeAspectsToJSON(json, propertyDefinition);
			json.Add("sourceName", propertyDefinition.getSourceName());
			json.Add("sourceType", propertyDefinition.getSourceType().name());
			json.Add("baseType", propertyDefinition.getBaseType().name());
			json.Add("ordinal", propertyDefinition.getOrdinal());
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, propertyDefinition);
			if (dataShapeDefinition != null) {
				JObject propertyJSON = dataShapeDefinition.toJSON();
				String dataShapeName = propertyDefinition.getDataShapeName();
				// Unlike the event writer, "aspects" is added only for a non-empty name. A shape
				// that resolves without a name therefore appears with no aspects.
				if (StringUtilities.isNonEmpty(dataShapeName)) {
					AspectCollection aspects = new AspectCollection();
					aspects.Add("dataShape", new StringPrimitive(dataShapeName));
					propertyJSON.Add("aspects", aspects.toJSON());
				}
				json.Add(RelationshipTypes.QuararexRelationshipTypes.DataShape.name(), propertyJSON);
			}
			return json;
		}
		/// <summary>
		/// Same layout as the event version, keyed by DataShape instead of EventData. A property
		/// with a resolved shape but a null name gets "dataShape" set to an empty string.
		/// </summary>
		public static ValueCollection toValueCollection(IDataShapeDefinitionProvider dataShapeProvider, PropertyDefinition propertyDefinition) {
			ValueCollection valueCollection = propertyDefinition.toValueCollection();
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, propertyDefinition);
			if (dataShapeDefinition != null) {
				if (propertyDefinition.getDataShapeName() != null) {
					valueCollection.Add("dataShape", new StringPrimitive(propertyDefinition.getDataShapeName()));
				} else {
					valueCollection.Add("dataShape", new StringPrimitive(""));
				}
				valueCollection.Add(RelationshipTypes.QuararexRelationshipTypes.DataShape.name(), new InfoTablePrimitive(toInfoTableRecursive(dataShapeProvider, dataShapeDefinition, 0)));
			}
			return valueCollection;
		}
		/// <summary>
		/// Writes a service with its inputs and outputs. The Inputs element is always appended. The
		/// Outputs element carries the result's base type, each result aspect as a prefixed
		/// attribute, the result name and the data shape name.
		/// </summary>
		public static XmlElement toXMLSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition, XmlDocument doc, String name) {
			XmlElement element = doc.CreateElement(name);
			SerializationUtilities.writeNameToXML(element, serviceDefinition);
			SerializationUtilities.writeCategoryToXML(element, serviceDefinition);
			SerializationUtilities.writeAspectsToXML(element, serviceDefinition);
			element.SetAttribute("sourceName", serviceDefinition.getSourceName());
			element.SetAttribute("sourceType", serviceDefinition.getSourceType().name());
			// The input shape is written as it stands, with no nested expansion, unlike the JSON
			// writer, which recurses through toJSONMetadataRecursive.
			XmlElement inputs = serviceDefinition.getInputDataShape().toXML(element.OwnerDocument, RelationshipTypes.QuararexRelationshipTypes.Inputs.name());
			element.AppendChild(inputs);
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, serviceDefinition);
			if (dataShapeDefinition != null) {
				XmlElement outputs = dataShapeDefinition.toXML(element.OwnerDocument, RelationshipTypes.QuararexRelationshipTypes.Outputs.name());
				outputs.SetAttribute("baseType", serviceDefinition.getResultType().getBaseType().name());
				// Each aspect becomes an attribute whose name is qualified with
				// Aspects.ASPECT_PREFIX and whose value is the aspect's string value.
				foreach (String aspectName in serviceDefinition.getResultType().getAspects().Keys) {
					outputs.SetAttribute(Aspects.createQualifiedName(Aspects.ASPECT_PREFIX, aspectName), serviceDefinition.getResultType().getAspects().getPrimitive(aspectName).getStringValue());
				}
				// A NOTHING result has no meaningful name, so an empty string is written; every
				// other base type writes the result field's name.
				if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING) {
					outputs.SetAttribute("name", serviceDefinition.getResultType().getName());
				} else {
					outputs.SetAttribute("name", "");
				}
				// XmlElement.SetAttribute is given an empty string instead of null, so the
				// dataShape attribute is present on every Outputs element.
				if (serviceDefinition.getResultType().getDataShapeName() != null) {
					outputs.SetAttribute("dataShape", serviceDefinition.getResultType().getDataShapeName());
				} else {
					outputs.SetAttribute("dataShape", "");
				}
				element.AppendChild(outputs);
			}
			return element;
		}
		/// <summary>
		/// JSON version of the service writer. Inputs and outputs both go through
		/// toJSONMetadataRecursive from depth 0, so nested infotable fields are expanded on both
		/// sides.
		/// </summary>
		public static JObject toJSONSimpleMetadata(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition) {
			JObject json = JSONUtilities.createJSON();
			SerializationUtilities.writeNameToJSON(json, serviceDefinition);
			SerializationUtilities.writeCategoryToJSON(json, serviceDefinition);
			SerializationUtilities.writeAspectsToJSON(json, serviceDefinition);
			json.Add("sourceName", serviceDefinition.getSourceName());
			json.Add("sourceType", serviceDefinition.getSourceType().name());
			JObject inputJSON = toJSONMetadataRecursive(dataShapeProvider, serviceDefinition.getInputDataShape(), 0);
			json.Add(RelationshipTypes.QuararexRelationshipTypes.Inputs.name(), inputJSON);
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, serviceDefinition);
			if (dataShapeDefinition != null) {
				JObject outputJSON = toJSONMetadataRecursive(dataShapeProvider, dataShapeDefinition, 0);
				// These keys are added next to "fieldDefinitions" in the same object, so a result
				// shape that already produced any of them would make JObject.Add throw.
				outputJSON.Add("baseType", serviceDefinition.getResultType().getBaseType().name());
				outputJSON.Add("aspects", serviceDefinition.getResultType().getAspects().toJSON());
				if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING) {
					outputJSON.Add("name", serviceDefinition.getResultType().getName());
				} else {
					outputJSON.Add("name", "");
				}
				if (serviceDefinition.getResultType().getDataShapeName() != null) {
					outputJSON.Add("dataShape", serviceDefinition.getResultType().getDataShapeName());
				} else {
					outputJSON.Add("dataShape", "");
				}
				json.Add(RelationshipTypes.QuararexRelationshipTypes.Outputs.name(), outputJSON);
			}
			return json;
		}
		/// <summary>
		/// Service row for createMetadata. Inputs are always added as an InfoTable; the
		/// output-related keys are added only when the result shape resolves.
		/// </summary>
		public static ValueCollection toValueCollection(IDataShapeDefinitionProvider dataShapeProvider, ServiceDefinition serviceDefinition) {
			ValueCollection valueCollection = serviceDefinition.toValueCollection();
			valueCollection.Add(RelationshipTypes.QuararexRelationshipTypes.Inputs.name(), new InfoTablePrimitive(toInfoTableRecursive(dataShapeProvider, serviceDefinition.getInputDataShape(), 0)));
			DataShapeDefinition dataShapeDefinition = getDataShapeDefinition(dataShapeProvider, serviceDefinition);
			if (dataShapeDefinition != null) {
				valueCollection.Add("baseType", new StringPrimitive(serviceDefinition.getResultType().getBaseType().name()));
				valueCollection.Add("aspects", new InfoTablePrimitive(serviceDefinition.getResultType().getAspects().toInfoTable()));
				if (serviceDefinition.getResultType().getBaseType() != BaseTypes.NOTHING) {
					// Keyed "resultName" rather than "name", unlike the JSON and XML writers. The
					// NOTHING rule is the same: an empty string is written in place of the result
					// name.
					valueCollection.Add("resultName", new StringPrimitive(serviceDefinition.getResultType().getName()));
				} else {
					valueCollection.Add("resultName", new StringPrimitive(""));
				}
				if (serviceDefinition.getResultType().getDataShapeName() != null) {
					valueCollection.Add("dataShape", new StringPrimitive(serviceDefinition.getResultType().getDataShapeName()));
				} else {
					valueCollection.Add("dataShape", new StringPrimitive(""));
				}
				valueCollection.Add(RelationshipTypes.QuararexRelationshipTypes.Outputs.name(), new InfoTablePrimitive(toInfoTableRecursive(dataShapeProvider, dataShapeDefinition, 0)));
			}
			return valueCollection;
		}
		/// <summary>
		/// Builds a one-row table with name, description, baseType and ordinal columns, filled from
		/// the field's value collection.
		/// </summary>
		public static InfoTable createInfoTable(FieldDefinition fieldDefinition) {
			InfoTable infoTable = new InfoTable();
			infoTable.addField(new FieldDefinition("name", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("description", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("baseType", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("ordinal", BaseTypes.INTEGER));
			ValueCollection valueCollection = fieldDefinition.toValueCollection();
			infoTable.addRow(valueCollection);
			return infoTable;
		}
		/// <summary>
		/// Same columns as the single-field version, with one row for each field in the collection;
		/// an empty collection gives a table with columns but no rows.
		/// </summary>
		public static InfoTable createInfoTable(FieldDefinitionCollection fieldDefinitionCollection) {
			InfoTable infoTable = new InfoTable();
			infoTable.addField(new FieldDefinition("name", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("description", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("baseType", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("ordinal", BaseTypes.INTEGER));
			foreach (FieldDefinition field in fieldDefinitionCollection.Values) {
				ValueCollection valueCollection = field.toValueCollection();
				infoTable.addRow(valueCollection);
			}
			// Sorting on "ordinal" puts the rows in ordinal order instead of the collection's
			// iteration order.
			infoTable.sortRows(new com.quararex.types.data.sorters.GenericSorter("ordinal", true));
			return infoTable;
		}
		/// <summary>
		/// Returns a one-row table whose single JSON column "result" holds the whole thing
		/// description. Definitions marked local-only are skipped in all three sections, and each
		/// name must be unique within its section, because JObject.Add throws on a repeated key.
		/// </summary>
		public static InfoTable createJSONMetadata(IDataShapeDefinitionProvider dataShapeProvider, IEntityDefinition thingDefinition) {
			InfoTable infoTable = new InfoTable();
			infoTable.addField(new FieldDefinition("result", BaseTypes.JSON));
			JObject result = JSONUtilities.createJSON();
			result.Add("name", thingDefinition.getName());
			result.Add("description", thingDefinition.getDescription());
			// The type is always written as Thing and isSystemObject as false, whatever kind of
			// entity thingDefinition is.
			result.Add("type", com.quararex.relationships.RelationshipTypes.QuararexRelationshipTypes.Thing.name());
			result.Add("isSystemObject", false);
			JObject services = JSONUtilities.createJSON();
			JObject events = JSONUtilities.createJSON();
			JObject properties = JSONUtilities.createJSON();
			// The empty section objects are added before the loops fill them. Json.NET adopts a
			// token that has no parent instead of copying it, so entries added later still appear
			// under result.
			result.Add("serviceDefinitions", services);
			result.Add("eventDefinitions", events);
			result.Add("propertyDefinitions", properties);
			ThingShapeDefinition metadata = thingDefinition.getMetadata();
			foreach (ServiceDefinition serviceDefinition in metadata.getServiceDefinitions().Values) {
				if (!serviceDefinition.isLocalOnly()) {
					JObject serviceJSON = toJSONSimpleMetadata(dataShapeProvider, serviceDefinition);
					services.Add(serviceDefinition.getName(), serviceJSON);
				}
			}
			foreach (EventDefinition eventDefinition in metadata.getEventDefinitions().Values) {
				if (!eventDefinition.isLocalOnly()) {
					JObject eventJSON = toJSONSimpleMetadata(dataShapeProvider, eventDefinition);
					events.Add(eventDefinition.getName(), eventJSON);
				}
			}
			foreach (PropertyDefinition propertyDefinition in metadata.getPropertyDefinitions().Values) {
				if (!propertyDefinition.isLocalOnly()) {
					JObject propertyJSON = toJSONSimpleMetadata(dataShapeProvider, propertyDefinition);
					properties.Add(propertyDefinition.getName(), propertyJSON);
				}
			}
			ValueCollection valueCollection = new ValueCollection();
			valueCollection.Add("result", new JSONPrimitive(result));
			infoTable.addRow(valueCollection);
			return infoTable;
		}
		/// <summary>
		/// Builds the InfoTable form of an entity's metadata: one row with name, description and
		/// type, plus three nested tables of service, event and property rows. When externalOnly is
		/// true, local-only definitions are dropped; when it is false, all definitions are
		/// included.
		/// </summary>
		public static InfoTable createMetadata(IDataShapeDefinitionProvider dataShapeProvider, com.quararex.types.NamedObject entity, com.quararex.relationships.RelationshipTypes.QuararexRelationshipTypes entityType, ThingShapeDefinition metadata, bool externalOnly) {
			InfoTable infoTable = new InfoTable();
			infoTable.addField(new FieldDefinition("name", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("description", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("type", BaseTypes.STRING));
			infoTable.addField(new FieldDefinition("propertyDefinitions", BaseTypes.INFOTABLE));
			infoTable.addField(new FieldDefinition("serviceDefinitions", BaseTypes.INFOTABLE));
			infoTable.addField(new FieldDefinition("eventDefinitions", BaseTypes.INFOTABLE));
			ValueCollection valueCollection = new ValueCollection();
			valueCollection.Add("name", new StringPrimitive(entity.getName()));
			valueCollection.Add("description", new StringPrimitive(entity.getDescription()));
			valueCollection.Add("type", new StringPrimitive(entityType.name()));
			// The nested tables get their columns from each definition class's createInfoTable.
			// The rows added below come from the toValueCollection overloads, so their keys are
			// expected to match those columns.
			InfoTable services = ServiceDefinition.createInfoTable();
			InfoTable events = EventDefinition.createInfoTable();
			InfoTable properties = PropertyDefinition.createInfoTable();
			valueCollection.Add("serviceDefinitions", new InfoTablePrimitive(services));
			valueCollection.Add("eventDefinitions", new InfoTablePrimitive(events));
			valueCollection.Add("propertyDefinitions", new InfoTablePrimitive(properties));
			foreach (ServiceDefinition serviceDefinition in metadata.getServiceDefinitions().Values) {
				// The same filter is repeated for events and properties; only the externalOnly
				// branch checks isLocalOnly.
				if (externalOnly) {
					if (!serviceDefinition.isLocalOnly()) {
						services.addRow(toValueCollection(dataShapeProvider, serviceDefinition));
					}
				} else {
					services.addRow(toValueCollection(dataShapeProvider, serviceDefinition));
				}
			}
			foreach (EventDefinition eventDefinition in metadata.getEventDefinitions().Values) {
				if (externalOnly) {
					if (!eventDefinition.isLocalOnly()) {
						events.addRow(toValueCollection(dataShapeProvider, eventDefinition));
					}
				} else {
					events.addRow(toValueCollection(dataShapeProvider, eventDefinition));
				}
			}
			foreach (PropertyDefinition propertyDefinition in metadata.getPropertyDefinitions().Values) {
				if (externalOnly) {
					if (!propertyDefinition.isLocalOnly()) {
						properties.addRow(toValueCollection(dataShapeProvider, propertyDefinition));
					}
				} else {
					properties.addRow(toValueCollection(dataShapeProvider, propertyDefinition));
				}
			}
			infoTable.addRow(valueCollection);
			return infoTable;
		}
	}
}
