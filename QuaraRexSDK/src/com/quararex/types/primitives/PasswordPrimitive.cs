/*
 * Holds a password as plain text in memory, encrypts it whenever it is serialized and decrypts it
 * whenever it is read back. Encryption is done through reflection on a SecureData type looked up
 * by name. When that type cannot be found, the text passes through unchanged in both directions.
 * getSerializedValue, the JSON methods, XML and the stream all call getEncryptedValue, while
 * convertFromObject, convertFromXML and readFromStream all call getDecryptedValue, so a write
 * followed by a read restores the original text. Comparison, cloning and getStringValue work on
 * the plain text.
 */
using System;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Reflection;
using com.quararex.common.utils;


namespace com.quararex.types.primitives
{
    public class PasswordPrimitive : PrimitiveBase, IPrimitiveType, System.IComparable
    {
        /// <summary>
        /// Plain text, empty until set.
        /// </summary>
        protected string _value = "";

        public PasswordPrimitive()
        {
        }

        public PasswordPrimitive(string value)
        {
            setValue(value);
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.PASSWORD;
        }

        public object getValue()
        {
            return _value;
        }

        public string getTypedValue()
        {
            return _value;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_value);
        }

        public string getStringValue()
        {
            return _value;
        }

        public void setValue(string value)
        {
            _value = value;
        }

        public void setValue<T>(T value)
        {
            _value = convertValue<string>(value);
        }

        public object getSerializedValue()
        {
            return getEncryptedValue();
        }

        /// <summary>
        /// Type.GetType returns null when the name cannot be resolved. A null result here means
        /// callers skip encryption and use the plain text.
        /// </summary>
        protected static Type getSecureDataInstance()
        {
            try
            {
                return Type.GetType("com.quararex.security.encryption.SecureData");
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// An empty value stays empty and is not encrypted. encryptBase64Shared is invoked as a
        /// static method with the value as its only argument, hence the null target. Any failure,
        /// including a missing method, is rethrown with an "Encrypt ERROR: " prefix and the
        /// original exception as its inner exception.
        /// </summary>
        public string getEncryptedValue()
        {
            String str = "";

            Type securityDataInstance = getSecureDataInstance();
            if (securityDataInstance != null)
            {
                try
                {
                    if (!String.IsNullOrEmpty(_value))
                    {
                        MethodInfo method = securityDataInstance.GetMethod("encryptBase64Shared");
                        str = (string)method.Invoke(null, new object[] { _value });
                    }
                }
                catch (Exception e)
                {
                    String strErr = "Encrypt ERROR: " + e.Message;
                    throw new Exception(strErr, e);
                }
            }
            else
            {
                str = _value;
            }

            return str;
        }

        /// <summary>
        /// Mirrors getEncryptedValue using decryptBase64Shared. Empty input gives an empty string,
        /// and a missing SecureData type returns the input unchanged. Failures are rethrown with a
        /// "Decrypt ERROR: " prefix and the original exception as the inner one.
        /// </summary>
        public static string getDecryptedValue(string encryptedValue)
        {
            String str = "";

            Type securityDataInstance = getSecureDataInstance();
            if (securityDataInstance != null)
            {
                try
                {
                    if (!String.IsNullOrEmpty(encryptedValue))
                    {
                        MethodInfo method = securityDataInstance.GetMethod("decryptBase64Shared");
                        str = (string)method.Invoke(null, new object[] { encryptedValue });
                    }
                }
                catch (Exception e)
                {
                    String strErr = "Decrypt ERROR: " + e.Message;
                    throw new Exception(strErr, e);
                }
            }
            else
            {
                str = encryptedValue;
            }

            return str;
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue(getEncryptedValue());
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue(getEncryptedValue());
        }

        /// <summary>
        /// Compares the plain text with string.CompareTo, which is case-sensitive. The argument
        /// must be a string, not a PasswordPrimitive, or the cast throws InvalidCastException.
        /// </summary>
        public int CompareTo(object value)
        {
            return getTypedValue().CompareTo((string)value);
        }

        public int compare(PasswordPrimitive v1, PasswordPrimitive v2)
        {
            return v1.getTypedValue().CompareTo(v2.getTypedValue());
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            // The CDATA section carries the encrypted text, and convertFromXML decrypts the node
            // value on the way back in.
            return parent.OwnerDocument.CreateCDataSection(getEncryptedValue());
        }

        /// <summary>
        /// Treats every input as encrypted, so strings and the ToString of any other object are
        /// decrypted before they are stored. A null data throws NullReferenceException at ToString.
        /// </summary>
        public static PasswordPrimitive convertFromObject(object data)
        {
            if (data is string)
            {
                return new PasswordPrimitive(PasswordPrimitive.getDecryptedValue((string)data));
            }
            else if (data is XmlDocument)
            {
                return convertFromXML(((XmlDocument)data).DocumentElement);
            }
            return new PasswordPrimitive(PasswordPrimitive.getDecryptedValue(data.ToString()));
        }

        public IPrimitiveType Clone()
        {
            PasswordPrimitive copy = new PasswordPrimitive();
            copy.setValue(_value);
            return copy;
        }

        public static PasswordPrimitive convertFromXML(XmlElement content)
        {
            return new PasswordPrimitive(getDecryptedValue(XMLUtilities.getNodeValue(content)));
        }

        /// <summary>
        /// Reads the string that writeToStream wrote and decrypts it, so the two methods must be
        /// used as a pair.
        /// </summary>
        public static PasswordPrimitive readFromStream(System.IO.Stream dis)
        {
            NetworkBinaryReader nbr = new NetworkBinaryReader(dis);
            return new PasswordPrimitive(PasswordPrimitive.getDecryptedValue(nbr.ReadString()));
        }

        public void writeToStream(System.IO.Stream dos)
        {
            NetworkBinaryWriter nbw = new NetworkBinaryWriter(dos);
            nbw.Write(getEncryptedValue());
        }
    }
}
