using System;
using System.Linq;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using com.quararex;
using com.quararex.common;
using com.quararex.common.utils;
using com.quararex.types;
using com.quararex.types.constants;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.metadata.collections;

namespace com.quararex.metadata
{
	/// <summary>
	/// Describes a single named field. This includes a type name that indicates the type of the field and an 
	/// arbitrary number of aspects. 
	/// 
	/// Aspects represent additional information about a field. IE if the field should have a max value associated with it, a 
	/// min value, different units, etc. 
	/// 
	/// {@link FieldDefinition} are used by InfoTables and ThingShapes, which bundle and define arbitrary sets of fields.
	/// 
	/// FieldDefinition may contain local shape information for things like inner {@link InfoTable}s to
	/// avoid unnecessary lookups. 
	/// </summary>
	public class FieldDefinition : NamedObject, IAspectContainer, ICloneable
	{
		/// <summary>
		/// Defaults are ordinal 0, base type STRING, an empty aspect collection and no local data
		/// shape.
		/// </summary>
		protected int _ordinal;
		protected DataShapeDefinition _localDataShape;
		protected BaseTypes _baseType = BaseTypes.STRING;
		protected AspectCollection _aspects = new AspectCollection();

		/// <summary>
		/// Constructor
		/// </summary>
		public FieldDefinition()
		{
		}

		/// <summary>
		/// Constructor with name and description
		/// </summary>
		/// <param name="name"> name for this definition </param>
		/// <param name="description"> description for this definition </param>
		public FieldDefinition(string name, string description) : base(name, description)
		{
		}

		/// <summary>
		/// Constructor with name, description, and base type
		/// </summary>
		/// <param name="name"> name for this definition </param>
		/// <param name="description"> description for this definition </param>
		/// <param name="baseType"> base type for this definition </param>
		public FieldDefinition(string name, string description, BaseTypes baseType) : base(name, description)
		{
			this._baseType = baseType;
		}

		/// <summary>
		/// Constructor with name, base type and aspects
		/// </summary>
		/// <param name="name"> name for this definition </param>
		/// <param name="baseType"> base type for this definition </param>
		/// <param name="aspects"> aspects for this definition </param>
		public FieldDefinition(string name, BaseTypes baseType, AspectCollection aspects) : base(name, name)
		{
			this._baseType = baseType;
			// Keeps the caller's aspect collection itself, so later changes to it show up in this
			// definition.
			this._aspects = aspects;
		}

		/// <summary>
		/// Constructor with name, description, base type and aspects
		/// </summary>
		/// <param name="name"> name for this definition </param>
		/// <param name="baseType"> base type for this definition </param>
		/// <param name="aspects"> aspects for this definition </param>
		public FieldDefinition(string name, string description, BaseTypes baseType, AspectCollection aspects) : base(name, description)
		{
			this._baseType = baseType;
			this._aspects = aspects;
		}

		/// <summary>
		/// Constructor with name and base type
		/// </summary>
		/// <param name="name"> name for this definition </param>
		/// <param name="baseType"> base type for this definition </param>
		public FieldDefinition(string name, BaseTypes baseType) : base(name, name)
		{
			this._baseType = baseType;
		}

		/// <returns> a base type for this definition </returns>
		public virtual BaseTypes getBaseType()
		{
			return this._baseType;
		}
		/// <param name="value"> a base type for this definition </param>
		public virtual void setBaseType(BaseTypes value)
		{
			this._baseType = value;
		}

		/// <returns> an ordinal for this definition </returns>
		public virtual int getOrdinal()
		{
			return this._ordinal;
		}
		/// <param name="value"> an ordinal for this definition </param>
		public virtual void setOrdinal(int value)
		{
			this._ordinal = value;
		}

