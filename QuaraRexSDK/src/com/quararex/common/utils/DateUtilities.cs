/*
 * Converts DateTime values to and from text, and to and from millisecond counts since the Unix
 * epoch in UTC. All parsing goes through parseDateTime, so parseExpiresDate and the XML date
 * readers share its rules. The format methods use the standard "R" (RFC 1123) and "O" (round-trip)
 * patterns held in the fields.
 */
using System;

namespace com.quararex.common.utils
{
    public class DateUtilities
    {  
        public static readonly String RFC_1123_FORMAT = "R";
        public static readonly String ISO_8601_FORMAT = "O";
        public static readonly DateTime epochLocal = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
        public static readonly DateTime epochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public static readonly int      DATE_ONLY_LENGTH = 10;
        public static readonly int      DATE_TIME_LENGTH = 19;
        public static readonly int      DATE_TIME_WITH_MILLISECONDS_LENGTH = 23;
        public static readonly int      FULL_DATE_LENGTH = 29;
        /// <summary>
        /// Each length plus the length of its matching suffix gives FULL_DATE_LENGTH: 10 + 19, 19 +
        /// 10 and 23 + 6 all make 29, the length of this full template.
        /// </summary>
        public static readonly String   FULL_DATE_SUFFIX = "0000-00-00T00:00:00.000-00:00";
        public static readonly String   DATE_ONLY_SUFFIX = "T00:00:00.000-00:00";
        public static readonly String   DATE_TIME_SUFFIX = ".000-00:00";
        public static readonly String   DATE_TIME_WITH_MILLISECONDS_SUFFIX = "-00:00";

        public static DateTime parseDateTime(String value)
        {
            // RoundtripKind keeps the Kind the text implies: a trailing Z gives Utc, an explicit
            // offset gives a Local value converted to this machine's zone, and no zone gives
            // Unspecified; unparsable text throws FormatException.
            return DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind);                
        }

        public static String formatDate(DateTime value, String format)
        {
            return value.ToString(format);
        }
       
        public static String formatExpiresDate(DateTime value)
        {
            return value.ToString(RFC_1123_FORMAT);
        }
       
        public static DateTime parseExpiresDate(String value)
        {
            return parseDateTime(value);
        }

        /// <summary>
        /// Use for creating unique file names
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static String formatDateTimeStamp(DateTime value)
        {
            int yr = value.Year;
            int mo = value.Month;
            int mday = value.Day;
            int hr = value.Hour;
            int min = value.Minute;
            int sec = value.Second;
            
            // Fixed widths give a 15-character yyyyMMdd_HHmmss stamp whose text order matches time
            // order; milliseconds are dropped, so two calls within the same second give the same
            // stamp.
            return String.Format( "{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}", yr, mo, mday, hr, min, sec );
        }

        public static String formatDateTime(DateTime value)
        {
            return value.ToString(ISO_8601_FORMAT);
        }

        public static String formatDate(DateTime value)
        {
            return value.ToString(ISO_8601_FORMAT);
        }

        public static String formatRawDateTime(Int64 value)
        {
            return ToDateTime(value).ToString(ISO_8601_FORMAT);
        }

        public static bool dateIsIncluded(DateTime value, DateTime start, DateTime end)
        {
            bool isIncluded = false;
            // Only the calendar dates are compared and both ends are inclusive, so any time on the
            // end day counts; if start falls after end, nothing is included.
            if(value.Date >= start.Date && value.Date <= end.Date)
            {
                isIncluded = true;
            }
            return isIncluded;
        }

        public static bool dateTimeIsIncluded(DateTime value, DateTime start, DateTime end)
        {
            bool isIncluded = false;
            if (value >= start && value <= end)
            {
                isIncluded = true;
            }
            return isIncluded;
        }

        public static long ToJavaTime(DateTime dateTime)
        {
            // Local values are shifted to UTC first, while Utc and Unspecified values are taken as
            // UTC; integer division drops sub-millisecond ticks, so one second after the epoch
            // (10,000,000 ticks) yields 1000.
            return ((dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime).Ticks - epochUtc.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static DateTime ToDateTime(Int64 javaDateTime)
        {
            // Inverse of ToJavaTime: 1000 becomes epochUtc plus 10,000,000 ticks, one second past
            // the epoch, with Kind Utc.
            return new DateTime(javaDateTime * TimeSpan.TicksPerMillisecond + epochUtc.Ticks, DateTimeKind.Utc);
        }
    }       
}
