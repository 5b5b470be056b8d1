/*
 * Extends VTQ with an optional property definition, which supplies the base type and default value
 * when given and later answers aspect queries.
 */
using System;
using com.quararex.metadata;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;

namespace com.quararex.types.properties
{
	public class Property : VTQ
	{

		protected PropertyDefinition _propertyDefinition;

		public Property() { }

		/// <summary>
		/// Takes the base type from the definition. When the definition has a default value, that
		/// default replaces the initial value set by the base constructor.
		/// </summary>
		public Property(PropertyDefinition propertyDefinition)
			: base(propertyDefinition.getBaseType())
		{
			_propertyDefinition = propertyDefinition;
			if (propertyDefinition.hasDefaultValue()) _value = propertyDefinition.getDefaultValue();
		}

		public Property(BaseTypes baseType)
		: base(baseType) {}

		public Property(IPrimitiveType value, DateTime time, QualityStatus quality)
		: base(value, time, quality) {}

		/// <summary>
		/// Stamps the value with the current UTC time and GOOD quality.
		/// </summary>
		public Property(IPrimitiveType value)
		: base(value, DateTime.UtcNow, QualityStatus.GOOD) { }


		public PropertyDefinition getPropertyDefinition()
		{
			return this._propertyDefinition;
		}

		public void setPropertyDefinition(PropertyDefinition propertyDefinition)
		{
			this._propertyDefinition = propertyDefinition;
		}

		/// <summary>
		/// Reads the folded aspect, defaulting to true if it is unset. It needs a definition, and
		/// only the constructor that takes one sets it.
		/// </summary>
		public Boolean isFolded()
		{
			return getPropertyDefinition().getAspects().getBooleanAspect(Aspects.ASPECT_ISFOLDED, true);
		}
		
		/// <summary>
		/// Sets value, time and quality together directly, with no default value or type check.
		/// </summary>
		public void initializeState(IPrimitiveType value, DateTime time, QualityStatus quality)
		{
			_value = value;
			_time = time;
			_quality = quality;
		}
    }
}
