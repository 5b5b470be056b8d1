/*
 * Wraps a Location as a typed primitive and converts it to and from the forms the SDK exchanges: a
 * "latitude,longitude,elevation" string, a JSON object, a dictionary, XML text and a binary
 * stream. The static convertFromObject, convertFromXML and readFromStream hand all parsing to
 * Location, and the outbound methods read the wrapped value through getTypedValue. The Location
 * constructor, setValue and the Location branch of convertFromObject keep the caller's instance
 * rather than a copy, so edits made through getTypedValue are seen by every holder of that
 * reference. Clone copies the coordinates into a separate instance.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.Generic;
using com.quararex.common.utils;
using com.quararex.types.primitives.structs;


namespace com.quararex.types.primitives
{
    public class LocationPrimitive : PrimitiveBase, IPrimitiveType, System.IComparable
    {
        /// <summary>
        /// Starts as a fresh Location with default coordinates, so the parameterless constructor
        /// and Clone can set its fields in place.
        /// </summary>
        private Location _location = new Location();

        public LocationPrimitive()
        {
        }

        public LocationPrimitive(Location location)
        {
            // Keeps the caller's reference, so later edits to that Location show through this
            // primitive.
            _location = location;
        }

        public LocationPrimitive(double latitude, double longitude, double elevation)
        {
            _location.setLatitude(latitude);
            _location.setLongitude(longitude);
            _location.setElevation(elevation);
        }

        public LocationPrimitive(double latitude, double longitude, double elevation, string units, double heading, double speed)
        {
            _location.setLatitude(latitude);
            _location.setLongitude(longitude);
            _location.setElevation(elevation);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.LOCATION;
        }

        public object getSerializedValue()
        {
            return _location.ToString();
        }

        public JToken getJSONSerializedValue()
        {
            return _location.toJSON();
        }

        /// <summary>
        /// Writes the same three keys that Location.fromJSON reads, e.g.
        /// {"latitude":45.5,"longitude":-73.6,"elevation":10}, so the output can come back through
        /// convertFromObject once it is parsed into a JObject.
        /// </summary>
        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteStartObject();
            generator.WritePropertyName(Location.LATITUDE);
            generator.WriteValue(getTypedValue().getLatitude());
            generator.WritePropertyName(Location.LONGITUDE);
            generator.WriteValue(getTypedValue().getLongitude());
            generator.WritePropertyName(Location.ELEVATION);
            generator.WriteValue(getTypedValue().getElevation());
            generator.WriteEndObject();
        }

        public object getValue()
        {
            return _location;
        }

        public Location getTypedValue()
        {
            return _location;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_location);
        }

        /// <summary>
        /// The argument must be a Location, not a LocationPrimitive, or the cast throws
        /// InvalidCastException. Location orders by longitude first, then latitude, then elevation.
        /// </summary>
        public int CompareTo(object value)
        {
            return getTypedValue().CompareTo((Location)value);
        }

        public int compare(LocationPrimitive v1, LocationPrimitive v2)
        {
            return v1.getTypedValue().CompareTo(v2.getTypedValue());
        }

        public override string ToString()
        {
            return _location.ToString();
        }

        /// <summary>
        /// Copies the three coordinates into the new instance's own Location, so unlike setValue
        /// the copy shares no state with this one.
        /// </summary>
        public IPrimitiveType Clone()
        {
            LocationPrimitive copy = new LocationPrimitive();
            copy.getTypedValue().setLongitude(getTypedValue().getLongitude());
            copy.getTypedValue().setLatitude(getTypedValue().getLatitude());
            copy.getTypedValue().setElevation(getTypedValue().getElevation());
            return copy;
        }

        /// <summary>
        /// Dispatches on the runtime type. Strings use Location.fromString, where "45.5,-73.6"
        /// gives elevation 0 and "45.5,-73.6,10" gives 10. Dictionaries need latitude and longitude
        /// keys holding boxed doubles and may omit elevation. JSON objects fall back to 0 for any
        /// missing key.
        /// </summary>
        public static LocationPrimitive convertFromObject(object data)
        {
            if (data is string)
            {
                return new LocationPrimitive(Location.fromString((string)data));
            }
            else if (data is Location)
            {
                return new LocationPrimitive((Location)data);
            }
            else if (data is JObject)
            {
                JObject jsonObj = (JObject)data;
                Location loc = Location.fromJSON(jsonObj);
                return new LocationPrimitive(loc);
            }
            else if (data is Dictionary<string, object>)
            {
                Dictionary<string, object> map = (Dictionary<string, object>)data;
                Location loc = Location.fromMap(map);
                return new LocationPrimitive(loc);
            }
            else if (data is XmlDocument)
            {
                return convertFromXML(((XmlDocument)data).DocumentElement);
            }
            // Any other type, including null, reaches this call, and null is returned after it.
            BaseTypes.generateConversionException(data, BaseTypes.LOCATION);
            return null;
        }

        public string getStringValue()
        {
            return _location.ToString();
        }

        /// <summary>
        /// Expects the element text in the latitude,longitude,elevation form that convertToXML
        /// produces through getStringValue.
        /// </summary>
        public static LocationPrimitive convertFromXML(XmlElement content)
        {
            return new LocationPrimitive(Location.fromString(XMLUtilities.getNodeValue(content)));
        }

        /// <summary>
        /// The node is created in parent's document but not appended to it; attaching it is left to
        /// the caller.
        /// </summary>
        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public void setValue(Location value)
        {
            _location = value;
        }

        public void setValue<T>(T value)
        {
            _location = convertValue<Location>(value);
        }

        /// <summary>
        /// Reads three doubles in the order writeToStream writes them: longitude, latitude,
        /// elevation. This order matches the Location constructor's parameter order.
        /// </summary>
        public static LocationPrimitive readFromStream(System.IO.Stream dis)
        {
            return new LocationPrimitive(Location.readFromStream(dis));
        }

        public void writeToStream(System.IO.Stream dos)
        {
            getTypedValue().writeToStream(dos);
        }
    }
}
