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

namespace com.quararex.types.primitives
{
	// Summary:
	/// Implementation class of the IPrimitiveType interface to support the TIMESPAN primitive definition.
	public class TimespanPrimitive:PrimitiveBase, IPrimitiveType, IComparable {
		/// The actual value for this primitive
		private Timespan _timespan= new Timespan();
		/// Default Constructor
		public TimespanPrimitive () {
		}

		/// Primary Constructor - initializes the primitive with a pre-built timespan
		public TimespanPrimitive (Timespan timespan) {
			_timespan=timespan;
		}

		/// Gets the value of this primitive instance as an untyped Object.
		public Object getValue() {
			return _timespan;
		}

		/// Gets the value of this primitive instance as an strongly typed Object.
		public Timespan getTypedValue() {
			return _timespan;
		}

		/// Gets the value of this primitive instance that is converted into the specified type.
		public T getValue<T>() {
			return convertValue<T>(_timespan);
		}
		
		// Summary:
		//     Gets the BaseType of this primitive
		//
		// Returns:
		//     Returns the BaseType of the current primitive
		public BaseTypes getBaseType() {
			return BaseTypes.TIMESPAN;
		}

		/// Sets the timespan value
		/// <param name="value">The new timespan value for this primitive.</param>
		public void setValue(Timespan value) {
			_timespan=value;
		}

		/// Sets the timespan value
		/// <param name="value">The new timespan value for this primitive.</param>
		public void setValue<T>(T value) {
			_timespan= convertValue<Timespan>(value);
		}

		/// Gets the serialized value of this primitive instance as an Object.
		public Object getSerializedValue() {
			// Uses this.ToString(), not getStringValue(), so the result comes from this object's
			// ToString.
			return this.ToString();
		}

		/// Gets the serialized value of this primitive instance as a JSON element.
		public JToken getJSONSerializedValue() {
			// The JSON form is built from toMap, the map form that fromMap reads in
			// convertFromObject.
			return JObject.FromObject(_timespan.toMap());
		}

		/// The starting time of the timespan
		/// <returns>
		/// The starting time of the timespan
		/// </returns>
		public DateTime? getStart() {
		    return _timespan.getStart();
		}

		/// Sets the starting time of the timespan
		/// <param name="value">The starting time of the timespan  </param>
		public void setStart(DateTime value) {
		    // The start, end and period setters change the held Timespan in place and create no
		    // new one.
		    _timespan.setStart(value);
		}

		/// The ending time of the timespan
		/// <returns>
		/// The ending time of the timespan
		/// </returns>
		public DateTime? getEnd() {
		    return _timespan.getEnd();
		}

		/// Sets the ending time of the timespan
		/// <param name="value">The ending time of the timespan</param>
		public void setEnd(DateTime value) {
		    _timespan.setEnd(value);
		}

		/// The period for the timespan
		public string getPeriod() {
			return _timespan.getPeriod();
		}

		/// Sets the period of the timespan
		/// <param name="value">The period name to be used </param>
		public void setPeriod(string value) {
			_timespan.setPeriod(value);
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
			// The argument must be a Timespan rather than a TimespanPrimitive; any other type
			// fails the cast.
			return this.getTypedValue().CompareTo((Timespan)value);
		}

		public int compare(TimespanPrimitive v1, TimespanPrimitive v2) {
			return v1.getTypedValue().CompareTo(v2.getTypedValue());
		}

		/// Converts this primitive to JSON and writes that to the supplied generator.
		public void writeToGenerator(JsonWriter generator) {
			// Start and end are converted with DateUtilities.ToJavaTime and left out when unset;
			// the period is always written, even when it is null.
			generator.WriteStartObject();
			DateTime? start = _timespan.getStart();
			if ( start != null ) {
				generator.WritePropertyName (Timespan.START);
				generator.WriteValue (DateUtilities.ToJavaTime(_timespan.getStart().Value));
			}
			DateTime? end = _timespan.getEnd();
			if ( end != null ) {
				generator.WritePropertyName (Timespan.END);
				generator.WriteValue (DateUtilities.ToJavaTime(_timespan.getEnd().Value));
			
			}
			generator.WritePropertyName (Timespan.PERIOD);
				generator.WriteValue (_timespan.getPeriod());
			generator.WriteEndObject();
		}

