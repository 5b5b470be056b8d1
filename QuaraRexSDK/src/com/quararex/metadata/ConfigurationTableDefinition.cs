/*
 * Holds the description of one configuration table: a name, description, category, the data shape
 * its rows follow, a multi-row flag and an ordinal. All of these are set through the full
 * constructor or the paired getters and setters, with no checks on any value. Its only behavior is
 * turning that description into an empty InfoTable.
 */
using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata
{
	public class ConfigurationTableDefinition
	{
		private string _name;
		private string _description;
		private string _category;
		private DataShapeDefinition _dataShape;
		private bool _isMultiRow;
		private int _ordinal;

		public ConfigurationTableDefinition()
		{
			
		}

		public ConfigurationTableDefinition(string name, string description, string category, DataShapeDefinition dataShape, bool isMultiRow, int ordinal)
		{
			_name = name;
			_description = description;
			_category = category;
			_dataShape = dataShape;
			_isMultiRow = isMultiRow;
			_ordinal = ordinal;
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

		public string getCategory()
		{
			return _category;
		}

		public void setCategory(string value)
		{
			_category = value;
		}

		public DataShapeDefinition getDataShape()
		{
			return _dataShape;
		}

		public void setDataShape(DataShapeDefinition value)
		{
			_dataShape = value;
		}

		public bool isMultiRow()
		{
			return _isMultiRow;
		}

		public void setMultiRow(bool value)
		{
			_isMultiRow = value;
		}

		public int getOrdinal()
		{
			return _ordinal;
		}

		public void setOrdinal(int value)
		{
			_ordinal = value;
		}

		/// <summary>
		/// Produces a table with no rows whose shape is this definition's data shape. The name,
		/// description, category, multi-row flag and ordinal are not carried into the result.
		/// </summary>
		public InfoTable toInfoTable()
		{
			InfoTable it = new InfoTable();
			it.setDataShape(this.getDataShape());

			return it;
		}
	}
}
