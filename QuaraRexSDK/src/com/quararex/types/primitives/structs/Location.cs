using com.quararex.common;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;


namespace com.quararex.types.primitives.structs
{
    /// <summary>
    /// GPS Location class
    /// </summary>
    public class Location
    {
        public static readonly String LATITUDE = "latitude";
        public static readonly String LONGITUDE = "longitude";
        public static readonly String ELEVATION = "elevation";

        public static readonly double DEFAULT_LATITUDE = 0d;
        public static readonly double DEFAULT_LONGITUDE = 0d;
        public static readonly double DEFAULT_ELEVATION = 0d;

        public Double latitude = DEFAULT_LATITUDE;
        public Double longitude = DEFAULT_LONGITUDE;
        public Double elevation = DEFAULT_ELEVATION;

        /// <summary>
        /// Constructor
        /// </summary>
        public Location()
        { }

        /// <summary>
        /// Arguments run longitude first, then latitude. ToString and fromString use the opposite
        /// order and put latitude first.
        /// </summary>
        public Location(double longitude, double latitude) 
            : this(longitude, latitude, 0.0, 0.0, 0.0)
        { }

        public Location(double longitude, double latitude, double elevation)
            : this(longitude, latitude, elevation, 0.0, 0.0)
        { }

        /// <summary>
        /// Only longitude, latitude and elevation are stored. The two trailing arguments exist so
        /// the shorter overloads can chain here.
        /// </summary>
        public Location(double longitude, double latitude, double elevation, double heading, double speed)
        {
            this.longitude = longitude;
            this.latitude = latitude;
            this.elevation = elevation;
        }

        /// <summary>
        /// Gets Longitude
        /// </summary>
        /// <returns>double value</returns>
        public double getLongitude()
        {
            return longitude;
        }

        /// <summary>
        /// Sets Longitude
        /// </summary>
        /// <param name="value">longitude value</param>
        public void setLongitude(double value)
        {
            longitude = value;
        }

        /// <summary>
        /// Gets Latitude
        /// </summary>
        /// <returns>double value</returns>
        public double getLatitude()
        {
            return latitude;
        }

        /// <summary>
        /// Sets Latitude
        /// </summary>
        /// <param name="value">latitude value</param>
        public void setLatitude(double value)
        {
            latitude = value;
        }

        /// <summary>
        /// Gets Elevation
        /// </summary>
        /// <returns>double value</returns>
        public double getElevation()
        {
            return elevation;
        }

        /// <summary>
        /// Sets Elevation
        /// </summary>
        /// <param name="value">elevation value</param>
        public void setElevation(double value)
        {
            elevation = value;
        }

        /// <summary>
        /// Compares this location with an other location
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>-1 for less,0 for equals, and 1 for greater</returns>
        public int CompareTo(object value)
        {
            // A non-Location argument throws InvalidCastException. A null argument throws
            // NullReferenceException inside compare.
            return compare(this, (Location)value);
        }

        /// <summary>
        /// Compares one location to another
        /// </summary>
        /// <param name="v1">value 1</param>
        /// <param name="v2">value 2</param>
        /// <returns>-1 for less, 0 for equals and 1 for greater</returns>
        public int compare(Location v1, Location v2)
        {
            int result;

            // Ordering is longitude, then latitude, then elevation, each step used only on a tie.
            // For example, (10, 5, 0) against (10, 7, 0) ties on longitude, and 5 < 7 makes the
            // result negative.
            result = v1.getLongitude().CompareTo(v2.getLongitude());
            if (result == 0)
            {
                result = v1.getLatitude().CompareTo(v2.getLatitude());
            }
            
            if (result == 0)
            {
                result = v1.getElevation().CompareTo(v2.getElevation());                
            }

            return result;
        }

        /// <summary>
        /// Loads a Location object from a property object
        /// </summary>
        /// <param name="props">property object</param>
        /// <returns>Location object</returns>
        public static Location fromMap(Dictionary<String, Object> props)
        {
            Location value = new Location();
            // Latitude and longitude are required, so a missing key throws KeyNotFoundException.
            // The unboxing cast needs a boxed double exactly; a boxed int or float throws
            // InvalidCastException. Elevation is optional and stays 0 when absent.
            value.setLatitude((double)props[LATITUDE]);
            value.setLongitude((double)props[LONGITUDE]);
            
            if (props.ContainsKey(ELEVATION))
            {
                value.setElevation((double) props[ELEVATION]);
            }

            return value;
        }

