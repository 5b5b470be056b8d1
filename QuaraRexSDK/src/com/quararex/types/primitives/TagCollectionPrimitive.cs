using System;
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
	/// Implementation class of the IPrimitiveType interface to support the TAG_COLLECTION primitive definition.
	public class TagCollectionPrimitive:PrimitiveBase, IPrimitiveType, IComparable {
		
		/// The actual value for this primitive
		private TagCollection _tagCollection=new TagCollection();
		/// Default Constructor
		public TagCollectionPrimitive () {
			
		}

		/// Primary Constructor - initializes the primitive with a pre-built tag collection
		public TagCollectionPrimitive (TagCollection tagCollection) {
			_tagCollection=tagCollection;
		}

		/// Gets the value of this primitive instance as an untyped Object.
		public Object getValue() {
			return _tagCollection;
		}

		/// Gets the value of this primitive instance as an strongly typed Object.
		public TagCollection getTypedValue() {
			return _tagCollection;
		}
		
		// Summary:
		//     Gets the BaseType of this primitive
		//
		// Returns:
		//     Returns the BaseType of the current primitive
		public BaseTypes getBaseType() {
			return BaseTypes.TAGS;
		}

		/// Gets the value of this primitive instance that is converted into the specified type.
		public T getValue<T>() {
			return convertValue<T>(_tagCollection);
		}

		/// Sets the tag collection value
		/// <param name="value">The new value of the tag collection</param>
		public void setValue(TagCollection value) {
			_tagCollection=value;
		}

		/// Sets the tag collection value
		/// <param name="value">The new value of the tag collection</param>
		public void setValue<T>(T value) {
			_tagCollection=convertValue<TagCollection>(value);
		}

		/// Gets the serialized value of this primitive instance as an Object.
		public Object getSerializedValue() {
			// The serialized value is the string form, the same text as getStringValue.
			return this.getStringValue();
		}

		/// Gets the serialized value of this primitive instance as a JSON element.
		public JToken getJSONSerializedValue() {
			try {
				// If toJSON throws, an empty JSON value from JSONUtilities.createJSON is returned
				// and the exception is not passed on.
				return _tagCollection.toJSON();
			}
			catch (Exception) {
				return JSONUtilities.createJSON();
			}
		}

		/// Converts this primitive to JSON and writes that to the supplied generator.
		public void writeToGenerator(JsonWriter generator) {
			// Written as an array of objects with "vocabulary" and "vocabularyTerm" members, e.g.
			// [{"vocabulary":"a","vocabularyTerm":"b"}]. An empty collection gives [].
			generator.WriteStartArray();
			
            foreach (TagLink tagItem in getTypedValue())
            {
                generator.WriteStartObject();
                generator.WritePropertyName("vocabulary");
                generator.WriteValue(tagItem.vocabulary);
                generator.WritePropertyName("vocabularyTerm");
                generator.WriteValue(tagItem.vocabularyTerm);
                generator.WriteEndObject();
            }

		    generator.WriteEndArray();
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
		public int CompareTo(object value) {
			// The argument must be a TagCollection rather than a TagCollectionPrimitive; any other
			// type fails the cast.
			return this.getTypedValue().compareTo((TagCollection)value);
		}
		
		public int compare(TagCollectionPrimitive v1, TagCollectionPrimitive v2) {
			return v1.getTypedValue().compareTo(v2.getTypedValue());
		}

		/// Converts the supplied object into a tag collection primitive wrapper.
		public static TagCollectionPrimitive convertFromObject(Object data) {
			  if(data is TagCollection) {
			    return new TagCollectionPrimitive((TagCollection)data);
			  }
			  else if (data is String) {
			    // Strings are parsed with TagCollection.fromString, the same parser used for XML
			    // and stream input.
			    return new TagCollectionPrimitive(TagCollection.fromString((String)data));
			  }
			  else if (data is JArray) {
			    TagCollection tagCollection = TagCollection.fromJSON((JArray)data);
			    return new TagCollectionPrimitive(tagCollection);
			  }
			  else if (data is XmlDocument) {
				return TagCollectionPrimitive.convertFromXML(((XmlDocument)data).DocumentElement);
			  }
			  // Types with no branch above are reported through generateConversionException; null
			  // is returned only if that call returns.
			  BaseTypes.generateConversionException(data,BaseTypes.TAGS);
			  return null;
		}

		/// Clones this primitive
		public IPrimitiveType Clone() {
			// The collection is cloned, so the copy does not hand out the same collection instance
			// as this primitive.
			return new TagCollectionPrimitive((TagCollection)getTypedValue().Clone());
		}

		/// Converts the supplied XMLElement into a primitive wrapper
		public static TagCollectionPrimitive convertFromXML(XmlElement content) {
			// Reads text written by convertToXML, so fromString must accept what ToString
			// produces.
			return new TagCollectionPrimitive(TagCollection.fromString(XMLUtilities.getNodeValue(content)));
		}
		
		/// Gets the formatted string value of this primitive
		public string getStringValue() {
			return _tagCollection.ToString();
		}

		/// Converts the primitive into an XML element of the supplied type.
		public XmlNode convertToXML(XmlElement parent) {
			return parent.OwnerDocument.CreateTextNode(getStringValue());
		}
		
		/// Deserializes the primitive from the supplied data stream
		public static TagCollectionPrimitive readFromStream(System.IO.Stream dis) {
            NetworkBinaryReader nbr = new NetworkBinaryReader(dis);
			// The stream holds the collection's ToString text, so a round trip depends on
			// fromString accepting that text.
			return new TagCollectionPrimitive(TagCollection.fromString(nbr.ReadString()));
		}

		/// Serializes the primitive into the supplied data stream
		public void writeToStream(Stream dos) {
			NetworkBinaryWriter nbw = new NetworkBinaryWriter(dos);
			nbw.Write(getStringValue());
		}
	}
}
