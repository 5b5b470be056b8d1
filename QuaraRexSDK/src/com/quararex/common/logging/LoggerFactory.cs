using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

namespace com.quararex.common.logging
{
    public static class LoggerFactory
    {
        static String _delimiter = ",";
        public static String LogFileDelimiter { get { return _delimiter; } }
        private static String _applicationName = LoggerFactory.Constants.ApplicationDefaultName;
        /// <summary>
        /// The application name used to build the log file name.
        /// </summary>
        public static String ApplicationName
        {
            get { return _applicationName; }
            // Read on every GetLogFilePath call, so a change takes effect at the next rollover or
            // the next new listener.
            set { _applicationName = value; }
        }

        /// <summary>
        /// Creates a Logger that is implementation dependent.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static TraceSource getLogger(System.Type type)
        {
            // Each call returns a new TraceSource named by the type's full name.
            return new TraceSource(type.FullName);
        }

        /// <summary>
        /// Logs a message for the specified log level.
        /// </summary>
        /// <param name="eventType"></param>
        /// <param name="message"></param>
        public static void Log(TraceSource tracer, TraceEventType eventType, String message)
        {
            // The event id is always 0. Flushing after every message makes each entry reach the
            // listeners' output at once.
            tracer.TraceData(eventType, 0, message);
            tracer.Flush();
        }
        public static void Log(TraceSource tracer, TraceEventType eventType, String format, params Object[] args)
        {
            // Throws FormatException if format and args do not match.
            LoggerFactory.Log(tracer, eventType, String.Format(format, args));
        }
        /// <summary>
        /// Logs a message and a stack trace for the specified log level.
        /// </summary>
        /// <param name="eventType">Level to log the message at</param>
        /// <param name="message">Message to log</param>
        /// <param name="x">Stack trace for an exception</param>
        public static void Log(TraceSource tracer, TraceEventType eventType, String message, Exception x)
        {
            // x.ToString() includes the type, message, stack trace and inner exceptions. A null x
            // throws.
            Log(tracer, eventType, String.Format("{0} : {1}", message, x.ToString()));
        }

        /// <summary>
        /// Logs a exception
        /// </summary>
        /// <param name="eventType">Level to log the message at</param>
        /// <param name="x">Stack trace for an exception</param>
        public static void Log(TraceSource tracer, TraceEventType eventType, Exception x)
        {
            Log(tracer, eventType, x.ToString());
        }

        static class Constants
        {
            public const String LogFileDateFormat = "yyyy-MMM-dd";
            public const String LogFileExtension = "log";
            public const String LogFileFormat = "{0}-{1}.log";
            public const String ApplicationDefaultName = "DotNetSdk";
            public const String DefaultLogFolder = "logs";
        }

        /// <summary>
        /// Return the fully-qualified path to the log file.
        /// </summary>
        /// <returns></returns>
        public static String GetLogFilePath()
        {
            // Logs go to a logs folder beside the executing assembly, which is created on first
            // use.
            String executionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            const String CONFIG_LOG_DIRECTORY = "logs";

            executionPath = Path.Combine(executionPath, CONFIG_LOG_DIRECTORY);
            if (!Directory.Exists(executionPath))
            {
                Directory.CreateDirectory(executionPath);
            }
            // The name is ApplicationName-date.log with the date as yyyy-MMM-dd, and the month
            // abbreviation follows the current culture. The date comes from DateTime.Now on every
            // call, which is how the listener's date rollover finds the new day's file.
            return Path.Combine(executionPath, String.Format(LoggerFactory.Constants.LogFileFormat,
                                                                        ApplicationName,
                                                                        DateTime.Now.ToString(Constants.LogFileDateFormat)));
        }

        /// <summary>
        /// figures and returns the proper encoding for the specified encoding and encoder fallback
        /// </summary>
        /// <param name="encoding">the encoding we want to use</param>
        /// <returns>the encoding we want to use, but with our decoder and encoder fallbacks sanity checked</returns>
        public static Encoding GetEncodingWithFallback(Encoding encoding)
        {
            // get a copy of the encoding so we can change stuff
            Encoding realEncoding = (Encoding)encoding.Clone();
            // Cloned first because shared encoding instances can be read-only, and setting a
            // fallback on them throws InvalidOperationException. With replacement fallbacks,
            // characters or bytes that cannot be converted become '?' instead of throwing.
            realEncoding.EncoderFallback = EncoderFallback.ReplacementFallback;
            realEncoding.DecoderFallback = DecoderFallback.ReplacementFallback;

            return realEncoding;
        }
    }
}
