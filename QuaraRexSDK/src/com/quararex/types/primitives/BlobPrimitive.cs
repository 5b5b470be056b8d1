using System;
using System.IO;

using com.quararex.types.collections;
using System.Xml;
using com.quararex.common.exceptions;
using com.quararex.common.utils;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// Wraps a byte array. Its string, JSON and XML forms are Base64 text.
    /// </summary>
    public class BlobPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        #region Object State
        private byte[] _content = new byte[0];
        #endregion

        #region Information
        public BlobPrimitive() { }
        #endregion

        #region Constructors
        public BlobPrimitive(string encodedData) 
        {
            try
            {
                // Decoding errors propagate to the caller.
                _content = new Base64Decoder(encodedData).processBytes();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's array without copying it.
        /// </summary>
        public BlobPrimitive(byte[] bytes) { _content = bytes; }
        /// <summary>
        /// If reading fails, the blob is left empty and the stack trace is printed to the console
        /// instead of throwing.
        /// </summary>
        public BlobPrimitive(Stream byteStream)
        {
            try
            {
                _content = StreamUtilities.readStreamToByteArray(byteStream);
            }
            catch (Exception e)
            {
                _content = new byte[0];
                Console.WriteLine(e.StackTrace);
            }
        }
        #endregion

        #region getBaseType
        /// <summary>
        /// Gets the base type of the object (BaseType.BLOB).
        /// </summary>
        public BaseTypes getBaseType() { return BaseTypes.BLOB; }
        #endregion

        #region getValue
        // BaseType methods
        /// <summary>
        /// Gets the object wrapped in the base type.  Use this method to get the actual value from the base class.
        /// </summary>
        /// <returns>The actual item being wrapped by this class. byte[].</returns>
        public object getValue() { return _content; }
        #endregion

        #region getTypedValue
        /// <summary>
        /// Gets the object wrapped in the base type.  Use this method to get a strongly typed version of the object.
        /// </summary>
        /// <returns>The actual item being wrapped by this class. byte[].</returns>
        public byte[] getTypedValue() { return _content; }
        #endregion

        #region getValue<T>
        /// <summary>
        /// Retrieves the value held in the base type.
        /// </summary>
        /// <returns>The value as the desired type.</returns>
        public T getValue<T>()
        {
            return convertValue<T>(_content);
        }
        #endregion

        #region setValue
        /// <summary>
        /// Sets the value to the specified byte array.
        /// </summary>
        public void setValue(byte[] value)
        {
            _content = value;
        }

        /// <summary>
        /// Sets the value to the specified item.  The value must be a byte[].
        /// If the value is not of type T then value is converted to byte[] 
        /// </summary>
        public void setValue<T>(T value)
        {
            _content = convertValue<byte[]>(value);
        }
        #endregion

        #region getSerializedValue
        // JSON Serialization support methods
        /// <summary>
        /// Retrieves an object corresponding to the serialized value of this instance.
        /// This can then be passed to a json serializer like JSON .NET and considerable checking done too. 
        /// </summary>
        /// <returns>An object if the serialization was successful, otherwise null</returns>
        public object getSerializedValue() { return this.getStringValue(); }
        #endregion

        #region getJSONSerializedValue
        /// <summary>
        /// Serializes the object as a JSON "token" (JValue, JObject or JArray)
        /// </summary>
        /// <returns>JToken</returns>
        public Newtonsoft.Json.Linq.JToken getJSONSerializedValue()
        {
            return new Newtonsoft.Json.Linq.JValue(this.getStringValue());
        }
        #endregion

        #region writeToGenerator
        /// <summary>
        /// Writes the serialized value of this instance directly to the supplied JSON generator.
        /// This should be the fastest possible technique for writing a JSON file if done carefully. 
        /// </summary>
        public void writeToGenerator(Newtonsoft.Json.JsonWriter generator)
        {
            generator.WriteValue(this.getStringValue());
        }
        #endregion

        #region CompareTo
        /// <summary>
        /// See IComparer interface for more details. Does nothing at the moment.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int CompareTo(object value)
        {
            return -1;
        }


        /// <summary>
        /// See ISortComparer interface for more details.
        /// </summary>
        public int compare(BlobPrimitive v1, BlobPrimitive v2)
        {
            // Orders by length only, so two blobs of equal length compare equal whatever their
            // content.
            return v1.getTypedValue().Length.CompareTo(v2.getTypedValue().Length);
        }
        #endregion

        /// <summary>
        /// Create a blob from an object, the string representation is the base64 encoding of the data
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static BlobPrimitive convertFromObject(Object data)
        {
            // A byte[] is kept as is, a string is decoded as Base64, and an XmlDocument is read
            // from its root element's text. Other types are passed to generateConversionException;
            // null is returned only if that call returns.
            if (data is byte[])
                return new BlobPrimitive((byte[])data);
            else if (data is string)
            {
                return new BlobPrimitive((string)data);

            }
            else if (data is XmlDocument) return BlobPrimitive.convertFromXML(((XmlDocument)data).DocumentElement);
            else
                BaseTypes.generateConversionException(data, BaseTypes.IMAGE);
            return null;
        }

        public IPrimitiveType Clone()
        {
            // Copies the bytes so the clone and the original never share an array.
            byte[] temp = new byte[this._content.Length];
            Array.Copy(this._content, temp, this._content.Length);

            return new BlobPrimitive(temp);
        }

        public static BlobPrimitive convertFromXML(XmlElement content)
        {
            return new BlobPrimitive(XMLUtilities.getNodeValue(content));
        }

        public string getStringValue()
        {
            return new Base64Encoder(_content).processString();
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            // Encode to a binary blob type
            return parent.OwnerDocument.CreateTextNode(this.getStringValue());
        }

        #region readFromStream
        /// <summary>
        /// Reads a blob from an input stream and returns the BlobPrimitive representation
        /// </summary>
        public static BlobPrimitive readFromStream(Stream dis)
        {
            // Format: a 32-bit length, then that many raw bytes, as written by writeToStream.
            NetworkBinaryReader dr = new NetworkBinaryReader(dis);
            int size = dr.ReadInt32();
            if (size < 0)
                throw new InvalidDataException("Invalid blob length: " + size);

            // Read in chunks so memory grows only with the data actually received
            MemoryStream buffer = new MemoryStream();
            int remaining = size;
            while (remaining > 0)
            {
                byte[] chunk = dr.ReadBytes(Math.Min(remaining, 8192));
                // An empty chunk means the stream ended before the declared length. No partial
                // blob is returned. Example: a length of 20000 is read as 8192, 8192, then 3616
                // bytes.
                if (chunk.Length == 0)
                    throw new EndOfStreamException("Blob ended after " + (size - remaining) + " of " + size + " bytes");
                buffer.Write(chunk, 0, chunk.Length);
                remaining -= chunk.Length;
            }
            byte[] temp = buffer.ToArray();
            return new BlobPrimitive(temp);
        }
        #endregion

        #region writeToStream
        /// <summary>
        /// Writes a blob to the output stream in the QuaraRex serialized format.
        /// </summary>
        /// <param name="dos">Output stream</param>
        public void writeToStream(Stream dos)
        {
            // The length prefix is a 32-bit int, matching the ReadInt32 in readFromStream.
            int byteArraySize = this.getTypedValue().Length;
            NetworkBinaryWriter bw = new NetworkBinaryWriter(dos);
            bw.Write(byteArraySize);
            bw.Write(this.getTypedValue());
        }
        #endregion
    }
}
