/*
 * An exception carrying a numeric error code, whose message joins an optional caller text, the
 * code's description from TwApiWrapper and the code itself. For example, code 5 with text "Bind
 * failed" gives "Bind failed <description> (Code 5)". When a TraceSource is given, the constructor
 * also logs that message at Error level, followed by the formatted log text, and flushes the
 * source. This happens before the exception is thrown, so the log entry exists even if a caller
 * swallows the exception.
 */
using System;
using System.Diagnostics;
using com.quararex.common.logging;
using com.quararex.communications.client;

namespace com.quararex.common.exceptions
{
    public class TwApiException : Exception
    {
        public int Code { get; private set; }

        internal TwApiException(int code) : this(code, null) { }

        internal TwApiException(int code, String exMsg)
            : this(code, exMsg, null, null) { }

        internal TwApiException(int code, String exMsg, TraceSource tracer, String logMsgFormatString, params Object[] args)
            : base(MessageForErrorCode(code, exMsg))
        {
            this.Code = code;
            if (tracer != null)
            {
                String logMsg = "";
                if (logMsgFormatString != null) logMsg = String.Format(logMsgFormatString, args);

                LoggerFactory.Log(tracer, TraceEventType.Error, "{0} {1}", this.Message, logMsg);

                tracer.Flush();
            }
        }

        #region Private Methods

        static String MessageForErrorCode(int code, String exMsg)
        {
            String exceptionMessage = "";
            if (exMsg != null) exceptionMessage = String.Format("{0} ", exMsg);

            return String.Format("{0}{1} (Code {2})", exceptionMessage, TwApiWrapper.MessageForErrorCode(code), code);
        }

        #endregion
    }
}
