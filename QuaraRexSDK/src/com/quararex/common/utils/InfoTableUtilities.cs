/*
 * Builds InfoTables in two ways: one wraps a single primitive value as a one-field, one-row table,
 * and the other makes an empty table that has a given data shape.
 */
using com.quararex.types;
using com.quararex.types.primitives;
using com.quararex.metadata;
using com.quararex.types.collections;

namespace com.quararex.common.utils {
    public class InfoTableUtilities {

        /// <summary>
        /// A value whose base type is INFOTABLE is returned as its own table rather than nested.
        /// Any other value gets a field typed with the value's own base type, so the column type
        /// always matches the stored value.
        /// </summary>
        public static InfoTable createInfoTableFromPrimitive(string fieldName, IPrimitiveType value){
	        if (value.getBaseType() == BaseTypes.INFOTABLE){
		        return (InfoTable) value.getValue();
	        }

            DataShapeDefinition dataShape = new DataShapeDefinition();
		    dataShape.addFieldDefinition(new FieldDefinition(fieldName,value.getBaseType()));

		    InfoTable dataTable = new InfoTable();
            dataTable.setDataShape(dataShape);

            ValueCollection newRow = new ValueCollection();
            newRow.Add(fieldName,value);

    
		    dataTable.addRow(newRow);
    
		    return dataTable;
        }


        public static InfoTable createInfoTableFromDataShape(DataShapeDefinition dataShape)
        {
            InfoTable dataTable = new InfoTable();
            dataTable.setDataShape(dataShape);
            return dataTable;
        }

    }
}