		/// <returns> true if field is hidden </returns>
		public virtual bool isHidden()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISHIDDEN);
		}

		/// <returns> true if field is required </returns>
		public virtual bool isRequired()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISREQUIRED);
		}

		/// <returns> true if field is entity data shape </returns>
		public virtual bool isEntityDataShape()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISENTITYDATASHAPE);
		}

		/// <returns> true if field is primary key </returns>
		public virtual bool isPrimaryKey()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISPRIMARYKEY);
		}

		/// <returns> the default value for this definition </returns>
		public virtual IPrimitiveType getDefaultValue()
		{
			return this._aspects.get(Aspects.ASPECT_DEFAULTVALUE);
		}

		/// <returns> if the field is having default value </returns>
		public virtual bool hasDefaultValue()
		{
			// A default value counts as present exactly when the aspect is non-null.
			return !(this._aspects.get(Aspects.ASPECT_DEFAULTVALUE) == null);
		}

		/// <param name="value"> an aspect collection for this definition </param>
		public virtual void setAspects(AspectCollection value)
		{
			this._aspects = value;
		}
		/// <returns> an aspect collection for this definition </returns>
		public virtual AspectCollection getAspects()
		{
			return this._aspects;
		}

		/// <returns> a local datashape for this field definition </returns>
		public virtual DataShapeDefinition getLocalDataShape()
		{
			return this._localDataShape;
		}
		/// <param name="value"> a local datashape for this field definition </param>
		public virtual void setLocalDataShape(DataShapeDefinition value)
		{
			this._localDataShape = value;
		}

		/// <summary>
		/// Check if the aspects match the source
		/// </summary>
		/// <param name="aspects"> an aspect collection to compare </param>
		/// <returns> true if the aspects match </returns>
		public virtual bool aspectsMatch(AspectCollection aspects)
		{
			bool matches = false;
			// SequenceEqual compares keys in enumeration order. Both collections must list the
			// same keys in the same order before their values are compared.
			if(getAspects().Keys.SequenceEqual(aspects.Keys))
			{
				if(getAspects().matches(aspects))
				{
					matches = true;
				}
			}
			return matches;
		}

		/// <summary>
		/// Creates an infotable field definition. 
		/// </summary>
		/// <param name="name">  The name of the field </param>
		/// <param name="description"> The desctiption of the field </param>
		/// <param name="dataShape"> The data shape of the infotable </param>
		/// <returns> field definition for infotable </returns>
		public static FieldDefinition createInfoTableFieldDefinition(string name, string description, string dataShape)
		{
			FieldDefinition result = new FieldDefinition(name, description, BaseTypes.INFOTABLE);
			// The data shape is referenced by name as an aspect. hasDataShape and getDataShapeName
			// read it back.
			result.getAspects().Add(Aspects.ASPECT_DATASHAPE, new StringPrimitive(dataShape));
			return result;
		}

		/// <returns> a copy of this FieldDefinition </returns>
		public virtual FieldDefinition clone()
		{
			// This always builds a plain FieldDefinition, even when called on a subclass.
			// Subclass-only state such as a property's category or source is not carried over.
			FieldDefinition fieldDefinition = new FieldDefinition(this.getName(), this.getDescription());
			fieldDefinition.setBaseType(this.getBaseType());
			fieldDefinition.setOrdinal(this.getOrdinal());
			// Aspects and any local data shape are cloned, so the copy does not share them with
			// this definition.
			fieldDefinition.setAspects((AspectCollection)this._aspects.Clone());
			if(this.getLocalDataShape() != null)
			{
				fieldDefinition.setLocalDataShape(this.getLocalDataShape().clone());
			}
			return fieldDefinition;
		}

		public virtual Object Clone()
		{
			return this.clone();
		}

		public virtual bool hasDataShape()
		{
			// Only INFOTABLE fields can have a shape, given either by name through the aspect or
			// by a local data shape.
			if(this.getBaseType() == BaseTypes.INFOTABLE)
			{
				String dataShapeName = this.getAspects().getStringAspect(Aspects.ASPECT_DATASHAPE);
				if(dataShapeName != null)
				{
					return true;
				}
				if(this.getLocalDataShape() != null)
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool isStreamEntry()
		{
			if(this.getBaseType() == BaseTypes.INFOTABLE)
			{
				return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISSTREAMENTRY);
			}
			else
			{
				return false;
			}
		}

		public virtual bool isNullable()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISNULLABLE);
		}

		public virtual bool isDeleted()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISDELETED);
		}

		public virtual void setDeleted(bool value)
		{
			this.getAspects().Add(Aspects.ASPECT_ISDELETED, new BooleanPrimitive(value));
		}

		public virtual bool isDataTableEntry()
		{
			if(this.getBaseType() == BaseTypes.INFOTABLE)
			{
				return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISDATATABLEENTRY);
			}
			else
			{
				return false;
			}
		}

		public virtual String getDataShapeName()
		{
			// For any other base type this returns null, even if a DATASHAPE aspect is set.
			if(this.getBaseType() == BaseTypes.INFOTABLE)
			{
				return this.getAspects().getStringAspect(Aspects.ASPECT_DATASHAPE);				
			}
			return null;
		}

		public static FieldDefinition fromXML(XmlElement element)
		{
			FieldDefinition retVal = new FieldDefinition();
			// The name is read first so the base type error below can include it.
			SerializationUtilities.readNameFromXML(element, retVal);

			// base type
			String baseType = element.GetAttribute("baseType");
			try
			{
				retVal.setBaseType(BaseTypes.valueOf(baseType));
			}
			catch(Exception)
			{
				throw new Exception("Invalid Base Type for field " + retVal.getName() + " [" + baseType + "]");
			}

			// ordinal
			String sOrdinal = element.GetAttribute("ordinal");
			try
			{
				// The ordinal is parsed as a double and then rounded to the nearest integer, with
				// ties going to even. "3" gives 3, "2.7" gives 3, "2.5" gives 2. A missing
				// attribute reads as an empty string, fails to parse, and gives ordinal 0.
				retVal.setOrdinal((int)Convert.ChangeType(Double.Parse(sOrdinal), typeof(int)));
			}
			catch(Exception)
			{
				retVal.setOrdinal(0);
			}

			// Aspects come last because their reading depends on the base type just set.
			SerializationUtilities.readAspectsFromXML(element, retVal, retVal.getBaseType());
			return retVal;
		}

		public virtual XmlElement toXML(XmlDocument doc, string name)
		{
			XmlElement retVal = doc.CreateElement(name);

			SerializationUtilities.writeNameToXML(retVal, this);

			retVal.SetAttribute("baseType", this.getBaseType().name());
			retVal.SetAttribute("ordinal", getOrdinal().ToString());

			SerializationUtilities.writeAspectsToXML(retVal, this);

			return retVal;
		}

		/// <summary>
		/// Export to XML
		/// </summary>
		/// <param name="doc"> </param>
		/// <param name="name"> </param>
		/// <returns> XmlElement for export </returns>
		public virtual XmlElement toXMLExport(XmlDocument doc, string name)
		{
			return this.toXML(doc, name);
		}

		/// <summary>
		/// JSON translation. EX:
		/// {
		///     "baseType" : "STRING",
		///     "description" : "This is an example property definition.",
		///     "name" : "MyProperty",
		///     "ordinal" : "0",
		///     "aspects" :
		///     {
		///         "pushType" : "VALUE"
		///     }
		/// }
		/// </summary>
		/// <returns> property definition in JSON format </returns>
		/// <exception cref="Exception"> if an error occurred </exception>
		public virtual JObject toJSONExport()
		{
			return this.toJSON();
		}

		public static FieldDefinition fromJSON(object obj)
		{
			JObject jsonObject = (JObject)obj;

			FieldDefinition retVal = new FieldDefinition();
			SerializationUtilities.readNameFromJSON(jsonObject, retVal);

			//ordinal:
			try
			{
				// A missing "ordinal" makes GetValue return null. The resulting exception is
				// caught and the ordinal becomes 0.
				retVal.setOrdinal(jsonObject.GetValue("ordinal").Value<Int32>());
			}
			catch(Exception ignore)
			{
				retVal.setOrdinal(0);     //have to do this because the properties from the composition package of the metadata don't have an ordinal!
			}

			// base type :
			String baseType = jsonObject.GetValue("baseType").Value<String>();
			try
			{
				retVal.setBaseType(BaseTypes.valueOf(baseType));
			}
			catch(Exception ignore)
			{
				throw new Exception("Invalid Base Type for field " + retVal.getName() + " [" + baseType + "]");
			}

			//aspects:
			SerializationUtilities.readAspectsFromJSON(jsonObject, retVal, retVal.getBaseType());
			return retVal;
		}

        public virtual JObject toJSON()
		{
			JObject jsonObject = JSONUtilities.createJSON();

			SerializationUtilities.writeNameToJSON(jsonObject, this);
			jsonObject.Add("baseType", this.getBaseType().name());
			// Written as a JSON number, matching the Int32 read in fromJSON.
			jsonObject.Add("ordinal", this.getOrdinal());
			SerializationUtilities.writeAspectsToJSON(jsonObject, this);

			return jsonObject;
		}

		public override ValueCollection toValueCollection()
		{
			ValueCollection valColl = base.toValueCollection();
			valColl.Add("baseType", new StringPrimitive(this.getBaseType().name()));
			// "dataShape" is only added for INFOTABLE fields that name a shape, since
			// getDataShapeName returns null for every other type.
			if(StringUtilities.isNonEmpty(this.getDataShapeName()))
			{
				valColl.Add("dataShape", new StringPrimitive(this.getDataShapeName()));
			}
			valColl.Add("ordinal", new NumberPrimitive(this.getOrdinal()));
			return valColl;
		}
	}

}
