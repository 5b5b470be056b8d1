/*
 * Combines child filters with logical AND: a row or a single value passes only when every added
 * filter accepts it, and resolveFields hands the data shape to each child so it can bind its field
 * names.
 */
using System;
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types.data.filters
{
    /// <summary>
    /// A filter that a row passes when it passes every one of its filters.
    /// </summary>
    public class AndFilterCollection : IFilter
    {
        private readonly List<IFilter> _filters = new List<IFilter>();
        /// <summary>
        /// The field name and expression are only stored and returned; evaluation never reads them.
        /// </summary>
        private string _fieldName = "";
        private string _expression = "";

        public AndFilterCollection()
        {
        }

        public void addFilter(IFilter filter)
        {
            _filters.Add(filter);
        }

        public string getFieldName()
        {
            return _fieldName;
        }

        public void setFieldName(string value)
        {
            _fieldName = value;
        }

        public bool evaluateFilter(ValueCollection row)
        {
            // TrueForAll stops at the first failing filter and returns true for an empty list, so
            // a fresh AndFilterCollection passes every row.
            return _filters.TrueForAll(filter => filter.evaluateFilter(row));
        }

        public bool evaluateValue(IPrimitiveType value)
        {
            return _filters.TrueForAll(filter => filter.evaluateValue(value));
        }

        public string getFilterExpression()
        {
            return _expression;
        }

        public void setFilterExpression(string value)
        {
            _expression = value;
        }

        public void resolveFields(DataShapeDefinition fields)
        {
            _filters.ForEach(filter => filter.resolveFields(fields));
        }
    }
}
