/*
 * Holds tabular data as a list of rows, each a ValueCollection keyed by field name, described by a
 * DataShapeDefinition that typed parsing and serialization depend on. Rows can be added, looked
 * up, filtered, deleted, sorted and trimmed, either in place or into a new table that starts from
 * cloneStructure, which copies only the shape. Filters and sorters get resolveFields called with
 * the shape before any row is evaluated. The capitalized methods that take a JObject parse it into
 * typed values against the shape, then hand off to the lowercase method of the same purpose. The
 * row list also carries a cursor that setRows resets through moveToFirst.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using XMLUtilities = com.quararex.common.utils.XMLUtilities;
using JSONUtilities = com.quararex.common.utils.JSONUtilities;
using NetworkBinaryReader = com.quararex.common.utils.NetworkBinaryReader;
using NetworkBinaryWriter = com.quararex.common.utils.NetworkBinaryWriter;
using com.quararex.metadata;
using com.quararex.types.primitives;
using com.quararex.types.collections;
using com.quararex.types.data.filters;
using com.quararex.types.data.sorters;
using com.quararex.types.data.util;
using com.quararex.relationships;

using Newtonsoft.Json.Linq;

namespace com.quararex.types
{
    public class InfoTable : ICloneable
    {
        /// <summary>
        /// Element name for the row container in XML, used both when writing and when looking up
        /// the child on read, here and in ConfigurationTable.
        /// </summary>
        public static readonly string ROWS_ELEMENT_NAME = "Rows";

        /// <summary>
        /// Both start empty, so a default-constructed table has no fields and no rows, and the
        /// readers fall back to these when their input lacks a part.
        /// </summary>
        protected ValueCollectionList _rows = new ValueCollectionList();
        protected DataShapeDefinition _dataShape = new DataShapeDefinition();

        //constructors
        public InfoTable()
        {
        }

        /// <summary>
        /// Stores the given shape object itself, so changes made through the caller's reference are
        /// seen by this table.
        /// </summary>
        public InfoTable(DataShapeDefinition fields)
        {
            _dataShape = fields;
        }

        //methods
        public DataShapeDefinition getDataShape()
        {
            return _dataShape;
        }

        public void setDataShape(DataShapeDefinition fields)
        {
            _dataShape = fields;
        }

        public int getFieldCount()
        {
            return this._dataShape.getFields().Count;
        }

        public ValueCollectionList getRows()
        {
            return _rows;
        }

        public void setRows(ValueCollectionList rows)
        {
            // The list is stored as given, then its cursor is moved back to the first row.
            _rows = rows;
            moveToFirst();
        }

        /// <summary>
        /// An index outside 0 to Count - 1 is ignored without error, so this replaces existing rows
        /// but never appends.
        /// </summary>
        public void setRow(int index, ValueCollection row)
        {
            if ((index < _rows.Count) && (index >= 0))
            {
                _rows[index] = row;
            }
        }

        /// <summary>
        /// Tests fields, not rows: a table with a shape and zero rows is not empty, while one whose
        /// shape has no fields is, whatever rows it holds.
        /// </summary>
        public bool isEmpty()
        {
            return (this._dataShape.getFields().Count == 0);
        }

        // Manipulation Methods
        public int addField(FieldDefinition field)
        {
            this._dataShape.addFieldDefinition(field);
            // Returns the field count after adding, not the new field's position.
            return this._dataShape.getFields().Count;
        }

        /// <summary>
        /// Rows are not checked against the shape; the return value is the row count after adding.
        /// </summary>
        public int addRow(ValueCollection row)
        {
            _rows.Add(row);
            return _rows.Count;
        }

        //*************UPDATED NON-TYPED HELPER METHODS WITH TYPED METHODS*************

        public int addRowsFrom(InfoTable table, bool clone)
        {

            // With clone false, the same row objects end up in both tables. The result is this
            // table's total row count, not the number added: 3 rows plus 2 from table gives 5.
            foreach (ValueCollection row in table.getRows())
            {
                if (clone)
                {
                    _rows.Add(row.clone());
                }
                else
                {
                    _rows.Add(row);
                }
            }
            return _rows.Count;
        }

        public void AddField(JObject jsonObject)
        {
            FieldDefinition field = new FieldDefinition();
            try
            {
                field = FieldDefinition.fromJSON(jsonObject);
            }
            catch (System.Exception e)
            {
                // On failure a new Exception carrying only the original message is thrown, so the
                // original exception type and stack trace are not kept.
                throw new System.Exception("Unable To Convert To Field Definition: " + e.Message);
            }
            this._dataShape.addFieldDefinition(field);
        }

        public void AddRow(JObject jsonObject)
        {
            ValueCollection row = new ValueCollection();
            try
            {
                row = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Unable To Convert To Value Collection: " + e.Message);
            }
            // The row is appended only after parsing has succeeded.
            _rows.Add(row);
        }

        public void removeRow(int row)
        {
            _rows.RemoveAt(row);
        }

        /// <summary>
        /// The capitalized remove methods are aliases that delegate to the lowercase ones.
        /// </summary>
        public void RemoveRow(int row)
        {
            removeRow(row);
        }

        public void RemoveAllRows()
        {
            removeAllRows();
        }

        public void removeAllRows()
        {
            _rows.Clear();
        }

        public void RemoveField(string field)
        {
            // Only the shape's field map changes; values stored under that name remain in existing
            // rows.
            this.getDataShape().getFields().Remove(field);
        }

        public ValueCollection Find(JObject jsonObject)
        {
            ValueCollection values = new ValueCollection();
            // The try covers the lookup as well as the parse, so a failure inside find is also
            // reported as a conversion failure.
            try
            {
                values = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                return find(values);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        public ValueCollection find(ValueCollection values, string[] columns)
        {
            return this._rows.find(values, columns);
        }

        /// <summary>
        /// Builds an AND of equality conditions, one for each shape field whose parsed value is not
        /// null, and copies the matching rows into a new table; example: {"a": 1} against fields a
        /// and b keeps clones of the rows whose a equals 1, with b unchecked.
        /// </summary>
        public InfoTable FilterToNewTable(JObject jsonObject)
        {
            ValueCollection values = new ValueCollection();
            try
            {
                values = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                AndFilterCollection filters = new AndFilterCollection();
                foreach (FieldDefinition field in this._dataShape.getFields().Values)
                {
                    if (values.getPrimitive(field.getName()) != null)
                    {
                        filters.addFilter(new RangeFilter(field.getName(), (int)Comparators.RangeComparators.equals, values.getValue(field.getName())));
                    }
                }
                return filterRowsToNewTable(filters);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        /// <summary>
        /// Uses the same conditions as FilterToNewTable, but drops non-matching rows from this
        /// table instead of copying.
        /// </summary>
        public void Filter(JObject jsonObject)
        {
            ValueCollection values = new ValueCollection();
            try
            {
                values = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                filter(values);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the number of rows removed, widened to double.
        /// </summary>
        public double Delete(JObject jsonObject)
        {
            ValueCollection values = new ValueCollection();
            try
            {
                values = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                return delete(values);
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        public void Sort(JObject jsonObject)
        {
            SortCollection sorters = new SortCollection();
            // The sort field comes from name; ascending is optional and defaults to true.
            string fieldName = jsonObject["name"].Value<string>();
            bool isAscending = true;
            JToken ascendingSortObject;
            if (jsonObject.TryGetValue("ascending", out ascendingSortObject))
            {
                // Convert.ChangeType accepts any convertible JSON value, so the string "false" and
                // the number 0 both give a descending sort.
                isAscending = Convert.ToBoolean(((System.Convert.ChangeType(((JValue)ascendingSortObject).Value, typeof(bool)))));
            }
            sorters.addSort(new GenericSorter(fieldName, isAscending));
            sortRows(sorters);
        }

        /// <summary>
        /// Same count as getRowCount, returned as a double.
        /// </summary>
        public double RowCount()
        {
            return _rows.getRowCount();
        }

        public int getRowCount()
        {
            return _rows.getRowCount();
        }

        public int getLength()
        {
            return _rows.getLength();
        }

        public bool hasField(string name)
        {
            return _dataShape.hasField(name);
        }

        public FieldDefinition getField(string name)
        {
            return _dataShape.getFieldDefinition(name);
        }

        public ValueCollection currentRow()
        {
            return _rows.currentRow();
        }

        public ValueCollection nextRow()
        {
            return _rows.nextRow();
        }

        public ValueCollection getRow(int index)
        {
            return _rows.getRow(index);
        }

        public ValueCollection getLastRow()
        {
            return _rows.getLastRow();
        }

        public IPrimitiveType getRowValue(string name)
        {
            return _rows.getRowValue(name);
        }

        /// <summary>
        /// Returns the value under whichever key the first row enumerates first, or null when there
        /// is no first row or it is empty; the loop reads a single entry and then breaks.
        /// </summary>
        public object getReturnValue()
        {
            object ret = null;
            ValueCollection row = getFirstRow();
            if (row != null && !row.isEmpty())
            {
                foreach (string name in row.Keys)
                {
                    ret = row.getPrimitive(name).getValue();
                    break;
                }
            }
            return ret;
        }

        public ValueCollection getFirstRow()
        {
            return this._rows.getFirstRow();
        }

        public void moveToFirst()
        {
            _rows.moveToFirst();
        }

        public ValueCollection find(ValueCollection values)
        {
            return _rows.find(values);
        }

        public ValueCollection find(IFilter filter)
        {
            // Rows are tested in list order and the first match is returned, or null when none
            // match.
            filter.resolveFields(getDataShape());
            foreach (ValueCollection row in _rows)
            {
                if (filter.evaluateFilter(row))
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Filters the rows to only to rows which match the values passed in. All non-null values are
        /// considered as part of the filter.
        /// </summary>
        /// <param name="values">value row to match, only non-null values are checked</param>
        public void filter(ValueCollection values)
        {
            AndFilterCollection filters = new AndFilterCollection();
            foreach (FieldDefinition field in this._dataShape.getFields().Values)
            {
                // Only shape fields are checked, so entries in values under other names are
                // ignored, and a field whose value is null adds no condition.
                if (values.getPrimitive(field.getName()) != null)
                {
                    filters.addFilter(new RangeFilter(field.getName(), (int) Comparators.RangeComparators.equals, values.getValue(field.getName())));
                }
            }
            filterRows(filters);
        }

        /// <summary>
        /// Builds the same equality conditions as filter, but removes the matching rows instead of
        /// keeping them and returns how many were removed.
        /// </summary>
        public int delete(ValueCollection values)
        {
            AndFilterCollection filters = new AndFilterCollection();
            foreach (FieldDefinition field in this._dataShape.getFields().Values)
            {
                if (values.getPrimitive(field.getName()) != null)
                {
                    filters.addFilter(new RangeFilter(field.getName(), (int) Comparators.RangeComparators.equals, values.getValue(field.getName())));
                }
            }
            return delete(filters);
        }

        public int delete(IFilter filter)
        {
            // Matches are gathered first and removed in a second pass, so _rows is not changed
            // while the foreach is enumerating it.
            List<ValueCollection> rowsToRemove = new List<ValueCollection>();
            filter.resolveFields(getDataShape());
            foreach (ValueCollection row in _rows)
            {
                if (filter.evaluateFilter(row))
                {
                    rowsToRemove.Add(row);
                }
            }
            foreach (ValueCollection row in rowsToRemove)
            {
                _rows.Remove(row);
            }
            return rowsToRemove.Count;
        }

        public void filterRows(IFilter filters)
        {
            filters.resolveFields(_dataShape);
            // Survivors go into a new list that is assigned straight to _rows, bypassing setRows,
            // so moveToFirst is not called; kept rows are the same objects.
            ValueCollectionList rows = new ValueCollectionList();
            foreach (ValueCollection row in _rows)
            {
                if (filters.evaluateFilter(row))
                {
                    rows.Add(row);
                }
            }
            _rows = rows;
        }

        /// <summary>
        /// Sorts in place on a single field; the one-argument overload sorts ascending.
        /// </summary>
        public void quickSort(string fieldName, bool isAscending)
        {
            ISort sorters = new GenericSorter(fieldName, isAscending);
            sorters.resolveFields(this._dataShape);
            _rows.Sort(sorters);
        }

        public void quickSort(string fieldName)
        {
            quickSort(fieldName, true);
        }

        public void sortRows(ISort sorters)
        {
            sorters.resolveFields(this._dataShape);
            this._rows.Sort(sorters);
        }

        public void topN(int maxItems)
        {
            // Only shortens: with 10 rows, topN(3) keeps rows 0 to 2, while topN(20) leaves all 10
            // rows in place.
            if (maxItems <= getRowCount())
            {
                ValueCollectionList rows = new ValueCollectionList();
                rows.AddRange(_rows.GetRange(0, maxItems));
                _rows = rows;
            }
        }

        /// <summary>
        /// Starts from this class's cloneStructure, so the result is a plain InfoTable holding a
        /// cloned shape and row.Clone() of every row, cast back to ValueCollection.
        /// </summary>
        public object Clone()
        {
            InfoTable clone = cloneStructure();
            foreach (ValueCollection row in _rows)
            {
                clone.addRow((ValueCollection)row.Clone());
            }
            return clone;
        }

        public InfoTable CloneStructure()
        {
            return cloneStructure();
        }

        /// <summary>
        /// This is like Clone, except for the fact that it clones a single row).
        /// </summary>
        public InfoTable CopyValues(int rowNumber)
        {
            InfoTable clone = cloneStructure();
            // A row number outside the row range yields a table that has the shape and no rows.
            if (rowNumber >= 0 && rowNumber < this.getRowCount())
            {
                clone.addRow(this.getRow(rowNumber).clone());
            }
            return clone;
        }

        /// <summary>
        /// Copies the shape through its clone and adds no rows; the copy, filter, sort and top-N
        /// methods all build on this.
        /// </summary>
        public InfoTable cloneStructure()
        {
            InfoTable clone = new InfoTable();
            clone.setDataShape(getDataShape().clone());
            return clone;
        }

        public InfoTable filterRowsToNewTable(IFilter filters)
	    {
		    InfoTable clone = cloneStructure();

		    // The filter is resolved against the clone's shape, which is a copy of this table's
		    // shape.
		    filters.resolveFields(clone.getDataShape());

		    foreach (ValueCollection row in _rows)
		    {
			    if (filters.evaluateFilter(row))
			    {
				    clone.addRow(row.clone());
			    }
		    }

		    return clone;
	    }

        /// <summary>
        /// Clones every row first and sorts only the copy, so this table keeps its row order.
        /// </summary>
        public InfoTable sortRowsToNewTable(ISort sorters)
	    {
		    InfoTable clone = cloneStructure();

		    foreach (ValueCollection row in _rows)
		    {
			    clone.addRow(row.clone());
		    }

		    sorters.resolveFields(clone.getDataShape());
		    clone.sortRows(sorters);

		    return clone;
	    }

        public InfoTable topNToNewTable(int maxItems)
	    {
		    InfoTable clone = cloneStructure();
		    // maxItems is clamped to the row count: with 5 rows, 8 becomes 5; a zero or negative
		    // value means the loop never runs and a table with no rows is returned.
		    if (maxItems > getRowCount())
		    {
			    maxItems = getRowCount();
            }

		    for (int i = 0; i < maxItems; i++)
		    {
			    ValueCollection row = _rows[i];
			    clone.addRow(row.clone());
		    }

		    return clone;
	    }

	    //*************Serialization*************
	    public byte[] toByteArray()
	    {
		    // Writes the binary form into memory through writeToStream and returns the bytes.
		    MemoryStream stream = new MemoryStream();
		    writeToStream(stream);
		    return stream.ToArray();
	    }

	    public static void toBinary(Stream dos, InfoTable table)
	    {
            DataShapeDefinition dataShape = table.getDataShape();
            // Fields are ordered by ordinal, and this one list is used both for the shape header
            // and for every row, so fromBinary can decode the rows with the field list it reads
            // first.
            List<FieldDefinition> fields = dataShape.getFields().getOrderedFieldsByOrdinal();

            // write out a DataShapeDefinition
            DataShapeSerializer.toBinaryAsFields(dos, fields);

		    NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);

		    foreach (ValueCollection row in table.getRows())
		    {
			    // First write a 1 byte flag that indicates whether or
			    // not we have a row next
			    writer.Write((byte)1);
			    // write out the ValueCollection serialized
			    ValueCollectionSerializer.toBinary(dos, row, fields);
		    }
		    // Layout: the field list, then for each row a byte 1 followed by the row, then a byte
		    // 0; a table with no rows writes the fields and a single 0.
		    writer.Write((byte)0);
		    writer.Flush();
	    }

	    public static InfoTable fromBinary(byte[] bytes)
	    {
		    MemoryStream @is = new MemoryStream(bytes);
		    return fromBinary(@is);
	    }

	    public static InfoTable fromBinary(Stream dataStream)
	    {
		    InfoTable dataTable = new InfoTable();

		    // read in the DataShapeDefiniton
		    List<FieldDefinition> fields = DataShapeSerializer.fromBinaryAsFields(dataStream);
		    // The shape is rebuilt from the same ordered field list that is then used to decode
		    // every row.
		    dataTable.setDataShape(DataShapeSerializer.fromFields(fields));

		    // read in the rows
		    NetworkBinaryReader reader = new NetworkBinaryReader(dataStream);

		    byte bRowFlagByte = reader.ReadByte();
		    // Reading stops at the first 0 flag; any nonzero byte means another row follows.
		    while (bRowFlagByte != 0)
		    {
			    ValueCollection row = ValueCollectionSerializer.fromBinary(dataStream, fields);
			    dataTable.addRow(row);
                bRowFlagByte = reader.ReadByte();
            }
		    return dataTable;
	    }

	    public bool isType(BaseTypes type)
	    {
		    // True only when the shape has exactly one field and its base type equals type, so a
		    // table with two fields is never reported as XML or JSON.
		    if (this.getFieldCount() == 1)
		    {
			    foreach (FieldDefinition field in this.getDataShape().getFields().Values)
			    {
				    if (field.getBaseType() == type)
				    {
					    return true;
				    }
			    }
		    }
		    return false;
	    }

	    public bool isXML()
	    {
		    return (isType(BaseTypes.XML));
	    }

	    public bool isJSON()
	    {
            return (isType(BaseTypes.JSON));
	    }

	    /// <summary>
	    /// Returns the single field's value in row 0, cast to JObject; the loop returns on its
	    /// first field, and null comes back when the table is not a one-field JSON table or has no
	    /// rows.
	    /// </summary>
	    public JObject getJSON()
	    {
		    if (isJSON())
		    {
			    if (this.getRowCount() > 0)
			    {
				    foreach (FieldDefinition field in this.getDataShape().getFields().Values)
				    {
					    return (JObject)this.getRow(0).getValue(field.getName());
				    }
			    }
		    }
		    return null;
	    }

	    /// <summary>
	    /// Same as getJSON, but for a single XML field, with the row 0 value cast to XmlDocument.
	    /// </summary>
	    public XmlDocument getXML()
	    {
		    if (isXML())
		    {
			    if (this.getRowCount() > 0)
			    {
				    foreach (FieldDefinition field in this.getDataShape().getFields().Values)
				    {
					    return (XmlDocument)this.getRow(0).getValue(field.getName());
				    }
			    }
		    }
		    return null;
	    }

	    /// <summary>
	    /// Stream aliases for fromBinary and toBinary.
	    /// </summary>
	    public static InfoTable readFromStream(Stream dis)
	    {
		    return fromBinary(dis);
	    }

        public void writeToStream(Stream dos)
	    {
		    toBinary(dos, this);
	    }

	    //*************XML*************
	    public static InfoTable fromXML(XmlElement element)
	    {
            // The shape is read before the rows because they are parsed as typed values against
            // it; a missing DataShape child keeps the empty initial shape.
            InfoTable infoTable = new InfoTable();

		    // now get the DataShape
		    XmlElement ds = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
		    if (ds != null)
		    {
			    infoTable.setDataShape(DataShapeDefinition.fromXML(ds));
		    }

		    // now get Rows
		    XmlElement rows = XMLUtilities.getChildElementByTagName(element, InfoTable.ROWS_ELEMENT_NAME);
		    ValueCollectionList rowsVal = new ValueCollectionList();
		    // A missing Rows element gives an empty list, and setRows resets the cursor in either
		    // case.
		    if (rows != null)
		    {
                rowsVal = ValueCollectionList.fromXMLTyped(rows, infoTable.getDataShape());
		    }
            infoTable.setRows(rowsVal);


            return infoTable;
	    }

	    public XmlElement toXML(XmlDocument doc, string name)
	    {
		    // The Rows element is appended even when the table has no rows.
		    XmlElement result = doc.CreateElement(name);

		    // serialize out the DataShape
		    XmlElement dataShape = getDataShape().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
		    result.AppendChild(dataShape);

		    // serialize out the rows if we have any
		    XmlElement rows = getRows().toXMLTyped(doc, getDataShape(), InfoTable.ROWS_ELEMENT_NAME);
		    result.AppendChild(rows);

		    return result;
	    }

	    //*************JSON*************
	    public static InfoTable fromJSON(JObject jsonObject)
	    {
		    InfoTable infoTable = new InfoTable();

            // The shape is read before the rows because the row parser types values with it.
            DataShapeDefinition dataShape = DataShapeDefinition.fromJSON((JObject)jsonObject.GetValue("dataShape"));
            infoTable.setDataShape(dataShape);

		    JArray rows = (JArray)jsonObject.GetValue("rows");
            // Without a rows array, the table keeps its initial empty row list.
            if (rows != null)
            {
                infoTable.setRows(ValueCollectionList.fromJSONTyped(rows, infoTable.getDataShape()));
            }
            return infoTable;
	    }

	    /// <summary>
	    /// An empty rows array is written when there are no rows, so the key is present in every
	    /// output.
	    /// </summary>
	    public JObject toJSON()
	    {
		    JObject jsonObject = JSONUtilities.createJSON();

		    jsonObject.Add("dataShape", this.getDataShape().toJSON());

		    // serialize out the rows if we have any
		    if (getRowCount() > 0)
		    {
			    JArray jsonRows = getRows().toJSONTyped(this.getDataShape());
			    jsonObject.Add("rows", jsonRows);
		    }
		    else
		    {
			    JArray empty = new JArray();
			    jsonObject.Add("rows", empty);
		    }

		    return jsonObject;
	    }

        /// <summary>
        /// Preview form: the first rows, at most three, then the last rows in reverse order, at
        /// most three and never a row already written.
        /// </summary>
        public JObject toJSONSubset()
        {
            JObject jsonObject = JSONUtilities.createJSON();

            jsonObject.Add("dataShape", this.getDataShape().toJSON());
            // serialize out the rows if we have any
            int rc = getRowCount();

            if (rc > 0)
            {
                JArray jsonRows = JSONUtilities.createJSONArray();

                int limit = Math.Min(rc, 3);
                for (int i = 0; i < limit; i++)
                {
                    ValueCollection vc = getRow(i);
                    JObject vcInTypedJSON = vc.toJSONTyped(this.getDataShape());
                    jsonRows.Add(vcInTypedJSON);

                }
                if (rc > 3) // try to add the last 3 rows
                {
                    // Examples: 2 rows give 0, 1; 5 rows give 0, 1, 2, then limit2 = 2 and rows 4,
                    // 3; 10 rows give 0, 1, 2, 9, 8, 7.
                    int limit2 = Math.Min(rc - 3, 3); // if we actually have 4-6 rows, don't duplicate rows
                    for (int i = rc - 1; i >= rc - limit2; i--)
                    {
                        ValueCollection vc = getRow(i);
                        JObject vcInTypedJSON = vc.toJSONTyped(this.getDataShape());
                        jsonRows.Add(vcInTypedJSON);
                    }
                }


                jsonObject.Add("rows", jsonRows);
            }
            else
            {
                JArray empty = new JArray();
                jsonObject.Add("rows", empty);
            }

            return jsonObject;
        }

        /// <summary>
        /// Maps the array's element type to a base type. If it maps to anything but NOTHING, builds
        /// a one-field table with the field value and one row per element; otherwise returns null.
        /// </summary>
        public static InfoTable fromArray(Array array)
        {
            InfoTable it = null;
            try
            {
                DataShapeDefinition ds = new DataShapeDefinition();
                Type type = array.GetType().GetElementType();
                BaseTypes datatype = BaseTypes.fromDotNetType(type);
                if (datatype.code() != BaseTypes.NOTHING.code())
                {
                    ds.addFieldDefinition(new FieldDefinition("value", "", datatype));
                    it = new InfoTable(ds);
                    for (int i = 0; i < array.Length; i++)
                    {
                        ValueCollection vc = new ValueCollection();
                        // Each element is converted to a primitive of the mapped type, so two
                        // elements give two rows, each holding one entry under "value".
                        IPrimitiveType ipt = BaseTypes.ConvertToPrimitive(array.GetValue(i), datatype);
                        vc.Add("value", ipt);
                        it.addRow(vc);
                    }
                }
            }
            catch
            {
                throw;
            }
            return it;
        }

    }
}
