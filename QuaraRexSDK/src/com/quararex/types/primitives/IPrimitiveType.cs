using System;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using System.Xml;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// A typed value that can be cloned, compared, and written as JSON, XML or to a stream.
    /// getBaseType names its type.
    /// </summary>
    public interface IPrimitiveType : IComparable
    {
        IPrimitiveType Clone();

        Object getSerializedValue();

        JToken getJSONSerializedValue();

        String getStringValue();

        /// <summary>
        /// Returns the underlying value as the requested type.
        /// </summary>
        /// <typeparam name="T">The requested type.</typeparam>
        ///<returns>A value of the requested type.</returns>
        T getValue<T>();

        /// <summary>
        /// Returns the underlying value as an object.
        /// </summary>
        Object getValue();

        void setValue<T>(T value);

		BaseTypes getBaseType();

		XmlNode convertToXML(XmlElement parent);

		void writeToStream(Stream dos);

        void writeToGenerator(JsonWriter generator);

    }
}
