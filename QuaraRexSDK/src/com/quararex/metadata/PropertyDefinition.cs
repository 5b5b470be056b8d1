using System;
using System.Xml;

using Newtonsoft.Json.Linq;

using com.quararex;
using com.quararex.common.utils;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.constants;
using com.quararex.types.collections;
using com.quararex.types.primitives;

using QuararexRelationshipTypes = com.quararex.relationships.RelationshipTypes.QuararexRelationshipTypes;

namespace com.quararex.metadata
{

	/// <summary>
	/// Describes a single named property. Inherits from {@link FieldDefinition} but adds additional information describing
	/// DEP's ability to know where the property lives (Thing / ThingShape / etc), the Base Type (string, number, etc), and the
	/// category group that this property belongs to.
	/// </summary>
	public class PropertyDefinition : FieldDefinition, ICategorizedObject, ICloneable
	{
		/// <summary>
		/// Defaults are not local-only, an empty source name and category, and an Unknown source
		/// type.
		/// </summary>
		protected bool _isLocalOnly = false;
		protected string _sourceName = "";
		protected QuararexRelationshipTypes _sourceType = QuararexRelationshipTypes.Unknown;
		protected string _category = "";

		/// <summary>
		/// Constructor
		/// </summary>
		public PropertyDefinition()
		{
		}

		/// <summary>
		/// Constructor with name and description
		/// </summary>
		/// <param name="name"> a name for this definition </param>
		/// <param name="description"> a description for this definition </param>
		public PropertyDefinition(string name, string description) : base(name, description)
		{
		}

		/// <summary>
		/// Constructor with name, description, and base type
		/// </summary>
		/// <param name="name"> a name for this definition </param>
		/// <param name="description"> a description for this definition </param>
		/// <param name="baseType"> a baseType for this definition </param>
		public PropertyDefinition(string name, string description, BaseTypes baseType) : base(name, description, baseType)
		{
		}

		public virtual string getCategory()
		{
			return this._category;
		}

		public virtual void setCategory(string category)
		{
			this._category = category;
		}

