using System;
using System.Xml;

using Newtonsoft.Json.Linq;

using com.quararex;
using com.quararex.common.utils;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.constants;
using com.quararex.types.collections;
using com.quararex.types.primitives;

using QuararexRelationshipTypes = com.quararex.relationships.RelationshipTypes.QuararexRelationshipTypes;

namespace com.quararex.metadata
{

	/// <summary>
	/// The ServicesDefinition class describes a specific service that is available on an entity. It is the class that is the XML payload between platform instances to programmatically dictate to a remote location (i.e. an EEM Edge Agent) what services are available on the Thing in the remote location.
	/// 
	/// It outlines the parameters needed to be made available for any invocation of the service, the return type of the service, and any other attribute there is about that particular service.
	/// </summary>
	public class ServiceDefinition : NamedObject, ICategorizedObject, IAspectContainer, ICloneable
	{
		protected bool _isOpen = false;
		protected bool _isPrivate = false;
		protected bool _isLocalOnly = false;

		/// <summary>
		/// Parameters start empty, so getInputDataShape returns an empty shape until some are
		/// added.
		/// </summary>
		protected FieldDefinitionCollection _parameters = new FieldDefinitionCollection();
		/// <summary>
		/// The result defaults to a NOTHING field named "result". The deserializers rely on it when
		/// a payload has no result type.
		/// </summary>
		protected FieldDefinition _result = new FieldDefinition("result", "result", BaseTypes.NOTHING);

		protected AspectCollection _aspects = new AspectCollection();

		protected string _category = "";
		protected string _sourceName = "";
		protected QuararexRelationshipTypes _sourceType = QuararexRelationshipTypes.Unknown;
		/// <summary>
		/// Constructor
		/// </summary>
		public ServiceDefinition()
		{
		}
		/// <summary>
		/// Constructor with name and description
		/// </summary>
		/// <param name="name"> a name for this service definition </param>
		/// <param name="description"> a description for this definition </param>
		public ServiceDefinition(string name, string description) : base(name, description)
		{
		}

		/// <returns> a field definition collection of parameters for this service definition </returns>
		public virtual FieldDefinitionCollection getParameters()
		{
			return this._parameters;
		}

		public virtual string getCategory()
		{
			return this._category;
		}
		public virtual void setCategory(string category)
		{
			this._category = category;
		}

		public virtual bool isOpen()
		{
			return this._isOpen;
		}
		public virtual void setOpen(bool value)
		{
			this._isOpen = value;
		}

		public virtual bool isPrivate()
		{
			return this._isPrivate;
		}
		public virtual void setPrivate(bool value)
		{
			this._isPrivate = value;
		}

		/// <summary>
		/// Only valid when fetching services from a remote entity / composed entity.
		/// </summary>
		/// <returns> true if the service is LOCAL ONLY. </returns>
		public virtual bool isLocalOnly()
		{
			return this._isLocalOnly;
		}
		public virtual void setLocalOnly(bool value)
		{
			this._isLocalOnly = value;
		}

		/// <param name="value"> a local data shape for this service definition </param>
		public virtual void setOutputDataShape(DataShapeDefinition value)
		{
			// The output shape lives on the result field as its local data shape. Replacing the
			// result with setResultType drops it unless the new field carries one.
			this._result.setLocalDataShape(value);
		}
		public virtual DataShapeDefinition getInputDataShape()
		{
			// Each call builds a new wrapper, but it holds the live parameter collection. Adding
			// or removing fields through the returned shape changes this service's parameters.
			return new DataShapeDefinition(this.getParameters());
		}

		/// <param name="value"> field definition collection for parameters </param>
		public virtual void setParameters(FieldDefinitionCollection value)
		{
			this._parameters = value;
		}
		/// <returns> field definition for result of this service definition </returns>
		public virtual FieldDefinition getResultType()
		{
			return this._result;
		}
		/// <param name="value"> field definition for result of this service definition </param>
		public virtual void setResultType(FieldDefinition value)
		{
			this._result = value;
		}

		/// <returns> copy of this service definition </returns>
		public virtual ServiceDefinition clone()
		{
			ServiceDefinition newVal = new ServiceDefinition();
			newVal.setName(this.getName());
			newVal.setDescription(this.getDescription());
			newVal.setCategory(this.getCategory());
			newVal.setAspects((AspectCollection)this.getAspects().Clone());
			newVal.setSourceName(this.getSourceName());
			newVal.setSourceType(this.getSourceType());
			newVal.setOpen(this.isOpen());
			newVal.setPrivate(this.isPrivate());
			newVal.setLocalOnly(this.isLocalOnly());
			// Each parameter is deep-copied through FieldDefinition.clone(), so the copies are
			// plain FieldDefinitions.
			foreach(FieldDefinition fieldDefinition in this.getParameters().Values)
			{
				newVal.getParameters().addFieldDefinition(fieldDefinition.clone());
			}
			// If cloning the result throws, the copy keeps its default NOTHING result instead of
			// failing.
			try
			{
				newVal.setResultType(this.getResultType().clone());
			}
			catch(Exception)
			{
			}
			return newVal;
		}

		public virtual Object Clone()
		{
			return this.clone();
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

		public virtual void setAspects(AspectCollection value)
		{
			this._aspects = value;
		}
		public virtual AspectCollection getAspects()
		{
			return this._aspects;
		}

		public virtual bool isAsync()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISASYNC);
		}

