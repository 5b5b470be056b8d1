/*
 * Holds the raw bytes of an image or similar file as an SDK primitive. Bytes come in from Base64
 * text, a byte array, a whole stream or a length-prefixed binary record. They go out as Base64
 * text in JSON, XML and getStringValue, but as raw bytes after an Int32 length in writeToStream.
 * getMimeType guesses the content type from the first few bytes. A failed Base64 decode or stream
 * read leaves the content empty instead of throwing.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Xml;
using System.IO;
using Newtonsoft.Json;
using com.quararex.common;
using com.quararex.common.utils;
using com.quararex.common.exceptions;

namespace com.quararex.types.primitives
{
    public class ImagePrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        /// <summary>
        /// Set to an empty array by the string and stream constructors when they fail. The byte[]
        /// constructor and setValue store whatever array they receive, including null.
        /// </summary>
        private Byte[] _content = new Byte[0];
        public ImagePrimitive() : base() { }
        public ImagePrimitive(string encodedImage)
        {
            // Any decoding failure is swallowed, so bad Base64 text and an empty image look the
            // same afterwards.
            try
            {
                _content = new Base64Decoder(encodedImage).processBytes();
            }
            catch (Exception)
            {
                _content = new Byte[0]; // make it an empty byte[]
            }
        }
        /// <summary>
        /// Tests the leading signature bytes against known formats in a fixed order and falls back
        /// to MIME_TYPE_UNKNOWNIMAGE. The length guard needs at least five bytes, so content of
        /// four bytes or fewer always gives the unknown type, even if it starts with a matching
        /// signature.
        /// </summary>
        public String getMimeType()
        {
            if (_content.Length > 4)
            {
                if (_content[0] == 0xFF && _content[1] == 0xD8 && _content[2] == 0xFF)
                {
                    return RESTAPIConstants.MIME_TYPE_JPG;
                }
                else if (_content[0] == 0x47 && _content[1] == 0x49 && _content[2] == 0x46)
                {
                    return RESTAPIConstants.MIME_TYPE_GIF;
                }
                else if (_content[0] == 0x89 && _content[1] == 0x50 && _content[2] == 0x4E)
                {
                    return RESTAPIConstants.MIME_TYPE_PNG;
                }
                else if (_content[0] == 0x42 && _content[1] == 0x4D)
                {
                    return RESTAPIConstants.MIME_TYPE_BMP;
                }
                else if (_content[0] == 0x3c)
                {
                    // This branch accepts bytes 1 to 3 in either letter case. If they do not
                    // match, no later branch is tried, because the else-if chain has already been
                    // entered, and the result is unknown.
                    if (_content[1] == 0x73 || _content[1] == 0x53)
                    {
                        if (_content[2] == 0x76 || _content[2] == 0x56)
                        {
                            if (_content[3] == 0x67 || _content[3] == 0x47)
                            {
                                return RESTAPIConstants.MIME_TYPE_SVG;
                            }
                        }
                    }
                }
                else if (_content[0] == 0x25 && _content[1] == 0x50 && _content[2] == 0x44 && _content[3] == 0x46)
                {
                    return RESTAPIConstants.MIME_TYPE_PDF;
                }
                else if (_content[0] == 0x50 &&_content[1] == 0x4B && _content[2] == 0x03 && _content[3] == 0x04) //PK 3 4
                {
                    return RESTAPIConstants.MIME_TYPE_ZIP;
                }
                else if (_content[0] == 0x50 && _content[1] == 0x4B && _content[2] == 0x05 && _content[3] == 0x06) //PK 5 6
                {
                    return RESTAPIConstants.MIME_TYPE_ZIP;
                }
                else if (_content[0] == 0x50 && _content[1] == 0x4B && _content[2] == 0x07 && _content[3] == 0x08) //PK 7 8
                {
                    return RESTAPIConstants.MIME_TYPE_ZIP;
                }
            }

            return RESTAPIConstants.MIME_TYPE_UNKNOWNIMAGE;
        }

        public ImagePrimitive(byte[] bytes)
        {
            // Stores the caller's array without copying it, so later changes to that array show
            // through this primitive.
            _content = bytes;
        }

        public ImagePrimitive(Stream byteStream)
        {
            try
            {
                _content = StreamUtilities.readStreamToByteArray(byteStream);
            }
            catch (Exception ioe)
            {
                _content = new Byte[0]; // make it an empty byte[]
                // The failure is only printed to the console, and the object is still built with
                // empty content.
                Console.WriteLine(ioe.StackTrace);
            }
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.IMAGE;
        }

        public object getValue()
        {
            return _content;
        }

        public byte[] getTypedValue()
        {
            return _content;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_content);
        }

        public void setValue(byte[] value)
        {
            _content = value;
        }

        public void setValue<T>(T value)
        {
            _content = convertValue<Byte[]>(value);
        }

        public object getSerializedValue()
        {
            // Serializes as Base64 text rather than as the byte array.
            return getStringValue();
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue(getStringValue());
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue(getStringValue());
        }

        public int CompareTo(Object value)
        {
            return -1;
        }

        public int compare(ImagePrimitive v1, ImagePrimitive v2)
        {
            // Orders only by byte count, so two different images of equal length compare as 0.
            return v1.getTypedValue().Length.CompareTo(v2.getTypedValue().Length);
        }

        public static ImagePrimitive convertFromObject(object data)
        {
            if (data is byte[])
            {
                return new ImagePrimitive((byte[])data);
            }else if (data is string)
            {
                return new ImagePrimitive((string)data);
            }
            else if (data is XmlElement)
            {
                return convertFromXML((XmlElement)data);
            }
            else
            {                
                BaseTypes.generateConversionException(data, BaseTypes.IMAGE);
            }

            return null;
        }

        public IPrimitiveType Clone()
        {
            // Copies the bytes so the clone and the original do not share one array.
            byte[] data = new byte[this._content.Length];
            Array.Copy(this._content, data, this._content.Length);
            return new ImagePrimitive(data);
        }

        public static ImagePrimitive convertFromXML(XmlElement content)
        {
            return new ImagePrimitive(XMLUtilities.getNodeValue(content));
        }

        public string getStringValue()
        {
            return new Base64Encoder(this._content).processString();
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static ImagePrimitive readFromStream(Stream dis)
        {
            NetworkBinaryReader reader = new NetworkBinaryReader(dis);
            int length= reader.ReadInt32();
            // A negative prefix is rejected before any bytes are read, while zero gives an empty
            // image.
            if (length < 0)
            {
                throw new InvalidDataException("Invalid image length: " + length);
            }
            byte[] bytes = readBytes(reader, length);
            return new ImagePrimitive(bytes);
        }

        /// <summary>
        /// Reads up to length bytes and may return fewer if the stream ends. A length up to 81920
        /// takes one ReadBytes call. A longer one is read in chunks, so the buffer grows only as
        /// bytes actually arrive. For length 200000 the requests are 81920, 81920 and 36160. If a
        /// chunk comes back short, the loop stops and the result is shorter than the declared
        /// length.
        /// </summary>
        private static byte[] readBytes(NetworkBinaryReader reader, int length)
        {
            const int chunkSize = 81920;
            if (length <= chunkSize)
            {
                return reader.ReadBytes(length);
            }
            using (MemoryStream buffer = new MemoryStream())
            {
                int remaining = length;
                while (remaining > 0)
                {
                    int requested = Math.Min(remaining, chunkSize);
                    byte[] chunk = reader.ReadBytes(requested);
                    buffer.Write(chunk, 0, chunk.Length);
                    // Subtracting the length actually read, not the length requested, keeps
                    // remaining exact.
                    remaining -= chunk.Length;
                    if (chunk.Length < requested)
                    {
                        break;
                    }
                }
                return buffer.ToArray();
            }
        }

        public void writeToStream(Stream dos)
        {
            byte[] data = this.getTypedValue();
            int length= data.Length;
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);
            // The Int32 length written first is the prefix that readFromStream checks before it
            // reads the bytes.
            writer.Write(length);
            writer.Write(data);
        }

        
    }
}