        /// <summary>
        /// Loads a Location object from a json object
        /// </summary>
        /// <param name="props">property object</param>
        /// <returns>Location object</returns>
        public static Location fromJSON(JObject props)
        {
            Location value = new Location();
            double lat = DEFAULT_LATITUDE;
            double lon = DEFAULT_LONGITUDE;
            double elev = DEFAULT_ELEVATION;

            // GetValue returns null for an absent key, so each coordinate falls back to 0. Integer
            // JSON tokens also convert through the explicit double cast.
            JValue jvalue = (JValue)props.GetValue(LATITUDE);
            if (jvalue != null)
            {
                lat = (double)jvalue;
            }

            jvalue = (JValue)props.GetValue(LONGITUDE);
            if (jvalue != null)
            {
                lon = (double)jvalue;
            }

            jvalue = (JValue)props.GetValue(ELEVATION);
            if (jvalue != null)
            {
                elev = (double)jvalue;
            }

            value.setLatitude(lat);
            value.setLongitude(lon);
            value.setElevation(elev);

            return value;
        }

        /// <summary>
        /// Creates a map from an object
        /// </summary>
        /// <returns>Dictionary object of values of Location</returns>
        public Dictionary<String, Object> toMap()
        {
            Dictionary<String, Object> map = new Dictionary<String, Object>()
            {
                { LATITUDE, getLatitude() },
                { LONGITUDE, getLongitude() },
                { ELEVATION, getElevation() }
            };
            return map;
        }

        /// <summary>
        /// Creates a json object from an object
        /// </summary>
        /// <returns>JSON object of values of Location</returns>
        public JObject toJSON()
        {
            // JObject.Add throws on a duplicate name. If that happens, the object built so far is
            // returned.
            JObject result = JSONUtilities.createJSON();

            try
            {
                result.Add(LATITUDE, getLatitude());
                result.Add(LONGITUDE, getLongitude());
                result.Add(ELEVATION, getElevation());
            }
            catch(Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Overridden ToString function
        /// </summary>
        /// <returns>string value for Location</returns>
        public override String ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Invariant culture keeps the decimal separator a dot. A comma would collide with the
            // field separator fromString splits on. Example: "47.5,8.25,400".
            sb.Append(latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append(",");
            sb.Append(longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append(",");
            sb.Append(elevation.ToString(System.Globalization.CultureInfo.InvariantCulture));

            return sb.ToString();
        }

        /// <summary>
        /// Elevation is dropped, so fromString on this output gives elevation 0.
        /// </summary>
        public String toShortString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            sb.Append(",");
            sb.Append(longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        /// <summary>
        /// A real point at 0, 0, 0 also returns true, because it cannot be told apart from an unset
        /// Location.
        /// </summary>
        public bool isDefaultValue()
        {
            return latitude == DEFAULT_LATITUDE && longitude == DEFAULT_LONGITUDE && elevation == DEFAULT_ELEVATION;
        }

        /// <summary>
        /// Converts a string value to a Location object
        /// </summary>
        /// <param name="value">Location in string value</param>
        /// <returns>Location object</returns>
        public static Location fromString(String value)
        {
            Location result = new Location();

            // Null input returns 0, 0, 0. Fewer than two tokens throws IndexOutOfRangeException,
            // and a token that is not a number throws FormatException. Tokens after the third are
            // ignored.
            if (value != null)
            {
                string[] tokens = value.Split(",".ToCharArray());
                result.latitude = Double.Parse(tokens[0], System.Globalization.CultureInfo.InvariantCulture);
                result.longitude = Double.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture);                
                if (tokens.Length > 2)
                {
                    result.elevation = Double.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            return result;
        }

        public static Location readFromStream(System.IO.Stream dis)
        {
            NetworkBinaryReader nbr = new NetworkBinaryReader(dis);
            // C# evaluates arguments left to right, so the three reads fill longitude, latitude
            // and elevation in stream order.
            return new Location(nbr.ReadDouble(), nbr.ReadDouble(), nbr.ReadDouble());
        }

        public void writeToStream(System.IO.Stream dos)
        {
            NetworkBinaryWriter nbw = new NetworkBinaryWriter(dos);
            // This order must match readFromStream: longitude, latitude, elevation. Reordering
            // either side swaps coordinates silently.
            nbw.Write(getLongitude());
            nbw.Write(getLatitude());
            nbw.Write(getElevation());
        }
    }
}