		public virtual bool isRemote()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISREMOTE);
		}

		public virtual bool isAdminService()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISADMIN);
		}
		public virtual bool isRunAsUser()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISUSER);
		}
		public virtual bool isEditable()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISEDITABLE);
		}
		public virtual bool isAllowOverride()
		{
			return this.getAspects().getBooleanAspect(Aspects.ASPECT_ISALLOWOVERRIDE);
		}

		public static ServiceDefinition fromXML(XmlElement element)
		{
			ServiceDefinition retVal = new ServiceDefinition();
			SerializationUtilities.readNameFromXML(element, retVal);
			SerializationUtilities.readCategoryFromXML(element, retVal);

			// result type
			XmlElement resultTypeElement = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.ResultType.name());
			// Without a ResultType child the default NOTHING result stays.
			if(resultTypeElement != null)
			{
				FieldDefinition resultType = FieldDefinition.fromXML(resultTypeElement);
				retVal.setResultType(resultType);
			}

			// parameters
			XmlElement parameterDefinitionsElement = XMLUtilities.getChildElementByTagName(element, QuararexRelationshipTypes.ParameterDefinitions.name());
			// Without a ParameterDefinitions child the parameter list stays empty.
			if(parameterDefinitionsElement != null)
			{
				FieldDefinitionCollection parameterDefinitions = FieldDefinitionCollection.fromXML(parameterDefinitionsElement);
				retVal.setParameters(parameterDefinitions);
			}
			// Aspects must be read last because they take the result's base type, which is only
			// final once the result type has been read.
			SerializationUtilities.readAspectsFromXML(element, retVal, retVal.getResultType().getBaseType());	
			return retVal;
		}

		public virtual XmlElement toXML(XmlDocument doc, string name)
		{
			XmlElement retVal = doc.CreateElement(name);
			SerializationUtilities.writeNameToXML(retVal, this);
			SerializationUtilities.writeCategoryToXML(retVal, this);
			SerializationUtilities.writeAspectsToXML(retVal, this);

			// The element's OwnerDocument is the doc passed in, so both children belong to the
			// same document.
			XmlElement resultType = this.getResultType().toXML(retVal.OwnerDocument, QuararexRelationshipTypes.ResultType.name());
			retVal.AppendChild(resultType);

			XmlElement parameters = this.getParameters().toXML(retVal.OwnerDocument, QuararexRelationshipTypes.ParameterDefinitions.name());
			retVal.AppendChild(parameters);

			return retVal;
		}

		/// <summary>
		/// Reads ServiceDefiniiton from a provided JSON
		/// </summary>
		/// <param name="jsonObject"> The JSON in which to parse </param>
		/// <returns> ServiceDefinition Object </returns>
		/// <exception cref="Exception"> Throws if there was a problem parsing </exception>
		public static ServiceDefinition fromJSON(JObject jsonObject)
		{
			ServiceDefinition retVal = new ServiceDefinition();
			SerializationUtilities.readNameFromJSON(jsonObject, retVal);
			SerializationUtilities.readCategoryFromJSON(jsonObject, retVal);

			//Result type
			JObject resultTypeJSON = (JObject)jsonObject["resultType"];
			if(resultTypeJSON != null)
			{
				FieldDefinition resultType = FieldDefinition.fromJSON(resultTypeJSON);
				retVal.setResultType(resultType);
			}

			//parameter definitions
			JObject parameterDefinitionsJSON = (JObject)jsonObject["parameterDefinitions"];
			// A missing "parameterDefinitions" keeps the empty parameter list.
			if(parameterDefinitionsJSON != null)
			{
				FieldDefinitionCollection parameterDefinitions = FieldDefinitionCollection.fromJSON(parameterDefinitionsJSON);
				retVal.setParameters(parameterDefinitions);
			}

			// As in fromXML, this must come after the result type is set, because it uses that
			// base type.
			SerializationUtilities.readAspectsFromJSON(jsonObject, retVal, retVal.getResultType().getBaseType());

			return retVal;
		}
		
		/// <summary>
		/// Serializes the ServiceDefinition object as JSON
		/// </summary>
		/// <returns> JSON object </returns>
		public virtual JObject toJSON()
		{
			JObject retVal = JSONUtilities.createJSON();

			SerializationUtilities.writeNameToJSON(retVal, this);
			SerializationUtilities.writeCategoryToJSON(retVal, this);
			SerializationUtilities.writeAspectsToJSON(retVal, this);

			JObject resultType = this.getResultType().toJSON();
			retVal.Add("resultType", resultType);

			JObject parameters = this.getParameters().toJSON();
			retVal.Add("parameterDefinitions", parameters);
			
			return retVal;
		}

		/// <returns> an infotable with the Service Definition structure</returns>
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
			it.addField(new FieldDefinition("resultType", BaseTypes.INFOTABLE));
			it.addField(new FieldDefinition("parameterDefinitions", BaseTypes.INFOTABLE));
			return it;
		}

		public virtual ValueCollection toValueCollection()
		{
			ValueCollection valColl = base.toValueCollection();
			valColl.Add("aspects", new InfoTablePrimitive(getAspects().toInfoTable()));
			valColl.Add("sourceName", new StringPrimitive(getSourceName()));
			valColl.Add("sourceType", new StringPrimitive(getSourceType().name()));
			valColl.Add("category", new StringPrimitive(getCategory()));
			// The result and the parameters are each flattened into a nested infotable.
			valColl.Add("resultType", new InfoTablePrimitive(MetadataUtilities.createInfoTable(getResultType())));
			valColl.Add("parameterDefinitions", new InfoTablePrimitive(MetadataUtilities.createInfoTable(getParameters())));
			return valColl;
		}
	}

}
