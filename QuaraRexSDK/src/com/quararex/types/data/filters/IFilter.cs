/*
 * Declares a filter bound to one field that tests a row or a single value, keeps its expression
 * text, and resolves its field against a data shape.
 */
using System;
using com.quararex.metadata;
using com.quararex.types.primitives;
using com.quararex.types.collections;

namespace com.quararex.types.data.filters
{
	public interface IFilter 
	{
		String getFieldName();

        void setFieldName(String value);

		Boolean evaluateFilter(ValueCollection row);

		Boolean evaluateValue(IPrimitiveType value);

		String getFilterExpression();

		void setFilterExpression(String value);

		void resolveFields(DataShapeDefinition fields);

	}
}
