/*
 * Combines several sorters into one row comparer. Rows are compared by each added sorter in the
 * order they were added, and the first non-zero result decides, so later sorters only break ties.
 * resolveFields must run before sorting so each sorter can look up its field in the shape.
 */
using System.Collections.Generic;
using com.quararex.types.collections;
using com.quararex.metadata;

namespace com.quararex.types.data.sorters
{
    public class SortCollection : ISort, IComparer<ValueCollection>
    {
        
        private List<ISort> sorters = new List<ISort>();

        public SortCollection()
        {
        }
	
        public void addSort(ISort sort)
        {
            this.sorters.Add(sort);
        }

        public void clearSorts()
        {
            this.sorters.Clear();
        }

        public List<ISort> getSorters()
        {
            return this.sorters;
        }

        public void resolveFields(DataShapeDefinition fields)
        {
            foreach (ISort sorter in this.sorters)
            {
                sorter.resolveFields(fields);
            }
        }

        /// <summary>
        /// With no sorters this returns 0. For example, with sorters on name then age, two rows
        /// with equal names are ordered by age.
        /// </summary>
        public int Compare(ValueCollection row1, ValueCollection row2)
        {
            int result = 0;
            foreach (ISort sorter in this.sorters)
            {
                result = sorter.Compare(row1, row2);
                if (result != 0)
                    break;
            }

            return result;
        }

        /// <summary>
        /// These members satisfy ISort only. The collection has no single field or direction, so
        /// the getters return fixed values and the setters ignore their input.
        /// </summary>
        public string getFieldName()
        {
            return null;
        }

        public bool isAscending()
        {
            return false;
        }

        public void setAscending(bool value)
        {
        }

        public void setFieldName(string value)
        {
        }
    }
}
