using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types.data.sorters
{

    /// <summary>
    /// Orders rows by one named field, ascending or descending, optionally ignoring case for string
    /// fields. resolveFields must run against the row shape before sorting, or every comparison
    /// returns 0.
    /// </summary>
    public class GenericSorter : ISort, IComparer<ValueCollection>
    {
        #region Constants

        public static readonly string ASCENDING_TOKEN = "ASC";
        public static readonly string DESCENDING_TOKEN = "DESC";
        public static readonly bool ASCENDING = true;
        public static readonly bool DESCENDING = false;

        #endregion

        #region Object State
        protected bool _isValidField = false;   //indicate whether the sort field is valid and in the shape
        protected string _fieldName = ""; //field name to sort on
        protected bool _isAscending = ASCENDING; //sets if sort order is ascending or descending
        /// <summary>
        /// Only used for string base types. The insensitive path lowercases both string values
        /// before comparing.
        /// </summary>
        protected bool _isCaseSensitive = true; //if toggled false, sort comparisons will be done with a case insensitive toggle set
        protected BaseTypes _baseType = BaseTypes.NOTHING;     //base type of the sort field, resolved from the shape
        #endregion

        #region Constructors
        public GenericSorter(string fieldName, bool isAscending)
        {
            _fieldName = fieldName;
            _isAscending = isAscending;
        }
        public GenericSorter(string fieldName, bool isAscending, bool isCaseSensitive)
        {
            _fieldName = fieldName;
            _isAscending = isAscending;
            _isCaseSensitive = isCaseSensitive;
        }
        /// <summary>
        /// Leaves an empty field name and ascending order. The field must be set and resolved
        /// before sorting.
        /// </summary>
        public GenericSorter() { }
        #endregion

        #region getFieldName
        /// <summary>
        /// returns the fieldName
        /// </summary>
        public string getFieldName()
        {
            return _fieldName;
        }
        #endregion

        #region setFieldName
        /// <summary>
        /// Sets the fieldName
        /// </summary>
        public void setFieldName(string value)
        {
            _fieldName = value;
        }
        #endregion

        #region isAscending
        /// <summary>
        /// returns the whether sort is ascending or descending
        /// </summary>
        public bool isAscending()
        {
            return _isAscending;
        }
        #endregion

        #region setAscending
        /// <summary>
        /// Sets Whether ascending or descending
        /// </summary>
        public void setAscending(bool value)
        {
            _isAscending = value;
        }
        #endregion

        #region resolveFields
        ///<summary>
        ///Resolves the field in the sorter with the fields in the given shape definition.
        ///</summary>
        public void resolveFields(DataShapeDefinition metadata)
        {
            FieldDefinition field = metadata.getFieldDefinition(_fieldName);
            // When the field is missing, the previous _baseType is kept, but Compare never reads
            // it because _isValidField is false.
            _isValidField = (field != null);
            if (field != null)
                _baseType = field.getBaseType();
        }

        #endregion

        #region Compare
        ///<summary>
        ///Compares rows based on the fields in the sorter.
        ///NOTE: this method assumes the filter has already been resolved against the FieldDefinitionCollection.
        ///</summary>
        public int Compare(ValueCollection r1, ValueCollection r2)
        {
            // An unresolved or unknown field makes every pair compare equal, so this sorter then
            // imposes no order.
            if (!_isValidField)
                return 0;

            IPrimitiveType item1 = r1.getPrimitive(_fieldName);
            IPrimitiveType item2 = r2.getPrimitive(_fieldName);

            // A missing value counts as the smallest. It sorts first when ascending and last when
            // descending.
            if (item1 == null && item2 == null)
                return 0;
            else if (item1 == null)
            {
                if (!_isAscending) 
                    return 1;
                else
                    return -1;
            }
            else if (item2 == null)
            {
                if (!_isAscending) 
                    return -1;
                else
                    return 1;
            }

            // Case sensitivity only matters when the resolved base type is a string type. Every
            // other type uses the primitive's own comparison.
            if (BaseTypes.isStringBaseType(_baseType))
            {
                if (_isCaseSensitive)
                    return (_isAscending ? 1 : -1) * item1.CompareTo(item2.getValue());
                else
                    return (_isAscending ? 1 : -1) * item1.getStringValue().ToLower().CompareTo(item2.getStringValue().ToLower());
            }

            return (_isAscending ? 1 : -1) * item1.CompareTo(item2.getValue());
        }
        #endregion
    }
}
