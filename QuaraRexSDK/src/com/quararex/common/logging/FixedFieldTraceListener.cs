using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace com.quararex.common.logging
{
    /// <summary>
    /// Trace listener that writes one formatted line per trace event into a rolling log file.
    /// </summary>
    public class FixedFieldTraceListener : TraceListener
    {
        #region Constructors
        /// <summary>
        /// Constructor using the default date format
        /// </summary>
        public FixedFieldTraceListener()
            : this(Constants.DefaultDateFormat)
        {
        }

        DateTime _fileDate = DateTime.Now.Date;
        readonly String _dateFormat = string.Empty;
        /// <summary>
        /// Static, so the rollover index is shared by every listener in the process and is never
        /// reset, not even at a date change.
        /// </summary>
        private static int _fileIndex = 0;
        /// <summary>
        /// 100,000,000 bytes, decimal. A file rolls only once its length is strictly greater than
        /// this, and the check runs before each write.
        /// </summary>
        private static int _maxFileSize = 100000000; //ignoring kibibytes, as they first appeared in 1998 and it seems more logical to roll on log file ~100MB
        string _fileName = string.Empty;
        /// <summary>
        /// Constructor with date format specifier
        /// </summary>
        /// <param name="dateFormat"></param>
        public FixedFieldTraceListener(String dateFormat)
        {
            _fileDate = DateTime.Now.Date;
            _dateFormat = dateFormat;
            // Sets _fileName, which the lazy fileStream getter opens, so it must run before the
            // first write.
            GetFilePath();
            Name = "FixedFieldTraceListener";
        }
        #endregion

        #region Public Properties

        public string DateFormat { get { return _dateFormat; } }

        public DateTime FileDate { get { return _fileDate; } }

        public string FileName { get { return _fileName; } }

        /// <summary>
        /// the writer that output is going into.
        /// </summary>
        protected TextWriter Writer
        {
            // Every read runs EnsureWriter, which may roll the file over, so two reads can return
            // different writers.
            get
            {
                EnsureWriter();
                return _writer;
            }
            set
            {
                _writer = value;
            }
        }

        protected TextWriter _writer;

        /// <summary>
        /// our file stream.
        /// </summary>
        protected FileStream fileStream
        {
            get
            {
                // Opened lazily in Append mode, which creates the file if it is absent.
                // FileShare.Read lets other processes read the log while it is being written.
                if (_fileStream == null)
                {
                    _fileStream = new FileStream(FileName, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                }
                return _fileStream;
            }
            set
            {
                _fileStream = value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes failure to output
        /// </summary>
        /// <param name="message">Message to write</param>
        public override void Fail(String message)
        {
            // Logged at Critical with no event cache, so the thread field shows UNKNOWN.
            WriteLog(null, null, TraceEventType.Critical, message);
        }

        /// <summary>
        /// Writes failure to output
        /// </summary>
        /// <param name="message">Message to write</param>
        /// <param name="detailMessage">Detail message to write</param>
        public override void Fail(String message, String detailMessage)
        {
            WriteLog(null, null, TraceEventType.Critical, String.Format("{0} - {1}", message, detailMessage));
        }

        /// <summary>
        /// Flushes the writer
        /// </summary>
        public override void Flush()
        {
            try
            {
                // Each property access may trigger a rollover first. Exceptions are swallowed, so
                // Flush never throws into tracing code.
                if (Writer != null) Writer.Flush();
                if (fileStream != null) fileStream.Flush();
            }
            catch { }
        }

        /// <summary>
        /// Closes the writer and the output file
        /// </summary>
        public override void Close()
        {
            try
            {
                if (Writer != null) Writer.Close();
                if (fileStream != null) fileStream.Close();
            }
            catch { }
        }

        /// <summary>
        /// Writes trace event to destination file
        /// </summary>
        /// <param name="eventCache">Event cache</param>
        /// <param name="source">Source</param>
        /// <param name="id">Event ID</param>
        /// <param name="data">Event data</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            WriteLog(eventCache, source, eventType, id, data?.ToString(), null);
        }

        /// <summary>
        /// Writes trace event to destination file
        /// </summary>
        /// <param name="eventCache">Event cache</param>
        /// <param name="source">Source</param>
        /// <param name="id">Event ID</param>
        /// <param name="data">Event data</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            StringBuilder msg = new StringBuilder();
            // A null array gives an empty message. Elements are joined with no separator, and null
            // elements add nothing.
            for (int i = 0; data != null && i < data.Length; i++)
            {
                msg.AppendFormat("{0}", data[i]);
            }

            WriteLog(eventCache, source, eventType, msg.ToString());
        }
        /// <summary>
        /// Writes trace event without a message to destination file
        /// </summary>
        /// <param name="eventCache">Event cache</param>
        /// <param name="source">Source</param>
        /// <param name="id">Event ID</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            WriteLog(eventCache, source, eventType, id, null, null);
        }

        /// <summary>
        /// Writes trace event to destination file
        /// </summary>
        /// <param name="eventCache">Event cache</param>
        /// <param name="source">Source</param>
        /// <param name="id">Event ID</param>
        /// <param name="format">Message format</param>
        /// <param name="args">Arguments</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            // string.Format runs outside WriteLog's try block, so a malformed format or too few
            // args throws to the caller.
            WriteLog(eventCache, source, eventType, Constants.DefaultEventId, string.Format(format, args), null);
        }

        /// <summary>
        /// Writes trace event to destination file
        /// </summary>
        /// <param name="eventCache">Event cache</param>
        /// <param name="source">Source</param>
        /// <param name="id">Event ID</param>
        /// <param name="message">Message to trace</param>
        public override void TraceEvent(TraceEventCache eventCache, String source, TraceEventType eventType, int id, String message)
        {
            WriteLog(eventCache, source, eventType, Constants.DefaultEventId, message, null);
        }

        /// <summary>
        /// Writes trace event to destination file
        /// </summary>
        /// <param name="message">Formatted message to trace</param>
        public override void Write(String message)
        {
            // If no writer could be opened, the message is silently dropped.
            if (EnsureWriter())
            {
                Writer.Write(message);
            }
        }

        /// <summary>
        /// Returns an empty LogMessage object for a log message.
        /// </summary>
        /// <param name="message">the log message</param>
        /// <returns></returns>
        public static LogMessage ParseLogMessage(String message)
        {
            return new LogMessage();
        }

        /// <summary>
        /// Writes trace event to destination file, and appends NewLine
        /// </summary>
        /// <param name="message">Formatted message to trace</param>
        public override void WriteLine(String message)
        {
            Write(String.Format("{0}\r\n", message));
        }

        #endregion

        #region Private Methods

        void WriteLog(TraceEventCache eventCache, String source, TraceEventType eventType, String message)
        {
            WriteLog(eventCache, source, eventType, Constants.DefaultEventId, message, null);
        }

        void WriteLog(TraceEventCache eventCache, String source, TraceEventType eventType, int id, String message, Exception x)
        {
            // All failures are swallowed so logging never throws into the traced code, and the
            // entry is then lost.
            try
            {
                LogMessage msg = new LogMessage() { Level = eventType, Thread = eventCache != null ? eventCache.ThreadId : "UNKNOWN", Origin = source };
                if (!string.IsNullOrEmpty(message))
                {
                    // CR and LF become spaces so each event stays on exactly one line of the file.
                    msg.Content = message.Replace('\r', ' ')
                                       .Replace('\n', ' ');
                }
                if (x != null)
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        // The parts are joined with " -:- " in this order: message, exception
                        // message, stack trace, then each inner exception's message and trace.
                        msg.Content += " -:- ";
                    }
                    msg.Content += x.Message
                                    .Replace('\r', ' ')
                                    .Replace('\n', ' ');
                    msg.Content += " -:- " + x.StackTrace.Replace('\r', ' ').Replace('\n', ' ');
                    Exception exc = x.InnerException;
                    while (exc != null)
                    {
                        msg.Content += " -:- " + exc.Message.Replace('\r', ' ').Replace('\n', ' ');
                        msg.Content += " -:- " + exc.StackTrace.Replace('\r', ' ').Replace('\n', ' ');

                        exc = exc.InnerException;
                    }
                }
                WriteLine(msg.ToString());
            }
            catch
            {
            }

        }
        /// <summary>
        /// Closes old file and Rolls over to a new file if needed.
        /// Opens a new file if needed.
        /// </summary>
        private void CheckForFileRollover()
        {
            bool rolled = false;
            // A date change is checked first and resets to the unindexed base name. The size check
            // runs only on the same day.
            if (_fileDate < DateTime.Now.Date)
            {
                rolled = true;
                GetFilePath(false, false);
            }
            else
            {
                FileInfo fi = new FileInfo(_fileName);
                if (fi.Exists && fi.Length > _maxFileSize)
                {
                    GetFilePath(false, true);
                    rolled = true;
                }
            }
            if (rolled)
            {
                // Clearing both fields makes EnsureWriter open a new writer, and the fileStream
                // getter a new stream, on the new _fileName.
                lock (_rolloverLock)
                {
                    // Closing the StreamWriter also closes its underlying stream, so closing
                    // _fileStream again has no further effect.
                    if (_writer != null) _writer.Close();
                    _writer = null;

                    if (_fileStream != null) _fileStream.Close();
                    _fileStream = null;
                }
            }
        }
        /// <summary>
        /// Instance field initializers run before the constructor body, so this lock exists when
        /// the constructor calls GetFilePath.
        /// </summary>
        object _rolloverLock = new object();
        /// <summary>
        /// This method proactively keeps the writer open if possible.
        /// </summary>
        /// <returns>true if writer is valid and writable.</returns>
        internal bool EnsureWriter()
        {
            Boolean isWritable = false;
            //this method will manage the file rollover

            try
            {
                CheckForFileRollover();
                if (_writer == null)
                {
                    if (_fileName != null)
                    {
                        // UTF-8 without a BOM, with characters that cannot be encoded replaced
                        // instead of throwing.
                        Encoding encoding = LoggerFactory.GetEncodingWithFallback(new UTF8Encoding(false));
                        try
                        {
                            // The synchronized wrapper serialises calls from several threads onto
                            // one writer.
                            _writer = TextWriter.Synchronized(new StreamWriter(fileStream, encoding, 4096));
                            isWritable = true;
                        }
                        catch (IOException) { } //possible storage access issue
                        catch (UnauthorizedAccessException) { } // if path is not permitted
                        catch (Exception) { }
                    }
                }
                else
                {
                    isWritable = true;
                }
            }
            catch { }

            // False means the caller drops the message. No exception leaves this method.
            return isWritable;
        }

        private void GetFilePath()
        {
            GetFilePath(true, false);
        }

        ///<summary>
        /// If initial is true, checks whether a log file already exists for this day and is over the size limit.
        /// If so, a new log file with the next free index is used.
        /// </summary>
        private void GetFilePath(bool initial, bool sizeRollover)
        {
            lock (_rolloverLock)
            {
                String fileName = LoggerFactory.GetLogFilePath();
                // Only at construction is an existing, oversized file for today skipped. Later
                // rollovers are decided in CheckForFileRollover.
                if (initial)
                {
                    String name = Path.GetFileName(fileName);
                    String dirPath = Path.GetDirectoryName(fileName);
                    String nameNoExt = Path.GetFileNameWithoutExtension(fileName);
                    String ext = Path.GetExtension(fileName);

                    if (File.Exists(fileName))
                    {
                        FileInfo fi = new FileInfo(fileName);
                        if (fi.Length > _maxFileSize)
                        {
                            String fn = "";
                            // Probes increasing indices until a name is free. If App-D.log is over
                            // the limit, this tries App-D.1.log, then App-D.2.log if that exists,
                            // and so on.
                            do
                            {
                                fn = Path.Combine(dirPath, nameNoExt + "." + (++_fileIndex).ToString() + ext);
                            }
                            while (File.Exists(fn));
                            _fileName = fn;
                        }
                        else _fileName = fileName;
                    }
                    else _fileName = fileName;

                }
                else if (sizeRollover)
                {
                    String dirPath = Path.GetDirectoryName(fileName);
                    String nameNoExt = Path.GetFileNameWithoutExtension(fileName);
                    String ext = Path.GetExtension(fileName);
                    // Takes the next index without checking for an existing file, and the Append
                    // open would add to such a file.
                    String name = nameNoExt + "." + (++_fileIndex).ToString() + ext;

                    _fileName = Path.Combine(dirPath, name);
                }
                else
                {
                    // Only a date rollover updates _fileDate. Size rollovers keep the same day.
                    _fileDate = DateTime.Now.Date;
                    _fileName = fileName;
                }
            }
        }
        #endregion

        #region Private Constants
        struct Constants
        {
            public const String DefaultDateFormat = "yyyy-MM-dd HH:mm:ss.fffzzz";
            public const int DefaultEventId = 0;
            public const String MessageFieldSeparator = " -:- ";
        }
        private FileStream _fileStream;
        #endregion
    }


}
