using System;
using System.IO;
using System.Web;
using System.Text;
using System.Linq;
using com.quararex.common;

namespace com.quararex.common.utils
{
    public class StringUtilities
    {

        public static Boolean isNumeric(String value)
        {
            foreach (char c in value.ToCharArray())
            {
                // Accepts only digits and signs, in any position and count, so "+-1" passes while
                // "1.5" and " 1" do not.
                if (!(char.IsDigit(c) || c == '+' || c == '-'))
                    return false;
            }
            return true;
        }

        public static Double toDouble(String value)
        {
            var sb = new StringBuilder();
            foreach (char c in value.ToCharArray())
            {
                // Keeps digits, dots and signs and drops everything else, so "$1,234.50" becomes
                // "1234.50" and then 1234.5; text left with none of these characters throws
                // FormatException.
                if (char.IsDigit(c) || c == '.' || c == '+' || c == '-')
                    sb.Append(c);
            }

            return Double.Parse(sb.ToString());
        }

        public static String fixHTMLEncoding(String source)
        {
            // Replaces the HTML-only &nbsp; entity with its numeric form and closes bare line
            // breaks so the text can be read as XML; only the exact spellings "<br>" and "<BR>"
            // are changed.
            return source.Replace("&nbsp;", "&#160;").Replace("<br>", "<br/>").Replace("<BR>", "<BR/>");
        }

        /// <summary>
        /// Example: "a+b%20c" is first turned into "a%2Bb%20c" and then decoded to "a+b c", so plus
        /// signs survive while percent escapes are decoded.
        /// </summary>
        public static String decodeString(String source)
        {
            try
            { 
                //Entities such as HttpUtility.UrlDecode(s("%25")) will produce an error if raw '+' exist in a query string.
                //http://msdn.microsoft.com/en-us/library/36b036fs.aspx
                //unescape() converts all escape sequences to Unicode characters or bytes. 
                //It treats + as a Unicode character (Unicode decimal 43, Unicode hexadecimal 2B) 
                //instead of unescaping it to a blank space.

               return HttpUtility.UrlDecode(source.Replace("+", "%2B"), SharedConstants.DEFAULT_ENCODING_ENUM).Replace("%2B", "+");
            }
            catch (Exception e)
            {
                // Any decoding error returns the input unchanged.
                return source;
            }
        }

        public static String decodeString(String source, Boolean ignoreSpaces)
        {
            String result;
            // When ignoreSpaces is true the plain decode runs, so '+' becomes a space ("a+b" gives
            // "a b"); when false, the plus-keeping overload is used instead.
            if (ignoreSpaces)
            {
                try
                {
                    result = HttpUtility.UrlDecode(source, SharedConstants.DEFAULT_ENCODING_ENUM);
                }
                catch (Exception e)
                {
                    result = source;
                }
            }
            else
            {
                return decodeString(source);
            }

            return result;
        }

        public static String encodeString(String source)
        {
            try
            {
                // Spaces become '+' and other reserved or non-ASCII characters become %XX escapes
                // of their UTF-8 bytes; on an exception the input is returned as is.
                return HttpUtility.UrlEncode(source, SharedConstants.DEFAULT_ENCODING_ENUM);
            }
            catch (Exception e)
            {
                return source;
            }
        }

