using System;

namespace com.quararex.common.exceptions
{
    /// <summary>
    /// Pairs an exception message with a status code and an optional separate web status message.
    /// </summary>
    public class GenericHTTPException : Exception
    {
		protected RESTAPIConstants.StatusCode _status;
		protected string _webStatusMessage;

        /// <summary>
        /// Constructor for GenericHTTPException for providing a message and status code.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="webStatusMessage">The description of the web status to be supplied if different than the message.</param>
        /// <param name="statusCode">The status code associated with the exception.</param>
		public GenericHTTPException(string message, string webStatusMessage, RESTAPIConstants.StatusCode statusCode) : base(message)
        {
			_webStatusMessage = webStatusMessage;
			_status = statusCode;
        }

        /// <summary>
        /// Constructor for GenericHTTPException for providing a message and status code.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="statusCode">The status code associated with the exception.</param>
        public GenericHTTPException(String message, RESTAPIConstants.StatusCode statusCode) : base(message)
        {
            // The web status message stays null here, so getWebStatusMessage falls back to the
            // exception message.
            _status = statusCode;
        }

        /// <summary>
        /// Constructor used to exception passthrough with additional details
        /// </summary>
        /// <param name="message">The messsage to use with the exception</param>
        /// <param name="webStatusMessage">The description of the web status to be supplied if different than the message.</param>
        /// <param name="statusCode">The http code to associate with the exception</param>
        /// <param name="cause">The Original Exception that needs to be passed through</param>
		public GenericHTTPException(String message, string webStatusMessage, RESTAPIConstants.StatusCode statusCode, Exception cause) : base(message, cause)
        {
			_webStatusMessage = webStatusMessage;
			_status = statusCode;
        }

        /// <summary>
        /// Constructor used to exception passthrough with additional details
        /// </summary>
        /// <param name="message">The messsage to use with the exception</param>
        /// <param name="statusCode">The http code to associate with the exception</param>
        /// <param name="cause">The Original Exception that needs to be passed through</param>
		public GenericHTTPException(String message, RESTAPIConstants.StatusCode statusCode, Exception cause) : base(message, cause)
        {
            // The web status message stays null here as well, so the same fallback to the
            // exception message applies.
            _status = statusCode;
        }

        /// <summary>
        /// Get the http code to associated with the exception
        /// </summary>
        /// <returns>The HTTP Status code</returns>
        public RESTAPIConstants.StatusCode getStatusCode()
        {
            return _status;
        }

        /// <summary>
        /// Get the message associated with the HTTP Status Code.  In the event it was not set, return the exception message.
        /// </summary>
        /// <returns>The lookup message for HTTP Status Code.</returns>
        public String getWebStatusMessage()
        {
            // Only null triggers the fallback. An empty string passed to a constructor is returned
            // as is, not replaced by the exception message.
            if (this._webStatusMessage != null)
            {
                return this._webStatusMessage ;
            }
            return this.Message;
        }
    }
}
