using System;

namespace com.quararex.common
{
	/// <summary>
	/// Names, MIME types and status codes of the QuaraRex REST and edge APIs.
	/// </summary>
	public class RESTAPIConstants
	{
		public const string PARAM_APPKEY = "appKey";
		public const string PARAM_USERID = "userid";
		public const string PARAM_PASSWORD = "password";

		public const string MIME_TYPE_JSON = "application/json";
		public const string MIME_TYPE_XML = "text/xml";
		public const string MIME_TYPE_JPG = "image/jpeg";
		public const string MIME_TYPE_GIF = "image/gif";
		public const string MIME_TYPE_PNG = "image/png";
		public const string MIME_TYPE_BMP = "image/bmp";
		public const string MIME_TYPE_SVG = "image/svg+xml";
		public const string MIME_TYPE_PDF = "application/pdf";
		public const string MIME_TYPE_ZIP = "application/zip";
		public const string MIME_TYPE_UNKNOWNIMAGE = "image/unknown";

		public const string WEBSOCKET_RELATIVE_URI = "/Quararex/WS";
		public const string LOCALHOST_STRING = "localhost";

		/// <summary>
		/// The status of a request. binaryCode() is the code that crosses the edge link
		/// (the HTTP status class times 32 plus its detail: 2.00 is 0x40, 4.04 is 0x84, 5.00 is 0xA0).
		/// </summary>
		public sealed class StatusCode
		{
			public static readonly StatusCode STATUS_SUCCESS = new StatusCode("STATUS_SUCCESS", 200);
			public static readonly StatusCode STATUS_BAD_REQUEST = new StatusCode("STATUS_BAD_REQUEST", 400);
			public static readonly StatusCode STATUS_NOT_FOUND = new StatusCode("STATUS_NOT_FOUND", 404);
			public static readonly StatusCode STATUS_NOT_ACCEPTABLE = new StatusCode("STATUS_NOT_ACCEPTABLE", 406);
			public static readonly StatusCode STATUS_INTERNAL_ERROR = new StatusCode("STATUS_INTERNAL_ERROR", 500);
			public static readonly StatusCode STATUS_SERVICE_UNAVAILABLE = new StatusCode("STATUS_SERVICE_UNAVAILABLE", 503);

			private readonly string _name;
			private readonly int _httpCode;

			/// <summary>
			/// The constructor is private, so these six instances are the only ones and codes can
			/// be compared by reference.
			/// </summary>
			private StatusCode(string name, int httpCode)
			{
				_name = name;
				_httpCode = httpCode;
			}

			/// <summary>
			/// Returns the same text as ToString(), which is the constant's field name.
			/// </summary>
			public string name()
			{
				return _name;
			}

			public int binaryCode()
			{
				// Integer arithmetic: 503 gives 5*32 + 3 = 163 (0xA3), and 406 gives 4*32 + 6 =
				// 134 (0x86). A detail part of 32 or more would spill into the class bits.
				return (_httpCode / 100) * 32 + _httpCode % 100;
			}

			public override string ToString()
			{
				return _name;
			}
		}
	}
}
