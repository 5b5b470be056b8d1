/*
 * A name-keyed dictionary that also carries its own name and description. It offers a sorted list
 * of keys, a name-sorted InfoTable of names and descriptions, and a name-sorted list of values.
 * The InfoTable and the ordered list cast every value to INamedObject, so any other T throws
 * InvalidCastException there.
 */
using System;
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.data.sorters;
using com.quararex.types.primitives;

namespace com.quararex.types.collections
{
    public class NamedObjectCollection<T> : Dictionary<string, T>
    {
        protected string _name;
        protected string _description;

        /// <summary>
        /// With no arguments, the name and description both default to empty strings.
        /// </summary>
        public NamedObjectCollection()
            : this("", "")
        {
        }

        public NamedObjectCollection(string name, string description)
        {
            _name = name;
            _description = description;
        }

        public string getName()
        {
            return _name;
        }

        public void setName(string value)
        {
            _name = value;
        }

        public string getDescription()
        {
            return _description;
        }

        public void setDescription(string value)
        {
            _description = value;
        }

        public bool containsEntity(string name)
        {
            return ContainsKey(name);
        }

        public void removeEntity(string name)
        {
            // Removing an absent name does nothing.
            if (ContainsKey(name))
            {
                Remove(name);
            }
        }

        public List<string> getNames()
        {
            List<string> names = new List<string>();

            foreach (string key in Keys)
            {
                names.Add(key);
            }

            // Uses the default string comparer, so the order is case- and culture-sensitive,
            // unlike getOrderedList.
            names.Sort();

            return names;
        }

        public InfoTable getNamesAsInfoTable()
        {
            return getNamesAsInfoTable(int.MaxValue);
        }

        /// <summary>
        /// Rows are taken in dictionary enumeration order and sorted only afterwards, so with
        /// maxItems 2 and five entries, which two names appear depends on enumeration order, not on
        /// alphabetical order. The check runs after the add, so a maxItems of 0 still yields one
        /// row.
        /// </summary>
        public InfoTable getNamesAsInfoTable(int maxItems)
        {
            InfoTable theTable = new InfoTable();
            theTable.getDataShape().addFieldDefinition(new FieldDefinition("name", BaseTypes.STRING));
            theTable.getDataShape().addFieldDefinition(new FieldDefinition("description", BaseTypes.STRING));

            int itemCount = 0;

            foreach (T entry in Values)
            {
                INamedObject namedObject = (INamedObject)(object)entry;

                com.quararex.types.collections.ValueCollection row = new com.quararex.types.collections.ValueCollection();
                row.Add("name", new StringPrimitive(namedObject.getName()));
                row.Add("description", new StringPrimitive(namedObject.getDescription()));
                theTable.addRow(row);

                itemCount++;
                if (itemCount >= maxItems)
                {
                    break;
                }
            }

            // Sorts the rows ascending on the "name" field after they are all added.
            ISort sorter = new GenericSorter("name", GenericSorter.ASCENDING, false);
            theTable.sortRows(sorter);

            return theTable;
        }

        public List<T> getOrderedList()
        {
            // Capacity is preset to Count, since every value is copied.
            List<T> orderedList = new List<T>(Count);

            foreach (T entry in Values)
            {
                orderedList.Add(entry);
            }

            orderedList.Sort(new OrderedListComparer<T>());

            return orderedList;
        }

        private class OrderedListComparer<J> : Comparer<J>
        {
            public override int Compare(J entry1, J entry2)
            {
                // Both names are lowercased before comparing, so "alpha" sorts before "Beta". A
                // null name throws NullReferenceException.
                string name1 = ((INamedObject)(object)entry1).getName().ToLower();
                string name2 = ((INamedObject)(object)entry2).getName().ToLower();
                return name1.CompareTo(name2);
            }
        }
    }
}
