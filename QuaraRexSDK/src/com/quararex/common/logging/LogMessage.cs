using System;
using System.Diagnostics;
using System.Text;

namespace com.quararex.common.logging
{
    /// <summary>
    /// Utility class for building log messages in a consistent format.
    /// </summary>
    public class LogMessage
    {
        #region Private Fields

        /// <summary>
        /// Captured in local time when the object is built. ToString converts it to UTC.
        /// </summary>
        DateTime _timestamp = DateTime.Now;
        /// <summary>
        /// Level defaults to Error when not set.
        /// </summary>
        TraceEventType _level = TraceEventType.Error;
        String _thread = "UNKNOWN";
        /// <summary>
        /// Read once, when the message is constructed.
        /// </summary>
        String _user = Environment.UserName;
        String _origin = "";
        String _content = "";

        #endregion                          
        #region Public Properties

        /// <summary>
        /// The time the message was posted.
        /// </summary>
        public DateTime Timestamp { get { return _timestamp; } set { _timestamp = value; } }
        /// <summary>
        /// The level at which this message was posted.
        /// </summary>
        public TraceEventType Level { get { return _level; } set { _level = value; } }
        /// <summary>
        /// Thread is the thread that posted the message.
        /// </summary>
        public String Thread { get { return _thread; } set { _thread = value; } }
        /// <summary>
        /// User specifies the user the application is executing as
        /// </summary>
        public String User { get { return _user; } set { _user = value; } }
        /// <summary>
        /// Origin specifies the module or class the message was posted from.
        /// </summary>
        public String Origin { get { return _origin; } set { _origin = value; } }
        /// <summary>
        /// The actual log message.
        /// </summary>
        public String Content { get { return _content; } set { _content = value; } }
        #endregion

        #region Private Constants

        struct Constants
        {
            public const String DefaultDateFormat = "yyyy-MM-dd HH:mm:ss.fffZ";
            public const String FieldDelimiter = " ";
        }

        #endregion
        #region Public Methods
        static readonly String DateTimeColumnFormat = "{0}";
        static readonly String LevelColumnFormat    = "[L: {0}]";
        static readonly String ThreadColumnFormat   = "[T: {0}]";
        static readonly String UserColumnFormat     = "[U: {0}]";
        static readonly String OriginColumnFormat   = "[O: {0}]";
        /// <summary>
        /// Returns a string representation of the message
        /// </summary>
        /// <returns></returns>
        override public String ToString()
        {
            // Format the message as: {Timestamp} [L: {Level}] [T: {Thread}] [U: {User}] [O: {Origin}] {Content}
            StringBuilder message = new StringBuilder();
            // ToUniversalTime treats a Local or Unspecified value as local time and leaves a Utc
            // value unchanged. 'Z' is a literal suffix in this format.
            message.AppendFormat(DateTimeColumnFormat, Timestamp.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffZ"));
            message.Append(" ");
            // Level prints as the enum name, for example [L: Warning].
            message.Append(String.Format(LevelColumnFormat, Level));
            message.Append(" ");
            message.AppendFormat(ThreadColumnFormat, Thread);
            message.Append(" ");
            message.Append(String.Format(UserColumnFormat, User));
            message.Append(" ");
            message.Append(String.Format(OriginColumnFormat, Origin));
            message.Append(" ");
            // Content comes last and unbracketed, so it may contain spaces, and everything after
            // the [O: ...] field is the message.
            message.Append(Content);

            return message.ToString();
        }

        #endregion
    }
}
