using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.metadata.annotations;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace com.quararex.types.primitives {
	
	// Summary:
	/// Implementation class of the IPrimitiveType interface to support the VARIANT primitive definition.
	public class VariantPrimitive:PrimitiveBase, IPrimitiveType, IComparable {
		/// The actual value for this primitive
		private IPrimitiveType _value=new StringPrimitive();
		/// Default Constructor
		public VariantPrimitive () {
		}

		/// Primary Constructor - initializes the primitive with a pre-built value
		public VariantPrimitive (IPrimitiveType value) {
			// The constructor never leaves the wrapped value null; an empty StringPrimitive is
			// used in its place.
			if(value!=null)
				_value=value;
			else
				_value=new StringPrimitive();
		}

		//     Gets a the BaseType of this primitive
		//
		// Returns:
		//     Returns the BaseType of the current primitive
		public BaseTypes getBaseType() {
			return BaseTypes.VARIANT;
		}

		/// Gets the serialized value of this primitive instance as an Object.
		public Object getSerializedValue() {
			// Serialization forwards to the wrapped primitive, so the output takes the inner
			// type's format and carries no variant marker.
			return this._value.getSerializedValue();
		}

		/// Gets the serialized value of this primitive instance as a JSON element.
		public JToken getJSONSerializedValue() {
			return this._value.getJSONSerializedValue();
		}

		/// Converts this primitive to JSON and writes that to the supplied generator.
		public void writeToGenerator(JsonWriter generator) {
			this._value.writeToGenerator(generator);
		}

		/// Gets the value of this primitive instance as an untyped Object.
		public Object getValue() {
			return _value;
		}

		/// Gets the value of this primitive instance as an strongly typed Object.
		public IPrimitiveType getTypedValue() {
			return _value;
		}

		/// Gets the value of this primitive instance that is converted into the specified type.
		public T getValue<T>() {
			return convertValue<T>(_value);
		}
		
		// Summary:
		//     Compares this primitive to the supplied object.
		//
		// Parameters:
		//   value:
		//     The value comparison to be made as an Object.
		//
		// Returns:
		//     A value indicating the relative order of this primitive instance and the supplied value.
		public int CompareTo(Object value) {
			// The argument must be an IPrimitiveType, and the wrapped value's own CompareTo sets
			// the rules for how it is handled.
			return this._value.CompareTo((IPrimitiveType)value);
		}
		
		public int compare(VariantPrimitive v1, VariantPrimitive v2) {
			// Two nulls compare equal, and a null sorts before any non-null variant.
			if(v1==null && v2==null)
				return 0;
			if(v1==null || v2==null)
				return v1==null ? -1 : 1;

			// v2's raw value from getValue() is passed, not the primitive, so the inner CompareTo
			// gets for example a double when v2 wraps a NumberPrimitive.
			return v1.getTypedValue().CompareTo(v2.getTypedValue().getValue());
		}

		/// Gets the formatted string value of this primitive
		/// <returns>
		/// String representation of the primitive
		/// </returns>
		public override string ToString() {
			return this._value.ToString();
		}

		/// Clones this primitive
		public IPrimitiveType Clone() {
			// The inner value is cloned. A null inner value gives an empty string variant through
			// the constructor.
			return new VariantPrimitive(this._value?.Clone());
		}

		/// Converts the supplied object into a variant primitive wrapper.
		public static VariantPrimitive convertFromObject(Object data) {
			  if(data is String) {
			    return new VariantPrimitive(new StringPrimitive((String)data));
			  }
			  else if (data is Double) {
				return new VariantPrimitive(new NumberPrimitive((Double)data));
			  }
			  else if (data is Int64) {
				// Int64 and Int32 become NumberPrimitive doubles. Longs above 2^53 lose precision;
				// for example 9007199254740993 becomes 9007199254740992.
				return new VariantPrimitive(new NumberPrimitive((Int64)data));
			  }
			  else if (data is Int32) {
				return new VariantPrimitive(new NumberPrimitive((Int32)data));
			  }
			  else if (data is Boolean) {
				return new VariantPrimitive(new BooleanPrimitive((Boolean)data));
			  }
			  else if (data is IPrimitiveType) {
				// A primitive that is passed in is wrapped as it is, without conversion.
				return new VariantPrimitive((IPrimitiveType)data);
			  }
			  else if (data is InfoTable) {
				return new VariantPrimitive(new InfoTablePrimitive((InfoTable)data));
			  }
			  else if (data is XmlDocument) {
				return new VariantPrimitive(new XMLPrimitive((XmlDocument)data));
			  }
			  else if (data is Location) {
				return new VariantPrimitive(new LocationPrimitive((Location)data));
			  }
			  else if (data is DateTime) {
				return new VariantPrimitive(new DatetimePrimitive((DateTime)data));
			  }
			  else if (data is byte[]) {
				return new VariantPrimitive(new ImagePrimitive((Byte[])data));
			  }
			  else if (data is JObject) {
				return new VariantPrimitive(new JSONPrimitive((JObject)data));
			  }
			  else if (data is Dictionary<String, Object>) {
				// A Dictionary<String,Object> goes through JSONPrimitive.convertFromObject.
				return new VariantPrimitive(JSONPrimitive.convertFromObject(data));
			  }
			  
			  // Types with no branch above are reported through generateConversionException; null
			  // is returned only if that call returns.
			  BaseTypes.generateConversionException(data,BaseTypes.VARIANT);
			  return null;
		}

		/// Gets the formatted string value of this primitive
		public string getStringValue() {
			return this._value.getStringValue();
		}
		
		/// Converts the supplied XMLElement into a primitive wrapper
		public static VariantPrimitive convertFromXML(XmlElement content) {
			// XML input always becomes a string variant, because convertToXML writes only the
			// inner value's string form and the inner type is lost.
			return new VariantPrimitive(new StringPrimitive(XMLUtilities.getNodeValue(content)));
		}

		/// Converts the primitive into an XML element of the supplied type.
		public XmlNode convertToXML(XmlElement parent) {
			return parent.OwnerDocument.CreateTextNode(getStringValue());
		}
		
		/// Deserializes the primitive from the supplied data stream
		public static VariantPrimitive readFromStream(Stream dis) {
			// The stream form comes from BaseTypes.WritePrimitiveToStream in writeToStream, so the
			// wrapped type can be read back.
			return new VariantPrimitive(BaseTypes.ReadPrimitiveFromStream(dis));
		}

		/// Serializes the primitive into the supplied data stream
		public void writeToStream(Stream dos) {
			BaseTypes.WritePrimitiveToStream(dos, _value);
		}
		
		/// Sets the primitive variant value.
		public void setValue(IPrimitiveType value) {
			// Unlike the constructor, null is stored as given here.
			this._value = value;
		}
		
		/// We cannot set a generic value since we are storing the type within the object.
		public void setValue<T>(T value) {
			// This always throws, because a variant stores its type in the wrapped primitive.
			throw  new NotSupportedException("Setting a new value of a generic type is not supported for variants, use setValue(IPrimitiveType value)");
		}
		
	}
}
