using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Net;
using com.quararex.common.logging;
using com.quararex.types.primitives;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace com.quararex.common.utils
{
	/// <summary>
	/// Utility class for managing HTTP interactions (GET, POST, etc)
	/// </summary>
	public class HttpUtilities
	{
		/// <summary>
		/// Name of the cookies attribute (_cookies)
		/// </summary>
		public static readonly string COOKIES_PROPERTY = "_cookies";
		
		private static readonly TraceSource _logger = LoggerFactory.getLogger(typeof(HttpUtilities));

		/// <summary>
		/// Configures the webrequest object with login credentials and applicable headers.
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <returns>Configured webrequest object</returns>
		private static HttpWebRequest CreateWebRequest(string url, string username, string password, JObject headers,
			bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			// Each request gets a fresh CookieContainer. Without one, cookies set by the response
			// are not kept, and the withCookies paths read them back from this container. Because
			// it is new every time, no cookies carry from one call to the next.
			HttpWebRequest req = (HttpWebRequest)System.Net.WebRequest.Create(url);
			req.CookieContainer = new CookieContainer();
			if (ignoreSSLErrors)
			{

			    req.ServerCertificateValidationCallback =
			        delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
			        {
			            return true;
			        };
			}
			
			// timeout is in seconds and Timeout in milliseconds, so 2.5 becomes 2500. Zero or
			// negative values keep the default timeout.
			if (timeout > 0)
				req.Timeout = (int)(timeout * 1000);

			if (useProxy) {
				if(String.IsNullOrEmpty(proxyScheme))
					proxyScheme = "http";

				if (!String.IsNullOrEmpty(proxyHost) && proxyPort != 0) {
					String proxyUrl = String.Format("{0}://{1}:{2}", proxyScheme, proxyHost, proxyPort);
					WebProxy proxy = new WebProxy(proxyUrl);
					req.Proxy = proxy;
				}
			}

			// Credentials are attached only when both username and password are non-null. With
			// NTLM, the domain is set and PreAuthenticate is on. Without NTLM, the credentials are
			// attached with no domain.
			if (username != null && password != null)
			{
				NetworkCredential credentials = new NetworkCredential(username, password);
				if (useNTLM) {
					req.UseDefaultCredentials = false;
					req.PreAuthenticate = true;
					credentials.Domain = domain;
				}
				req.Credentials = credentials;
			}

			// Each JSON value is sent as its ToString() text. Headers.Add rejects restricted
			// headers such as Content-Type or User-Agent with an ArgumentException; those must be
			// set through request properties.
			if (headers != null)
			{
				foreach(KeyValuePair<string, Newtonsoft.Json.Linq.JToken> item in headers)
				{
					string headerName = item.Key;
					string headerValue = item.Value.ToString();
					req.Headers.Add(headerName, headerValue);
				}
			}
			return req;
		}
		
		/// <summary>
		/// Sends a simple GET request against a web service endpoint
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <returns>Cookie value returned by the target service.  Useful for maintaining a session </returns>
		public static string GetCookies(string url, string username, string password, JObject headers,
			bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			// The body is read to the end and then discarded. Only the cookies stored for url are
			// returned, as "name=value; name=value", or "" if there are none. GetResponse throws
			// WebException on an error status, so nothing is returned in that case.
			string textResponse = "";
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			req.Method = "GET";
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				textResponse = streamReader.ReadToEnd();
			}
			
			res.Close();
			CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
			string cookieString = cookiesToString(cookies);
			textResponse = cookieString;
			
 			return textResponse;
		}
		
		/// <summary>
		/// Sends a DELETE request to a given web service endpoint
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, appends returned cookies to the end of the response data</param>
		/// <returns>Data returned by the target service.</returns>
		/// <seealso cref="GetCookies">To return just the cookies</seealso> 
		public static string Delete(string url, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			string textResponse = "";
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			// With withCookies, the result is the cookie string, ';', then the body. Example:
			// "a=1; b=2;body". With no cookies the result starts with ';'.
			req.Method = "DELETE";
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				textResponse = streamReader.ReadToEnd();
			}
			
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				textResponse = cookieString + ";" + textResponse;
			}
			
 			return textResponse;
		}
		
		/// <summary>
		/// Sends a GET request to the target web service and loads the result as an XML document
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, includes cookies as an attribute on the Document Element</param>
		/// <returns>XmlDocument object</returns>
		public static XmlDocument LoadXML(string url, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			XmlDocument response = null;
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			req.Method = "GET";
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				// The body must be well-formed XML, or LoadXml throws after the response has been
				// read.
				String textResponse = streamReader.ReadToEnd();
				response = new XmlDocument();
				response.LoadXml(textResponse);
			}
			
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				// The cookie string is stored as the "_cookies" attribute on the root element.
				response.DocumentElement.SetAttribute(COOKIES_PROPERTY, cookieString);
			}
			
 			return response;
		}
		
		/// <summary>
		/// Sends a GET request to the target web service and loads the result as a string
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, appends returned cookies to the end of the result data</param>
		/// <returns>String content as returned by the target service</returns>
		/// <seealso cref="GetCookies">To return just the cookies</seealso> 
		public static string LoadText(string url, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			string textResponse = "";
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			req.Method = "GET";
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				textResponse = streamReader.ReadToEnd();
			}
			
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				textResponse = cookieString + ";" + textResponse;
			}
			
 			return textResponse;
		}
		
		/// <summary>
		/// Sends a GET request to the target web service and loads the result as a binary byte array
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <returns>Binary image content returned by the target service</returns>
		public static byte[] LoadBinary(string url, string username, string password, JObject headers, 
			bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			byte[] binResponse = new byte[0];
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			req.Method = "GET";
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			// The response stream is closed here before the response itself.
			binResponse = StreamUtilities.readStreamToByteArray(responseStream);
			responseStream.Close();

			res.Close();
			
 			return binResponse;
		}
		
		/// <summary>
		/// Sends a GET request to the target web service and loads the result as a JSON object
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, includes cookies as an attribute in the returned JSON object</param>
		/// <returns>JSON Object representing the target service response</returns>
		public static JObject LoadJSON(string url, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy,
			string proxyHost, int proxyPort, string proxyScheme)
		{
			JObject response = null;
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			req.Method = "GET";
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				String textResponse = streamReader.ReadToEnd();
				// The body must parse as a JSON object for response to be usable below.
				response = JSONUtilities.readJSON(textResponse);
			}
			
			res.Close();
			if (withCookies) {
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				// JObject.Add throws if the service already returned a "_cookies" property.
				response.Add(COOKIES_PROPERTY, cookieString);
			}
			
 			return response;
		}
		
		/// <summary>
		/// Sends a POST request to a target service of a given content type.  
		/// (For text payloads such as JS, XML, or non-JSON encoded textual data payloads)
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="content">String content payload to be sent to the target service</param>
		/// <param name="contentType">Content Type (MIME) of the payload</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, appends cookies to the end of the results data</param>
		/// <returns>String content returned by the target service</returns>
		public static string PostText(string url, string content, string contentType, string username, string password, JObject headers,
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			string textResponse = "";
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			// With null content, Method stays at the default GET and no body or Content-Type is
			// sent. The same holds for every Post and Put method below.
			if (content != null)
			{
				req.Method = "POST";
				req.ContentType = contentType;

				Stream requestStream = req.GetRequestStream();
				// A StreamWriter without an encoding writes UTF-8 without a BOM, whatever charset
				// contentType names. Disposing the writer closes the request stream, which has to
				// happen before GetResponse.
				using (StreamWriter streamWriter = new StreamWriter(requestStream))
				{
					streamWriter.Write(content);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				textResponse = streamReader.ReadToEnd();
			}
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				// Same format as Delete: cookies, ';', then the body.
				textResponse = cookieString + ";" + textResponse;
			}
			
 			return textResponse;
		}
		
		/// <summary>
		/// Sends a raw binary image payload to a given target web service endpoint and loads the response as a binary byte array
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="content">Raw binary payload to be sent to the target service.</param>
		/// <param name="mimeType">The mime type of the payload</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <returns>Binary image content returned by the target service</returns>
		public static byte[] PostImage(string url, byte[] content, string mimeType, string username, string password, JObject headers, 
			bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			byte[] binResponse = new byte[0];
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				req.Method = "POST";
				// mimeType is the only thing telling the service how to read the bytes.
				req.ContentType = mimeType;
				
				Stream requestStream = req.GetRequestStream();
				using (requestStream)
				{
					requestStream.Write(content, 0, content.Length);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			binResponse = StreamUtilities.readStreamToByteArray(responseStream);
			res.Close();

			return binResponse;
		}

		/// <summary>
		/// Sends a raw binary payload to a given target web service endpoint and loads the response as a binary byte array
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="content">Raw binary payload to be sent to the target service.</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <returns>Binary content returned by the target service</returns>
		public static byte[] PostBinary(string url, byte[] content, string username, string password, JObject headers, 
			bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			byte[] binResponse = new byte[0];
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				// No Content-Type is set for this payload.
				req.Method = "POST";
				
				Stream requestStream = req.GetRequestStream();
				using (requestStream)
				{
					requestStream.Write(content, 0, content.Length);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			binResponse = StreamUtilities.readStreamToByteArray(responseStream);
			res.Close();
 			
 			return binResponse;
		}
		
		/// <summary>
		/// Sends a POST request to a given target service with a JSON payload.  
		/// Loads the output as a JSON object
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="content">JSON object containing the payload to be sent to the target service.</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, adds cookies returned from the target service as an attribute on the returned JSON object</param>
		/// <returns>JSON Object representing the target service response</returns>
		public static JObject PostJSON(string url, JObject content, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			JObject response = null;
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				req.Method = "POST";
				// The JSON text is written as UTF-8, and the reply must be a JSON object.
				req.ContentType = RESTAPIConstants.MIME_TYPE_JSON;

				Stream requestStream = req.GetRequestStream();
				using (StreamWriter streamWriter = new StreamWriter(requestStream))
				{
					//details of json request
					streamWriter.Write(JSONUtilities.writeJSON(content));
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				response = JSONUtilities.readJSON(streamReader.ReadToEnd());
			}
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				// JObject.Add throws if the reply already has a "_cookies" property.
				response.Add(COOKIES_PROPERTY, cookieString);
			}
			
 			return response;
		}
		
		/// <summary>
		/// Sends a POST request to a given target service with an XML document payload.  
		/// Will load the results too XML object
		/// </summary>
		/// <param name="url">HTTP address in the form or http://192.168.1.100</param>
		/// <param name="content">XML content to be sent to the target service.</param>
		/// <param name="username">Login username to authenticate against the target service</param>
		/// <param name="password">Login password to authenticate against the target service</param>
		/// <param name="headers">Additional headers to be sent to the target service</param>
		/// <param name="withCookies">If true, adds cookies returned from the target service as an attribute on the Document Element</param>
		/// <returns>XmlDocument object</returns>
		public static XmlDocument PostXML(string url, XmlDocument content, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			XmlDocument response = null;
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				req.Method = "POST";
				req.ContentType = RESTAPIConstants.MIME_TYPE_XML;
				
				Stream requestStream = req.GetRequestStream();
				using (StreamWriter streamWriter = new StreamWriter(requestStream))
				{
					// OuterXml includes whatever declaration the document holds, but the bytes are
					// written as UTF-8 regardless of the encoding it names.
					streamWriter.Write(content.OuterXml);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				response = XMLUtilities.createDocument(streamReader.ReadToEnd());
			}
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				// The cookie string is stored as the "_cookies" attribute on the root element.
				response.DocumentElement.SetAttribute(COOKIES_PROPERTY, cookieString);
			}
			
 			return response;
		}
		
		/// <summary>
		/// Same as PostJSON but with PUT; with null content the request is sent as GET with no
		/// body.
		/// </summary>
		public static JObject PutJSON(string url, JObject content, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			JObject response = null;
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				req.Method = "PUT";
				req.ContentType = RESTAPIConstants.MIME_TYPE_JSON;

				Stream requestStream = req.GetRequestStream();
				using (StreamWriter streamWriter = new StreamWriter(requestStream))
				{
					//details of json request
					streamWriter.Write(JSONUtilities.writeJSON(content));
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				response = JSONUtilities.readJSON(streamReader.ReadToEnd());
			}
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				response.Add(COOKIES_PROPERTY, cookieString);
			}
			
 			return response;
		}
		
		/// <summary>
		/// Same as PostBinary but with PUT. No Content-Type is set, and null content sends a GET.
		/// </summary>
		public static byte[] PutBinary(String url, byte[] content, string username, string password, JObject headers, 
			bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme)
		{
			byte[] binResponse = new byte[0];
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if(content != null)
			{
				req.Method = "PUT";
				
				Stream requestStream = req.GetRequestStream();
				using (requestStream)
				{
					requestStream.Write(content, 0, content.Length);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			binResponse = StreamUtilities.readStreamToByteArray(responseStream);
			res.Close();
			
 			return binResponse;
		}
		
		/// <summary>
		/// Same as PostText but with PUT, including UTF-8 body bytes and the "cookies;body" result
		/// format.
		/// </summary>
		public static string PutText(string url, string content, string contentType, string username, string password, JObject headers,
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme) {
			
			String textResponse = "";
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				req.Method = "PUT";
				req.ContentType = contentType;

				Stream requestStream = req.GetRequestStream();
				using (StreamWriter streamWriter = new StreamWriter(requestStream))
				{
					streamWriter.Write(content);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				textResponse = streamReader.ReadToEnd();
			}
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				textResponse = cookieString + ";" + textResponse;
			}
			
 			return textResponse;
		}
		
		/// <summary>
		/// Same as PostXML but with PUT. The cookie string goes on the root element as "_cookies".
		/// </summary>
		public static XmlDocument PutXML(string url, XmlDocument content, string username, string password, JObject headers, 
			bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, 
			string proxyHost, int proxyPort, string proxyScheme) {
			
			XmlDocument response = null;
			HttpWebRequest req = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM, workstation, domain,
			                                      useProxy, proxyHost, proxyPort, proxyScheme);
			
			if (content != null)
			{
				req.Method = "PUT";
				req.ContentType = RESTAPIConstants.MIME_TYPE_XML;

				Stream requestStream = req.GetRequestStream();
				using (StreamWriter streamWriter = new StreamWriter(requestStream))
				{
					streamWriter.Write(content.OuterXml);
				}
			}
			
			WebResponse res = req.GetResponse();
			Stream responseStream = res.GetResponseStream();
			using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
			{
				response = XMLUtilities.createDocument(streamReader.ReadToEnd());
			}
			res.Close();
			if (withCookies)
			{
				//append cookies to the end of the response
				CookieCollection cookies = req.CookieContainer.GetCookies(new Uri(url));
				string cookieString = cookiesToString(cookies);
				response.DocumentElement.SetAttribute(COOKIES_PROPERTY, cookieString);
			}
			
 			return response;
		}
		
		
		/// <summary>
		/// Joins name=value pairs with "; " and no leading or trailing separator, for example "a=1;
		/// b=2". Path, domain and expiry are left out. A null or empty collection gives "".
		/// </summary>
		protected static string cookiesToString(CookieCollection cookies)
		{
			StringBuilder cookieString = new StringBuilder();
			if (cookies != null)
			{
				bool firstCookie = true;
				foreach (Cookie cookie in cookies)
				{
					if (firstCookie)
					{
						firstCookie = false;
					}
					else
					{
						cookieString.Append("; ");
					}
					cookieString.Append(cookie.Name);
					cookieString.Append("=");
					cookieString.Append(cookie.Value);
				}
			}
			return cookieString.ToString();
		}
	}
}
