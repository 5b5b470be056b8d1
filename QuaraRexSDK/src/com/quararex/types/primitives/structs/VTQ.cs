using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives.structs {
	/// Class that holds a value together with its time and quality
	public class VTQ:ICloneable {
		protected IPrimitiveType _value=null;
		/// <summary>
		/// new DateTime() is DateTime.MinValue, which stays the time until something sets it.
		/// </summary>
		protected DateTime _time = new DateTime();
		protected QualityStatus _quality = QualityStatus.UNKNOWN;

		public static readonly string VALUE = "value";
		public static readonly string TIME = "time";
		public static readonly string QUALITY = "quality";

		/// Default constructor - allows base value of null
		public VTQ() {
		}

		/// Primary constructor - initializes to the default value of the supplied type.
		public VTQ(BaseTypes baseType) {
			// Only the value is initialised. Time stays MinValue and quality stays UNKNOWN, unlike
			// the value-only constructor, which stamps now and GOOD.
			_value=BaseTypes.GetDefault(baseType);
		}
		
		/// Constructs a VTQ object from a base type object, calls DateTime.UtcNow to set time.
		public VTQ(IPrimitiveType value) {
			this._value=value;
			_time=DateTime.UtcNow;
			_quality=QualityStatus.GOOD;
		}
		
		/// Constructs a VTQ object from a provided value, time, and quality
		public VTQ(IPrimitiveType value, DateTime time, QualityStatus quality) {
			this._value=value;
			this._time = time;
			// A null quality is stored as GOOD. With the same guard in setQuality, the assignments
			// shown never leave quality null.
			if(quality == null)
				this._quality = QualityStatus.GOOD;
			else
				this._quality = quality;
		}
		
		/// Sets the VTQ to the supplied value.
		/// <param name="vtqValue">The new VTQ value</param>
		public void setVTQ(VTQ vtqValue) {
			// The source's value object is shared, not copied. Clone gives an independent copy.
			this.setValue(vtqValue.getValue());
			this.setQuality(vtqValue.getQuality());
			this.setTime(vtqValue.getTime());
		}
		
		/// <returns>
		/// The value
		/// </returns>
		public IPrimitiveType getValue() {
			return _value;
		}

		/// Sets the value
		/// <param name="value">The value</param>
		public void setValue(IPrimitiveType value) {
			_value = value;
		}

		/// Sets the quality.
		/// <param name="quality">The quality.</param>
		public void setQuality(QualityStatus quality) {
			if(quality == null)
				this._quality = QualityStatus.GOOD;
			else
				this._quality = quality;
		}

		/// <returns>
		/// the quality of the measurement, as defined by the enumeration constant:
		/// QualityStatus
		/// </returns>
		public QualityStatus getQuality() {
			return _quality;
		}

		/// Sets the time.
		/// <param name="time">The new time.</param>
		public void setTime(DateTime time) {
			_time = time;
		}

		/// Gets the time.
		/// <returns>
		/// The time.
		/// </returns>
		public DateTime getTime() {
			return _time;
		}

		/// Constructs a VTQ value collection
		public ValueCollection toValueCollection() {
			ValueCollection map = new ValueCollection();

			// A null value is left out, but quality and time are always present. Cloning keeps the
			// map from aliasing this VTQ's value.
			if (_value != null)
				map.Add(VTQ.VALUE, _value.Clone());
			map.Add(VTQ.QUALITY, new StringPrimitive(_quality.name()));
			map.Add(VTQ.TIME, new DatetimePrimitive(_time));

			return map;
		}

		/// Constructs an info table with one row containing the VTQ value
		public InfoTable toInfoTable() {
			InfoTable vtqList = new InfoTable();
			// The field type comes from the value, so a null value throws NullReferenceException
			// here.
			vtqList.addField(new FieldDefinition(VALUE, _value.getBaseType()));
			vtqList.addField(new FieldDefinition(QUALITY, BaseTypes.STRING));
			vtqList.addField(new FieldDefinition(TIME, BaseTypes.DATETIME));

			vtqList.addRow(toValueCollection());

			return vtqList;
		}

		public int CompareTo(Object value) {
			return compare(this, (VTQ)value);
		}

		public int compare(VTQ v1, VTQ v2) {
			// Order is time, then quality, then value. Values are compared only on a tie, so a
			// null value on the left then throws.
			int diff = v1.getTime().CompareTo(v2.getTime());
			if (diff == 0) 
				diff=v1.getQuality().CompareTo(v2.getQuality());
			if (diff == 0) 
				diff = v1.getValue().CompareTo(v2.getValue());
			return diff;

		}

		public static VTQ fromMapTyped(BaseTypes baseType, Dictionary<String, Object> props) {
			VTQ	vtq = new VTQ();
			// A missing value key throws KeyNotFoundException. Time must be a boxed long of epoch
			// milliseconds, otherwise InvalidCastException. A missing or null time uses now. An
			// unknown quality name gives UNKNOWN, while an absent quality gives GOOD.
			vtq.setValue(BaseTypes.ConvertToPrimitive(props[VTQ.VALUE], baseType));

			if(props.ContainsKey(VTQ.TIME) && props[VTQ.TIME] != null)
				vtq.setTime(DateUtilities.ToDateTime((long)props[VTQ.TIME]));
			else
				vtq.setTime(DateTime.UtcNow);

			if(props.ContainsKey(VTQ.QUALITY) && props[VTQ.QUALITY] != null) {
				try {
					vtq.setQuality(QualityStatus.valueOf((String)props[VTQ.QUALITY]));
				} catch (Exception) {
					vtq.setQuality(QualityStatus.UNKNOWN);
				}
			}
			else {
				vtq.setQuality(QualityStatus.GOOD);
			}

			return vtq;
		}

		public static JObject toJSON(VTQ vtq)
		{
			JObject obj = JSONUtilities.createJSON();
			obj.Add(VTQ.VALUE, vtq.getValue().getJSONSerializedValue());
			obj.Add(VTQ.QUALITY, vtq.getQuality().name());
			// Time is written as epoch milliseconds and quality by name, the forms fromJSONTyped
			// reads back.
			obj.Add(VTQ.TIME, DateUtilities.ToJavaTime(vtq.getTime()));
			return obj;
		}

		/* from JSON, need to know the value type */
		public static VTQ fromJSONTyped(BaseTypes baseType, JObject jsonObject) {
			VTQ vtq = new VTQ();
			vtq.setValue(BaseTypes.ConvertToPrimitive(jsonObject[VTQ.VALUE], baseType));

			if(jsonObject[VTQ.TIME] != null)
				vtq.setTime(DateUtilities.ToDateTime(jsonObject.Value<long>(VTQ.TIME)));
			else
				vtq.setTime(DateTime.UtcNow);
			if(jsonObject[VTQ.QUALITY] != null) {
				try {
					vtq.setQuality(QualityStatus.valueOf(jsonObject.Value<String>(VTQ.QUALITY)));
				} catch (Exception) {
					vtq.setQuality(QualityStatus.UNKNOWN);
				}
			}
			else {
				vtq.setQuality(QualityStatus.GOOD);
			}

			return vtq;
		}

		/* from XML, need to know the value type */
		public static VTQ fromXMLTyped(BaseTypes baseType, XmlElement eValue) {
			VTQ vtq = new VTQ();

			try {
				IPrimitiveType value = BaseTypes.ConvertXMLToPrimitive(eValue, baseType);
				vtq.setValue(value);
			} catch (Exception) {
				// Every conversion failure surfaces as this one exception and message.
				throw new Exception("Invalid Property Value Provided");
			}

			string ts = eValue.GetAttribute(VTQ.TIME);
			string qual = eValue.GetAttribute(VTQ.QUALITY);
			// A bad time attribute falls back to now instead of failing, unlike a bad value.
			if(StringUtilities.isNonEmpty(ts)) {
				try {
					vtq.setTime(DateUtilities.parseDateTime(ts));
				} catch (Exception) {
					vtq.setTime(DateTime.UtcNow);
				}
			}
			else {
				vtq.setTime(DateTime.UtcNow);
			}
			if(StringUtilities.isNonEmpty(qual)) {
				try {
					vtq.setQuality(QualityStatus.valueOf(qual));
				} catch (Exception) {
					vtq.setQuality(QualityStatus.UNKNOWN);
				}
			}
			else {
				vtq.setQuality(QualityStatus.GOOD);
			}

			return vtq;
		}

		public XmlNode toXMLTyped(XmlElement parent, String name) {
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			return element;
		}

		/// <summary>
		/// The primitive is unwrapped to its raw value, so a null value throws
		/// NullReferenceException.
		/// </summary>
		public Dictionary<String, Object> toMap() {
			return new Dictionary<String, Object>
			{
				{ VTQ.VALUE, getValue().getValue() },
																{ VTQ.TIME, DateUtilities.ToJavaTime(getTime()) },
																{ VTQ.QUALITY, getQuality().name() }
			};
		}

		/// Tostring implementation
		public override String ToString() {
			StringBuilder value = new StringBuilder();
			value.Append(getValue() != null ? getValue().getStringValue() : "");
			value.Append(",");
			value.Append(DateUtilities.formatDateTime(getTime()));
			value.Append(",");
			value.Append(getQuality().name());
			value.Append(",");
			// The trailing comma makes four tokens. fromStringTyped needs at least three and
			// ignores the extra. A value whose text contains a comma shifts every field after it.
			return value.ToString();
		}
		
		/// Implementation of the ICloneable interface for cloning a VTQ
		public object Clone() {
			// Time is a value type and is copied. The value is cloned through its own Clone, and a
			// null value stays null.
			VTQ clone = new VTQ();
			clone.setQuality(getQuality());
			clone.setTime(getTime());
			if ( getValue() != null ) {
				clone.setValue(getValue().Clone());
			}
			return clone;
		}
		
		/// Used to convert a VTQ from a string.
		public static VTQ fromStringTyped(BaseTypes baseType, String value) {
			VTQ vtq = new VTQ();

			// Blank fields keep the parameterless defaults: null value, MinValue time and UNKNOWN
			// quality, not the GOOD the map and JSON loaders use. Fewer than three tokens, or null
			// input, return those defaults unchanged.
			if(value != null) {
				string[] values = value.Split(",".ToCharArray());

				if(values.Length >= 3) {
					if(values[0].Trim().Length > 0) {
						try {
							vtq.setValue(BaseTypes.ConvertToPrimitive(values[0], baseType));
						} catch (Exception) {
							vtq.setValue(null);
						}
					}

					if(values[1].Trim().Length > 0) {
						try {
							vtq.setTime(DateUtilities.parseDateTime(values[1]));
						} catch (Exception) {
							vtq.setTime(DateTime.UtcNow);
						}
					}

					if(values[2].Trim().Length > 0) {
						try {
							vtq.setQuality(QualityStatus.valueOf(values[2]));
						} catch (Exception) {
							vtq.setQuality(QualityStatus.UNKNOWN);
						}
					}
				}
			}

			return vtq;
		}
	}
}
