using System;

namespace com.quararex.common.exceptions
{
    /// <summary>
    /// Adds no state of its own. Every constructor forwards its arguments unchanged to
    /// GenericHTTPException, so the status code and the web status message fallback behave exactly
    /// as in the base class. Catch blocks can therefore tell an invalid request apart from other
    /// HTTP failures by type alone, while still reading the same status code and message.
    /// </summary>
    public class InvalidRequestException : GenericHTTPException
    {
        /// <summary>
        /// Constructor for InvalidRequestException for providing and Exception Message and HTTP Status Code.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="webStatusMessage">The description of the web status to be supplied if different than the message.</param>
        /// <param name="statusCode">The status code associated with the exception.</param>
		public InvalidRequestException(String message, string webStatusMessage, RESTAPIConstants.StatusCode statusCode) : base(message, webStatusMessage, statusCode)
        {
        }
        
        /// <summary>
        /// Constructor for InvalidRequestException for providing and Exception Message and HTTP Status Code.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="statusCode">The status code associated with the exception.</param>
        public InvalidRequestException(String message, RESTAPIConstants.StatusCode statusCode) : base(message, statusCode)
        {
        }

        /// <summary>
        /// Constructor for InvalidRequestException for providing the original exception, the exception detail message 
        /// and the HTTP Status Code.
        /// </summary>
        /// <param name="message">The exception detail message.</param>
        /// <param name="webStatusMessage">The description of the web status to be supplied if different than the message.</param>
        /// <param name="statusCode">The status code associated with the exception.</param>
        /// <param name="cause">Exception cause.</param>
		public InvalidRequestException(String message, string webStatusMessage, RESTAPIConstants.StatusCode statusCode, Exception cause) : base(message, webStatusMessage, statusCode, cause)
        {
        }

        /// <summary>
        /// Constructor for InvalidRequestException for providing the original exception,  the exception detail message 
        /// and the HTTP Status Code.
        /// </summary>
        /// <param name="message">The exception detail message.</param>
        /// <param name="statusCode">The status code associated with the exception.</param>
        /// <param name="cause">Exception cause.</param>
        public InvalidRequestException(String message, RESTAPIConstants.StatusCode statusCode, Exception cause) : base(message, statusCode, cause)
        {
        }
    }
}
