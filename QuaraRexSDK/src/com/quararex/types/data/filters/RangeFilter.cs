using System;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types.data.filters
{
    /// <summary>
    /// Keeps rows whose named field compares to a match value in the way one of the mode constants
    /// gives. A row fails until resolveFields has found the field in the data shape.
    /// </summary>
    public class RangeFilter : IFilter
    {
        #region CONSTANTS
        ///<summary>
        /// RangeFilter comparison constant used to determine if a value is less than or equals to a given range value. 
        ///</summary>
        public const int LESSTHANOREQUALS = 0x00000002;
        ///<summary>
        /// RangeFilter comparison constant used to determine if a value is less than a given range value. 
        ///</summary>
        public const int LESSTHAN = 0x00000001;
        ///<summary>
        /// RangeFilter comparison constant used to determine if a value is equal to a given range value. 
        ///</summary>
        public const int EQUALS = 0x00000000;
        ///<summary>
        /// RangeFilter comparison constant used to determine if a value is greater than to a given range value. 
        ///</summary>
        public const int GREATERTHAN = -1;
        ///<summary>
        /// RangeFilter comparison constant used to determine if a value is greater than or equal to a given range value. 
        ///</summary>
        public const int GREATERTHANOREQUALS = -2;
        ///<summary>
        /// RangeFilter comparison constant used to determine if a value is not equal to a given range value. 
        ///</summary>
        public const int NOTEQUALS = -3;

        #region FilterExpression
        public static readonly string FILTER_NAME = "range";
        /// <summary>
        /// Mode tokens read by getMode and compared ignoring case, so "ge" and "GE" both give
        /// GREATERTHANOREQUALS.
        /// </summary>
        public static readonly string FILTER_GT = "GT";
        public static readonly string FILTER_LT = "LT";
        public static readonly string FILTER_GE = "GE";
        public static readonly string FILTER_LE = "LE";
        public static readonly string FILTER_NOT_EQUAL = "NE";
        public static readonly string FILTER_EQUAL = "EQ";
        #endregion

        #endregion

        #region Object State
        private object _matchItem = null;
        /// <summary>
        /// Holds one of the six mode constants; any other value makes evaluateValue return false
        /// for every value.
        /// </summary>
        private int _matchType = 0;
        /// <summary>
        /// Stays false until resolveFields finds the field, so evaluateFilter rejects every row of
        /// an unresolved filter.
        /// </summary>
        private bool _isValidField = false;
        private string _fieldName = "";

        #region FilterExpression
        private string _expression = "";
        #endregion
        #endregion

        #region Constructors
        public RangeFilter(string fieldName, int matchType, object value)
        {
            _fieldName = fieldName;
            _matchType = matchType;
            _matchItem = value;
        }
        #endregion

        #region public setMatchValue
        public void setMatchValue(object value)
        {
            _matchItem = value;
        }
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

        #region setFilterExpression
        public void setFilterExpression(string expression)
        {
            _expression = expression;
        }
        #endregion

        #region getFilterExpression
        public string getFilterExpression()
        {
            return _expression;
        }
        #endregion

        #region resolveFields
        ///<summary>
        /// Resolves the fields in the filter with the fields in the given shape definition.
        ///</summary>
        public void resolveFields(DataShapeDefinition metadata)
        {
            // The flag reflects the field name at the time of this call; after setFieldName,
            // resolve again or rows are judged by the old result.
            _isValidField = metadata.getFields().containsEntity(_fieldName);
        }
        #endregion

        #region evaluateValue
        public bool evaluateValue(IPrimitiveType value)
        {
            // A missing value never passes, not even under NOTEQUALS.
            if (value == null)
                return false;

            // By the CompareTo convention the sign is read from the value's side: value 3 against
            // match item 5 gives a negative result, so LESSTHAN and LESSTHANOREQUALS pass and the
            // greater modes fail.
            int result = value.CompareTo(_matchItem);

            switch (_matchType)
            {
                case LESSTHANOREQUALS:
                    if (result <= 0)  //less than or equal 
                        return true;
                    break;
                case LESSTHAN:
                    if (result < 0)  //less than
                        return true;
                    break;
                case EQUALS:
                    if (result == 0)   //equals
                        return true;
                    break;
                case NOTEQUALS:
                    if (result != 0)   //not equals
                        return true;
                    break;
                case GREATERTHAN:
                    if (result > 0)   //greater than
                        return true;
                    break;
                case GREATERTHANOREQUALS:
                    if (result >= 0) //greater than or equals
                        return true;
                    break;
            }
            return false;
        }
        #endregion

        #region evaluateFilter
        ///<summary>
        /// Compares the given row with the shape to see if the assigned filter matches.
        /// NOTE: this method assumes the filter has already been resolved against the TableInterface.
        ///</summary>
        public bool evaluateFilter(ValueCollection row)
        {
            if (!_isValidField)
                return false;

            // A null primitive from the row fails in evaluateValue.
            return evaluateValue(row.getPrimitive(_fieldName));
        }
        #endregion

        #region getMode
        /// <summary>
        /// Returns the numeric mode given a string representation
        /// </summary>
        public static int getMode(string filterType)
        {
            // An unknown or null token falls back to EQUALS rather than failing, so a mistyped
            // token in an expression becomes an equality test.
            if (string.Compare(filterType, FILTER_EQUAL, ignoreCase:true) == 0)
                return RangeFilter.EQUALS;
            else if (string.Compare(filterType, FILTER_GT, ignoreCase:true) == 0)
                return RangeFilter.GREATERTHAN;
            else if (string.Compare(filterType, FILTER_GE, ignoreCase:true) == 0)
                return RangeFilter.GREATERTHANOREQUALS;
            else if (string.Compare(filterType, FILTER_LT, ignoreCase:true) == 0)
                return RangeFilter.LESSTHAN;
            else if (string.Compare(filterType, FILTER_LE, ignoreCase:true) == 0)
                return RangeFilter.LESSTHANOREQUALS;
            else if (string.Compare(filterType, FILTER_NOT_EQUAL, ignoreCase:true) == 0)
                return RangeFilter.NOTEQUALS;
            else
                return RangeFilter.EQUALS;
        }
        #endregion
    }
}
