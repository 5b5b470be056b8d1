/*
 * Declares a row comparer tied to one field and a sort direction, with field resolution against a
 * data shape definition.
 */
using System;
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.collections;

namespace com.quararex.types.data.sorters
{
    public interface ISort : IComparer<ValueCollection>
    {
        String getFieldName();

        void setFieldName(String value);

        Boolean isAscending();

        void setAscending(Boolean value);

		void resolveFields(DataShapeDefinition fields);

    }
}
