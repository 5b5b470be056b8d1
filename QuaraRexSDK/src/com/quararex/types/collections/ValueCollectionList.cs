using System;
using System.Collections;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types.primitives;

namespace com.quararex.types.collections
{
    public class ValueCollectionList : System.Collections.Generic.List<ValueCollection>
    {

        public static readonly string ROW_ELEMENT_NAME = "Row";


        /// <summary>
        /// -1 means the cursor is before any row. It is not adjusted when rows are added or
        /// removed, so it can fall out of range, and currentRow then returns null.
        /// </summary>
        protected int _currentRow = -1;

        /// <summary>
        /// Same value as getRowCount.
        /// </summary>
        public int getLength()
        {
            return this.Count;
        }

        public int getRowCount()
        {
            return this.Count;
        }

        public ValueCollection currentRow()
        {
            if (_currentRow >= 0 && _currentRow < this.Count)
            {
                return this[_currentRow];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The cursor only advances from a valid position, so at -1 this returns null until
        /// moveToFirst is called. With 3 rows, moveToFirst then nextRow gives row 1, then row 2,
        /// then null.
        /// </summary>
        public ValueCollection nextRow()
        {
            if (_currentRow >= 0 && _currentRow < this.Count)
            {
                if (_currentRow + 1 < this.Count)
                {
                    _currentRow++;
                    return this[_currentRow];
                }
                else
                {
                    // At the last row the cursor stays put, so currentRow still returns that last
                    // row after this null.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing.
        /// </summary>
        public ValueCollection getRow(int index)
        {
            if (index >= 0 && index < this.Count)
            {
                return this[index];
            }
            else
            {
                return null;
            }
        }

        public ValueCollection getLastRow()
        {
            if (this.Count > 0)
            {
                return this[Count - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads from the first row, not the cursor row. Returns null when the list is empty.
        /// </summary>
        public IPrimitiveType getRowValue(string name)
        {
            ValueCollection firstRow = getFirstRow();

            if (firstRow != null)
            {
                return firstRow[name];
            }

            return null;
        }

        public ValueCollection getFirstRow()
        {
            if (this.Count > 0)
            {
                return this[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// On an empty list this resets the cursor to -1, so currentRow and nextRow both return
        /// null.
        /// </summary>
        public void moveToFirst()
        {
            if (Count > 0)
            {
                _currentRow = 0;
            }
            else
            {
                _currentRow = -1;
            }
        }

        public ValueCollection find(ValueCollection values)
        {
            ValueCollection result = null;

            IEnumerator vcEnum = this.GetEnumerator();
            while (vcEnum.MoveNext())
            {
                // Matching is decided by the argument's matches method, called with each row in
                // turn. The first row it accepts wins.
                if (values.matches((ValueCollection)vcEnum.Current))
                {
                    result = (ValueCollection)vcEnum.Current;

                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Only the listed columns are compared. A column missing or null on both sides counts as
        /// equal. With an empty columns array, the first row matches. Returns the first matching
        /// row in list order, or null.
        /// </summary>
        public ValueCollection find(ValueCollection values, String[] columns)
        {
            for (int i = 0; i < this.Count; i++)
            {
                ValueCollection vc = this[i];
                bool valid = true;

                for (int j = 0; j < columns.Length; j++)
                {
                    String column = columns[j];

                    IPrimitiveType myPrim = vc.getPrimitive(column);
                    IPrimitiveType compPrim = values.getPrimitive(column);

                    //If one of the primitives is null and the other isn't they don't match
                    //as soon as we compare the values, we'll know that they don't match
                    if (myPrim == null)
                    {
                        if (compPrim == null)
                        {
                            //Continue on to the next set of values otherwise we'll accidentally
                            //return true
                            continue;
                        }
                        else
                        {
                            valid = false;
                            break;
                        }
                    }
                    else //myPrim is not null, so compPrim must be non-null AND the values must be the same
                    {
                        if (compPrim == null)
                        {
                            valid = false;
                            break;
                        }

                        if (myPrim.CompareTo(compPrim) != 0) //They are both non-null, so just compare them
                        {
                            valid = false;
                            break;
                        }
                    }
                }

                // Stays true only if no column broke the loop.
                if (valid)
                {
                    return vc;
                }
            }

            return null;
        }

        /**
         * From a typed XML representation of
         * an infotable, load the table
         *
         * @param element
         * @param type
         * @return
         */
        public static ValueCollectionList fromXMLTyped(XmlElement element, DataShapeDefinition td)
        {
            ValueCollectionList result = new ValueCollectionList();

            //Changing to pull the rows by element name -- this will allow for results to be separated and still parsed correctly
            System.Collections.Generic.List<XmlElement> nodeList = XMLUtilities.getChildElementsByTagName(element, ROW_ELEMENT_NAME);

            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement rowElement = nodeList[i];

                ValueCollection vc = ValueCollection.fromXMLTyped(rowElement, td);

                result.Add(vc);
            }

            return result;
        }

        /**
     * From a JSON representation, generate a Value Collection list
     * @param jsonObject
     * @return
     */
        public static ValueCollectionList fromJSONTyped(JArray jsonArray, DataShapeDefinition td)
        {
            ValueCollectionList result = new ValueCollectionList();

            int length = jsonArray.Count;

            for (int j = 0; j < length; j++)
            {
                // The explicit cast throws InvalidCastException if an array element is not a JSON
                // object.
                JObject jsonObject = (JObject)jsonArray[j];

                ValueCollection vc = ValueCollection.fromJSONTyped(jsonObject, td);

                result.Add(vc);
            }

            return result;
        }

        public InfoTable convertToTypedInfoTable(DataShapeDefinition td)
        {
            InfoTable result = new InfoTable(td);
            result.setRows(this);

            return result;
        }

        /**
     * Emit a typed XML representation of the value collection list
     * over the document using the data shape definition supplied
     * and using the element name supplied
     *
     * @param doc
     * @param td
     * @param name
     * @return
     */
        public XmlElement toXMLTyped(XmlDocument doc, DataShapeDefinition td, String name)
        {
            XmlElement rows = doc.CreateElement(name);

            IEnumerator rowEnum = this.GetEnumerator();

            while (rowEnum.MoveNext())
            {
                ValueCollection vc = (ValueCollection)rowEnum.Current;

                // Each row element uses ROW_ELEMENT_NAME, whatever the outer name is, so
                // fromXMLTyped can find the rows again.
                XmlElement rowElement = vc.toXMLTyped(doc, td, ROW_ELEMENT_NAME);
                rows.AppendChild(rowElement);
            }

            return rows;
        }

        /**
     * Emit a typed JSON array object representation of the value collection list
     * using the data shape definition supplied
     *
     * @param td
     * @return
     */
        public JArray toJSONTyped(DataShapeDefinition td)
        {
            JArray array = JSONUtilities.createJSONArray();

            IEnumerator rowEnum = this.GetEnumerator();

            while (rowEnum.MoveNext())
            {
                ValueCollection vc = (ValueCollection)rowEnum.Current;

                JObject entryObject = vc.toJSONTyped(td);

                array.Add(entryObject);
            }

            return array;
        }

    }

}
