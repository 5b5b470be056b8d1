/*
 * Holds the shared delimiters, defaults and sentinel values that the utility classes read.
 * Examples are the list separators used by StringUtilities.stringToList, the wildcard checked by
 * isNullOrEmptyOrWildcard, and the UTF-8 encoding passed to URL coding and the XML writers.
 */
using System;
using System.Text;

namespace com.quararex.common
{
    public class SharedConstants
    {
        public const String EMPTY_STRING = "";
        public const String WILDCARD = "*";
        public const String SPACE = " ";
        public const String CURRENT = ".";
        public const String NOT = "!";
        public const String PATH_DELIMITER = "/";
        public const String ALTERNATE_PATH_DELIMITER = "\\";
        
        public const char SPACE_CHAR = ' ';
        public const char DOT_CHAR = '.';
        public const char DOUBLE_QUOTE = '\"';
        public const char SINGLE_QUOTE = '\'';
        public const char COLON_CHAR = ':';
        public const String UNDERSCORE = "_";
        /// <summary>
        /// Uses the same character as WILDCARD.
        /// </summary>
        public const char IDENTIFIER_PREFIX = '*';

        /// <summary>
        /// Holds two characters, a backslash and a dot, unlike FIELD_DELIMITER_STRING, which is a
        /// bare dot.
        /// </summary>
        public const String MULTIPART_NAME_DELIMITER = "\\.";
        /// <summary>
        /// stringToList tests for LIST_ITEM_SEPARATOR and then splits on this string, so the char
        /// and string forms must stay the same character; the comma pair plays the same role as its
        /// fallback.
        /// </summary>
        public const String LIST_ITEM_DELIMITER = ";";
        public const String ALTERNATE_LIST_ITEM_DELIMITER = ",";
        public const String SOURCE_DELIMITER = ":";
        public const String NAME_VALUE_DELIMITER = ":";
        public const String SUBENTITY_NAME_DELIMITER = ":";
        public const char LIST_ITEM_SEPARATOR = ';';
        public const char ALTERNATE_LIST_ITEM_SEPARATOR = ',';
        public const String FIELD_DELIMITER_STRING = ".";
        public const char FIELD_DELIMITER_CHAR = '.';

        public const String DEFAULT_ENCODING = "UTF8";
        /// <summary>
        /// StringUtilities passes this to HttpUtility, and XMLUtilities passes it to XmlTextWriter.
        /// </summary>
        public static Encoding DEFAULT_ENCODING_ENUM = Encoding.UTF8;
        public const String DEFAULT_LANGUAGE = "en";
        public const String XMLSCHEMA_DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss";
        public const String SERIALIZED_VALUE_DELIMITER = ",";

        public const String UNKNOWN_VALUE = "???";

        public const int DEFAULT_AVATAR_SIZE = 48;
        public const long NULL_DATE = -1;
    }
}