        /// <summary>
        /// Parses a string value into a boolean value.  This method accepts null and empty values returning false.
        /// Accepts "true"   -> return true.
        /// Accepts "false"  -> return false.
        /// Accepts "F"      -> return false.
        /// Accepts "N"      -> return false.
        /// Accepts "0.0"    -> return false.
        /// Accepts a non-zero integer -> return true.
        /// Gracefully accepts non-numeric error and returns false.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Boolean parseBoolean(String value)
        {
            if (value == null)
            {
                return false;
            }
            if (value.Length == 0)
            {
                return false;
            }
            // Case is ignored, so "TRUE" and "False" are both recognized.
            if (String.Compare(value,"true",StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            if (String.Compare(value, "false", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return false;
            }
            // Numeric text counts as true only when it is all digits and signs and parses to a
            // non-zero value: "1" and "-3" give true, "0" gives false, and "2.5" gives false
            // because isNumeric rejects the dot.
            if(isNumeric(value) && Double.TryParse(value, out double number) && number != 0)
            {
                return true;
            }
            
            return false;
        }

        public static int parseInt(String value)
        {
            if (value == null)
            {
                return 0;
            }
            try
            {
                // Any parse failure, including overflow or decimal text such as "1.5", yields 0,
                // the same result as null.
                return int.Parse(value);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }
       
        /// <summary>
        /// File.ReadAllText detects the encoding from a byte order mark and otherwise reads UTF-8.
        /// </summary>
        public static String readFromFile(FileInfo file)
        {
            return File.ReadAllText(file.FullName);
        }

        public static String readFromFile(String filePath)
        {
            return File.ReadAllText(filePath);
        }

        public static String readFromStream(Stream stream)
        {
            return readFromStream(stream, true);
        }

        public static String readFromStream(Stream stream, Boolean withClose)
        {
            StringBuilder textBuffer = new StringBuilder();
            NetworkBinaryReader reader = new NetworkBinaryReader(stream);
            // readFromReader reads to the end and, when withClose is true, closes the reader
            // before returning here.
            String result = readFromReader(reader, withClose);

            if (withClose)
            {
                try
                {
                    reader.Close();
                }
                catch (Exception ex)
                {
                }
            }

            return result;
        }

        public static String readFromReader(NetworkBinaryReader reader)
        {
            return readFromReader(reader, true);
        }

        public static String readFromReader(NetworkBinaryReader reader, Boolean withClose)
        {
            int bufSize = 1024 * 8;
            StringBuilder textBuffer = new StringBuilder();
            // One Decoder is kept for all chunks, so a multi-byte UTF-8 character split across two
            // 8 KB reads is completed on the next chunk instead of being garbled.
            Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
            byte[] buf = reader.ReadBytes(bufSize);
            // The loop ends when ReadBytes returns an empty array.
            while(buf.Length > 0)
            {
                char[] chars = new char[decoder.GetCharCount(buf, 0, buf.Length)];
                textBuffer.Append(chars, 0, decoder.GetChars(buf, 0, buf.Length, chars, 0));
                buf = reader.ReadBytes(bufSize);
            }
            if (withClose)
            {
                try
                {
                    reader.Close();
                }
                catch (Exception ex)
                {
                }
            }
            return textBuffer.ToString();
        }

        public static String capitalize(String source)
        {
            // Upper-cases only the first character and leaves the rest as is; strings of length 0
            // or 1 go through ToUpper whole, and null throws.
            if (source.Length > 1)
                return Char.ToUpper(source[0]) + source.Substring(1);

            return source.ToUpper();
        }

        public static String toCamelCase(String source)
        {
            // Lower-cases just the first character, so "UserName" becomes "userName".
            if (source.Length > 1)
                return Char.ToLower(source[0]) + source.Substring(1);

            return source.ToLower();
        }

        public static String toCapitalized(String source)
        {
            // Unlike capitalize, the remainder is lower-cased, so "hELLO" becomes "Hello".
            if (source.Length > 1)
                return Char.ToUpper(source[0]) + source.Substring(1).ToLower();

            return source.ToUpper();
        }

        public static String toPlural(String source)
        {
            // The suffix check is case-sensitive: "city" becomes "cities", and any other word just
            // gains "s", as "book" becomes "books".
            if (source.EndsWith("y"))
            {
                return source.Substring(0, source.Length - 1) + "ies";
            }

            return source + "s";
        }

        public static String[] stringToList(String source)
        {
            // A semicolon anywhere makes semicolons the only separator, so "a;b,c" gives "a" and
            // "b,c". Otherwise commas split "a,b" into two items, and text with neither comes back
            // as one item. Empty items, as in "a;;b", are kept.
            if (String.IsNullOrEmpty(source))
                return new String[] { };
            else if (source.IndexOf(SharedConstants.LIST_ITEM_SEPARATOR) >= 0)
                return source.Split(SharedConstants.LIST_ITEM_DELIMITER.ToCharArray());
            else
                return source.Split(SharedConstants.ALTERNATE_LIST_ITEM_DELIMITER.ToCharArray());
        }

        public static Boolean isNumber(String s)
        {
            try
            {
                // Both parse errors and null input raise exceptions that are caught here, so each
                // gives false.
                Double.Parse(s);
                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike parseInt, this lets parse exceptions reach the caller.
        /// </summary>
        public static int parseInteger(String s)
        {
            return int.Parse(s);
        }

        public static double parseDouble(String s)
        {
            return Double.Parse(s);
        }

        public static Boolean isNonEmpty(String s)
        {
            return !String.IsNullOrEmpty(s);
        }

        public static Boolean isNullOrEmptyOrWildcard(String s)
        {
            if (s == null)
            {
                return true;
            }
            if (s.Length == 0)
            {
                return true;
            }
            // Only the exact single "*" counts as a wildcard; text such as "**" or " *" does not.
            if (s.Equals(SharedConstants.WILDCARD))
            {
                return true;
            }
            return false;
        }

        public static Boolean areEquivalent(String s1, String s2)
        {
            if (s1 == null)
            {
                if (s2 == null)
                {
                    return true;
                }
                return false;
            }
            if (s2 == null)
            {
                return false;
            }
            
            // Two nulls are equal and one null is not; non-null strings compare ordinally and
            // case-sensitively.
            return s1.Equals(s2);
        }
    }
}