		public virtual bool isPersistent()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISPERSISTENT);
		}
		public virtual bool isBuiltIn()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISBUILTIN);
		}

		public virtual bool isReadOnly()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISREADONLY);
		}

		public virtual int? getCacheTime()
		{
			return this.getAspects().getIntegerAspect(Aspects.ASPECT_CACHETIME);
		}

		public virtual DataChangeType getDataChangeType()
		{
			String dataChangeType = this.getAspects().getStringAspect(Aspects.ASPECT_DATACHANGETYPE);
			try
			{
				// A missing or unrecognised change type falls back to VALUE.
				return DataChangeType.valueOf(dataChangeType);
			}
			catch(Exception)
			{
				return DataChangeType.VALUE;
			}
		}

		public virtual double getDataChangeThreshold()
		{
			double? threshold = this.getAspects().getDoubleAspect(Aspects.ASPECT_DATACHANGETHRESHOLD);
			// A missing threshold counts as 0.0.
			if(threshold == null)
			{
				threshold = 0.0d;
			}

			return (double)threshold;
		}

		public virtual string getExpression()
		{
			return this.getAspects().getStringAspect(Aspects.ASPECT_EXPRESSION);
		}

		/// <summary>
		/// This is declared virtual, not override, so it hides FieldDefinition.Clone. A call
		/// through a FieldDefinition reference runs the base copy. Calls through ICloneable on a
		/// PropertyDefinition reach this method because the class lists ICloneable again. The local
		/// data shape is not copied here.
		/// </summary>
		public virtual object Clone()
		{
			// Unlike the inherited clone(), this keeps the PropertyDefinition type and copies
			// category, local-only, source name and source type.
			PropertyDefinition newDef = new PropertyDefinition(this.getName(), this.getDescription());
			newDef.setBaseType(this.getBaseType());
			newDef.setAspects((AspectCollection)this._aspects.Clone());
			newDef.setCategory(this.getCategory());
			newDef.setLocalOnly(this.isLocalOnly());
			newDef.setOrdinal(this.getOrdinal());
			newDef.setSourceName(this.getSourceName());
			newDef.setSourceType(this.getSourceType());
			return newDef;
		}

		public virtual QuararexRelationshipTypes getSourceType()
		{
			return this._sourceType;
		}
		public virtual void setSourceType(QuararexRelationshipTypes value)
		{
			this._sourceType = value;
		}

		public virtual string getSourceName()
		{
			return this._sourceName;
		}
		public virtual void setSourceName(string value)
		{
			this._sourceName = value;
		}

		/// <summary>
		/// Only valid when fetching properties from a remote entity / composed entity.
		/// </summary>
		/// <returns> true if the property is LOCAL ONLY. </returns>
		public virtual bool isLocalOnly()
		{
			return this._isLocalOnly;
		}
		public virtual void setLocalOnly(bool value)
		{
			this._isLocalOnly = value;
		}

		public static PropertyDefinition fromXML(XmlElement element)
		{
			PropertyDefinition retVal = new PropertyDefinition();
			SerializationUtilities.readNameFromXML(element, retVal);
			// The category is read right after the name, mirroring toXML.
			SerializationUtilities.readCategoryFromXML(element, retVal);

			// base type
			string baseType = element.GetAttribute("baseType");
			try
			{
				retVal.setBaseType(BaseTypes.valueOf(baseType));
			}
			catch(Exception)
			{
				throw new Exception("Invalid Base Type for parameter " + retVal.getName() + " [" + baseType + "]");
			}

			// ordinal
			string sOrdinal = element.GetAttribute("ordinal");
			try
			{
				// The cast truncates toward zero, so "2.7" gives 2. FieldDefinition.fromXML would
				// round the same text to 3.
				retVal.setOrdinal((int)Double.Parse(sOrdinal));
			}
			catch(Exception)
			{
				retVal.setOrdinal(0);
			}
			SerializationUtilities.readAspectsFromXML(element, retVal, retVal.getBaseType());
			return retVal;
		}

		public virtual XmlElement toXML(XmlDocument doc, string name)
		{
			XmlElement retVal = doc.CreateElement(name);

			SerializationUtilities.writeNameToXML(retVal, this);
			SerializationUtilities.writeCategoryToXML(retVal, this);
			SerializationUtilities.writeAspectsToXML(retVal, this);

			retVal.SetAttribute("baseType", this.getBaseType().name());
			retVal.SetAttribute("ordinal", getOrdinal().ToString());

			return retVal;
		}

		/// <summary>
		/// Reads a PropertyDefinition from a provided JSON
		/// </summary>
		/// <param name="jsonObject"> The JSON in which to parse </param>
		/// <returns> Property definition </returns>
		/// <exception cref="Exception"> Throws if there was a problem parsing </exception>
		public static PropertyDefinition fromJSON(JObject jsonObject)
		{
			PropertyDefinition retVal = new PropertyDefinition();
			SerializationUtilities.readNameFromJSON(jsonObject, retVal);
			SerializationUtilities.readCategoryFromJSON(jsonObject, retVal);
			
			//ordinal:
			try
			{
				// A missing "ordinal" leaves 0 without throwing. A value that cannot convert is
				// caught and also gives 0. Convert.ToInt32 rounds fractional numbers, so 2.5 gives
				// 2.
				int? iOrdinal = 0;
                JToken token;
				if(jsonObject.TryGetValue("ordinal", out token))
				{
					iOrdinal = Convert.ToInt32(((JValue)token).Value);
				}
				retVal.setOrdinal((int)iOrdinal);
			}
			catch(Exception)
			{
				retVal.setOrdinal(0);     //have to do this because the properties from the composition package of the metadata don't have an ordinal!
			}
			
			// base type :
			string type = (string)((JValue)jsonObject.GetValue("baseType")).Value;
			try
			{
				retVal.setBaseType(BaseTypes.valueOf(type));
			}
			catch(Exception)
			{
				throw new Exception("Invalid Base Type for parameter " + retVal.getName() + " [" + type + "]");
			}

			//aspects:
			SerializationUtilities.readAspectsFromJSON(jsonObject, retVal, retVal.getBaseType());
			return retVal;
		}

		public virtual JObject toJSON()
		{
			JObject jsonObject = JSONUtilities.createJSON();

			SerializationUtilities.writeNameToJSON(jsonObject, this);
			SerializationUtilities.writeCategoryToJSON(jsonObject, this);
			SerializationUtilities.writeAspectsToJSON(jsonObject, this);
			jsonObject.Add("baseType", this.getBaseType().name());
			jsonObject.Add("ordinal", this.getOrdinal());

			return jsonObject;
		}

		/// <returns> an empty info table with the property definition structure</returns>
		public static InfoTable createInfoTable()
		{
			// These columns carry the same names that toValueCollection fills.
			InfoTable it = new InfoTable();
			it.addField(new FieldDefinition("name", BaseTypes.STRING));
			it.addField(new FieldDefinition("description", BaseTypes.STRING));
			it.addField(new FieldDefinition("aspects", BaseTypes.INFOTABLE));
			it.addField(new FieldDefinition("sourceName", BaseTypes.STRING));
			it.addField(new FieldDefinition("sourceType", BaseTypes.STRING));
			it.addField(new FieldDefinition("category", BaseTypes.STRING));
			it.addField(new FieldDefinition("baseType", BaseTypes.BASETYPENAME));
			it.addField(new FieldDefinition("ordinal", BaseTypes.INTEGER));
			it.addField(new FieldDefinition("isPersistent", BaseTypes.BOOLEAN));
			it.addField(new FieldDefinition("isReadOnly", BaseTypes.BOOLEAN));
			return it;
		}

		public virtual ValueCollection toValueCollection()
		{
			ValueCollection valColl = base.toValueCollection();
			valColl.Add("aspects", new InfoTablePrimitive(getAspects().toInfoTable()));
			valColl.Add("sourceName", new StringPrimitive(getSourceName()));
			valColl.Add("sourceType", new StringPrimitive(getSourceType().name()));
			valColl.Add("category", new StringPrimitive(getCategory()));
			valColl.Add("baseType", new StringPrimitive(getBaseType().name()));
			valColl.Add("ordinal", new IntegerPrimitive(getOrdinal()));
			valColl.Add("isPersistent", new BooleanPrimitive(isPersistent()));
			valColl.Add("isReadOnly", new BooleanPrimitive(isReadOnly()));
			return valColl;
		}
	}

}
