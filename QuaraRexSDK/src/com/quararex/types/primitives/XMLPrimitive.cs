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


namespace com.quararex.types.primitives
{
	// Summary:
	/// Implementation class of the IPrimitiveType interface to support the XML primitive definition.
	public class XMLPrimitive:PrimitiveBase, IPrimitiveType, IComparable {
		/// The actual value for this primitive
		private XmlDocument _xmldoc;

		/// Default Constructor
		public XMLPrimitive () {
			// The default value is an empty document with no root element.
			try {
				_xmldoc = new XmlDocument();
			} catch ( Exception ) {
				_xmldoc=null;
			}
		}

		/// Primary Constructor - initializes the primitive with a pre-built xml string
		public XMLPrimitive (String xmlString) {
			try {
				_xmldoc = new XmlDocument();
				// With no resolver, no external resources are fetched while the string is parsed.
				_xmldoc.XmlResolver = null;
				_xmldoc.LoadXml(xmlString);
			}
			catch (Exception) when (String.IsNullOrEmpty(xmlString)) {
				_xmldoc=null;
			}
		}

		/// Primary Constructor - initializes the primitive with a pre-built xml document
		public XMLPrimitive (XmlDocument doc) {
			_xmldoc=doc;
		}

		// Summary:
		//     Gets a the BaseType of this primitive
		//
		// Returns:
		//     Returns the BaseType of the current primitive
		public BaseTypes getBaseType() {
			return BaseTypes.XML;
		}

		/// Gets the value of this primitive instance as an untyped Object.
		public Object getValue() {
			return _xmldoc;
		}

		/// Gets the value of this primitive instance as an strongly typed Object.
		public XmlDocument getTypedValue() {
			return _xmldoc;
		}
		
		/// Gets the value of this primitive instance that is converted into the specified type.
		public T getValue<T>() {
			return convertValue<T>(_xmldoc);
		}
		
		/// Sets the XML document.
		/// <param name="doc">The new XML document.</param>
		public void setValue(XmlDocument doc) {
	        _xmldoc=doc;
		}

		/// Sets the XML document.
		/// <param name="value">The new XML document.</param>
		public void setValue<T>(T value) {
		    _xmldoc=convertValue<XmlDocument>(value);
		}

		/// Gets the serialized value of this primitive instance as an Object.
		public Object getSerializedValue() {
			return this.getStringValue();
		}

		/// Gets the serialized value of this primitive instance as a JSON element.
		public JToken getJSONSerializedValue() {
			return new JValue(XMLUtilities.outerXML(_xmldoc));
		}

		/// Converts this primitive to JSON and writes that to the supplied generator.
		public void writeToGenerator(JsonWriter generator) {
			generator.WriteValue(XMLUtilities.outerXML(_xmldoc));
		}
		
		// Summary:
		//     Compares this primitive to the supplied object.
		//
		// Parameters:
		//   value:
		//     The value comparison to be made as an Object.
		//
		// Returns:
		//     Always -1, XML documents are not ordered.
		public int CompareTo(Object value) {
			return -1;
		}

		public int compare(XMLPrimitive v1, XMLPrimitive v2) {
			// Returns the same fixed -1 as CompareTo.
			return -1;
		}

		/// Converts the supplied object into a XML primitive wrapper.
		public static XMLPrimitive convertFromObject(Object data) {

		  if(data is XmlDocument) {
		    return new XMLPrimitive((XmlDocument)data);
		  }
		  else if (data is XmlNode) {
		    // A node that is not a document is deep-imported into a new document as its root. The
		    // caller's node is copied, not moved.
		    XmlDocument doc=XMLUtilities.createDocument();
		    doc.AppendChild(doc.ImportNode((XmlNode)data, true));
		    return new XMLPrimitive(doc);
		  }
		  else if (data is String) {
				return new XMLPrimitive((String)data);
		  }
		  
		  BaseTypes.generateConversionException(data,BaseTypes.XML);
		  return null;
		}

		/// Clones this primitive
		public IPrimitiveType Clone() {
			// The document is deep-cloned; a null document stays null in the clone.
			return new XMLPrimitive((XmlDocument)_xmldoc?.CloneNode(true));
		}

		/// Converts the supplied XMLElement into a primitive wrapper
		public static XMLPrimitive convertFromXML(XmlElement content) {
		    XmlDocument doc=XMLUtilities.createDocument();
			// The element is deep-imported into a new document and becomes its root, so the
			// caller's tree is left as it was.
			XmlElement imported=(XmlElement)doc.ImportNode(content,true);
			doc.AppendChild(imported);
			
			return new XMLPrimitive(doc);
		}
		
		/// Gets the formatted string value of this primitive
		public string getStringValue() {
		    return XMLUtilities.outputXMLDoc(_xmldoc);
		}

		/// Converts the primitive into an XML element of the supplied type.
		public XmlNode convertToXML(XmlElement parent) {
			// Returns null when there is no document or no root element, so callers must handle
			// null.
			if(_xmldoc != null && _xmldoc.DocumentElement!=null) {
				return parent.OwnerDocument.ImportNode(_xmldoc.DocumentElement, true);
			}
			return null;
		}
		
		/// Deserializes the primitive from the supplied data stream
		public static XMLPrimitive readFromStream(System.IO.Stream dis) {
			NetworkBinaryReader nbr=new NetworkBinaryReader(dis);
			// The stream holds one string, the getStringValue text that writeToStream writes, and
			// it is parsed back with createDocument.
			return new XMLPrimitive(XMLUtilities.createDocument(nbr.ReadString()));
		}

		/// Serializes the primitive into the supplied data stream
		public void writeToStream(Stream dos) {
			NetworkBinaryWriter nbw=new NetworkBinaryWriter(dos);
			nbw.Write(getStringValue());
		}
		
		public static readonly String DOCUMENT="document";
	}
}