		/// Converts the supplied object into a timespan primitive wrapper.
		public static TimespanPrimitive convertFromObject(Object data) {
			if(data is Timespan) {
				return new TimespanPrimitive((Timespan)data);
			}
			else if (data is String) {
				return new TimespanPrimitive(Timespan.fromString((String)data));
			}
			else if (data is Dictionary<String,Object>) {
				Dictionary<String,Object> props = (Dictionary<String,Object>)data;
				Timespan timespan = Timespan.fromMap(props);
				
				return new TimespanPrimitive(timespan);
			}
			else if (data is JObject) {
				JObject jsonObject = (JObject)data;
				
				// A JObject is read with Timespan.fromJSON.
				Timespan timespan = Timespan.fromJSON(jsonObject);
				
				return new TimespanPrimitive(timespan);
			}
			else if (data is XmlDocument) {
				return TimespanPrimitive.convertFromXML(((XmlDocument)data).DocumentElement);
			}
			
			// Types with no branch above are reported through generateConversionException; null is
			// returned only if that call returns.
			BaseTypes.generateConversionException(data,BaseTypes.TIMESPAN);
			return null;
		}

		/// Clones this primitive
		public IPrimitiveType Clone() {
			// Copied field by field into a new Timespan, so the clone shares no Timespan with this
			// instance. An unset start or end stays unset in the copy.
			TimespanPrimitive clone = new TimespanPrimitive();
			if (this.getStart().HasValue)
				clone.setStart(this.getStart().Value);
			if (this.getEnd().HasValue)
				clone.setEnd(this.getEnd().Value);
			clone.setPeriod(this.getPeriod());
			return clone;
		}

		/// Converts the supplied XMLElement into a primitive wrapper
		public static TimespanPrimitive convertFromXML(XmlElement content) {
			return new TimespanPrimitive(Timespan.fromString(XMLUtilities.getNodeValue(content)));
		}
		
		/// Gets the formatted string value of this primitive
		public string getStringValue() {
			return _timespan.ToString();
		}

		/// Converts the primitive into an XML element of the supplied type.
		public XmlNode convertToXML(XmlElement parent) {
			return parent.OwnerDocument.CreateTextNode(getStringValue());
		}
		
		/// Deserializes the primitive from the supplied data stream
		public static TimespanPrimitive readFromStream(System.IO.Stream dis) {
			Timespan timespan = new Timespan();
			
			NetworkBinaryReader nbr=new NetworkBinaryReader(dis);
			// Stream layout, in this order: start as Int64, end as Int64, then period as a string.
			// -1 marks an absent start or end, and writeToStream must keep the same order.
			long start=nbr.ReadInt64();
			// -1 is reserved as the unset marker, so a time that converts to -1 reads back as
			// unset.
			if (start != -1){
				timespan.setStart(DateUtilities.ToDateTime(start));
			}
			
			long end=nbr.ReadInt64();
			if(end!=-1){
				timespan.setEnd(DateUtilities.ToDateTime(end));
			}
			timespan.setPeriod(nbr.ReadString());
			return new TimespanPrimitive(timespan);
		}

		/// Serializes the primitive into the supplied data stream
		public void writeToStream(System.IO.Stream dos) {
			NetworkBinaryWriter nos=new NetworkBinaryWriter(dos);
			
			DateTime? start=getTypedValue().getStart();
			if ( start == null ) {
				// -1 stands for an unset start; readFromStream treats it the same way.
				nos.Write(-1L);
			} else {
				nos.Write(DateUtilities.ToJavaTime(getTypedValue().getStart().Value));
			}
			DateTime? end = getTypedValue().getEnd();
			if ( end == null ) {
				nos.Write(-1L);
			} else {
				nos.Write(DateUtilities.ToJavaTime(getTypedValue().getEnd().Value));
			}
			// The period is written last because readFromStream reads it after both times.
			nos.Write(getTypedValue().getPeriod());
		}
	}
}
