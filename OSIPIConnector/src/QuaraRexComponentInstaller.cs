/*
 * Provisions a remote server for a PI integration over HTTP. It checks for, creates, enables,
 * restarts and deletes named Things, and it checks for and uploads an extension package. Each JSON
 * service call goes through InvokeQuaraRexService, which builds an http URL from the stored
 * address and port, sends a POST with the AppKey header and returns the raw response for the
 * caller to read or close. Responses that carry data are parsed as JSON objects whose "rows" array
 * holds the results. The upload path builds its own request and sends the zip that sits beside the
 * executing assembly as a multipart body, but only when the package list lacks the extension.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

namespace com.quararex.osipi
{
    /// <summary>
    /// Instances keep only the three read-only connection settings given to the constructor, so one
    /// instance can serve any number of calls against one server.
    /// </summary>
    public class QuaraRexComponentInstaller
    {
        #region Eclosure Internals 

        private readonly string serverAddress;
        private readonly int serverPort;
        /// <summary>
        /// Sent as the AppKey header on every request, including the multipart upload.
        /// </summary>
        private readonly string applicationKey;

        #endregion

        /// <summary>
        /// Create component with specified server address and port
        /// </summary>
        /// <param name="serverAddress">QuaraRex server IP address</param>
        /// <param name="serverPort">QuaraRex server port</param>
        /// <param name="applicationKey">QuaraRex Application Key</param>
        public QuaraRexComponentInstaller(string serverAddress, int serverPort, string applicationKey)
        {
            this.serverAddress = serverAddress;
            this.applicationKey = applicationKey;
            this.serverPort = serverPort;
        }

        /// <summary>
        /// Check if the specified Thing is already created
        /// </summary>
        public bool IsThingCreated(string thingName)
        {
            #region Service Request
            string endpoint = "/Quararex/Resources/EntityServices/Services/GetEntityList";
            // The name is placed verbatim into the JSON text as the nameMask value, and any
            // returned row counts as the Thing existing.
            string jsonPayload = "{\"type\":\"Thing\",\"nameMask\":\"" + thingName + "\"}";
            HttpWebResponse httpWebResponse = InvokeQuaraRexService(endpoint, jsonPayload);
            #endregion

            #region Response Processing
            // The response body is decoded as ASCII before parsing.
            Encoding enc = Encoding.ASCII;
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), enc))
            {
                string jsonResult = streamReader.ReadToEnd();
                JObject parsedJSON = JObject.Parse(jsonResult);
                // Each element of "rows" is cast to JObject, so a body without a "rows" array
                // throws instead of yielding false.
                List<JObject> results = ((JArray)parsedJSON["rows"]).Select(t => (JObject)t).ToList();
                if (results.Count > 0)
                    return true;
            }
            #endregion

            //Return false
            return false;
        }

        /// <summary>
        /// Create new Thing based on OSIPITemplate
        /// </summary>
        public void CreateThing(string thingName)
        {
            #region Service Request
            string endpoint = "/Quararex/Resources/EntityServices/Services/CreateThing";
            string thingTemplateName = "OSIPITemplate";
            // Every Thing created here gets an empty description and the fixed template name
            // above.
            string jsonPayload = "{\"name\":\"" + thingName + "\",\"description\":\"\",\"thingTemplateName\":\"" + thingTemplateName + "\"}";
            // The response is closed only to release the connection; failures surface as
            // exceptions from GetResponse rather than as a return value.
            InvokeQuaraRexService(endpoint, jsonPayload).Close();
            #endregion
        }

        /// <summary>
        /// Enable specified Thing
        /// </summary>
        public bool EnableThing(string thingName)
        {
            #region Service Request

            // Unlike the create and delete calls, the Thing name goes into the URL path, and no
            // body is sent.
            string endpoint = "/Quararex/Things/" + thingName + "/Services/EnableThing";
            using HttpWebResponse httpWebResponse = InvokeQuaraRexService(endpoint);
            // GetResponse throws a WebException for error statuses, so false is returned only for
            // a success code other than 200, such as 204.
            if (httpWebResponse.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }
            #endregion

            //Otherwise return false
            return false;
        }

        /// <summary>
        /// Restart specified Thing
        /// </summary>
        /// <param name="thingName">Thing Name</param>
        public void RestartThing(string thingName)
        {
            #region Service Request

            string endpoint = "/Quararex/Things/" + thingName + "/Services/RestartThing";
            // The response is closed without checking its status; an error status throws from
            // GetResponse.
            InvokeQuaraRexService(endpoint).Close();
            #endregion
        }

        /// <summary>
        /// Delete specified Thing
        /// </summary>
        public void DeleteThing(string thingName)
        {
            #region Service Request
            string endpoint = "/Quararex/Resources/EntityServices/Services/DeleteThing";
            // Deletion is addressed by name in the JSON body to the generic entity service, not to
            // a per-Thing URL.
            string jsonPayload = "{\"name\":\"" + thingName + "\"}";
            InvokeQuaraRexService(endpoint, jsonPayload).Close();
            #endregion
        }

        /// <summary>
        /// Invoke Service to Create Remote Thing
        /// </summary>
        public bool CreateRemoteThing(string thingName)
        {
            bool result = false;

            // An existing Thing short-circuits to true without calling the remote service, so the
            // method can be called repeatedly for the same name.
            if (!IsThingCreated(thingName))
            {

                #region Service Request

                string endpoint = "/Quararex/Things/OSIPI.RemoteThingManagementThing/Services/CreateRemoteThing";
                string jsonPayload = "{\"name\":\"" + thingName + "\"}";
                HttpWebResponse httpWebResponse = InvokeQuaraRexService(endpoint, jsonPayload);

                #endregion

                #region Response Processing

                // A 200 response is required before the body is read; any other success code
                // leaves the result false.
                if (httpWebResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {

                    Encoding encoding = Encoding.ASCII;
                    using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), encoding))
                    {
                        string jsonResult = streamReader.ReadToEnd();
                        JObject parsedJSON = JObject.Parse(jsonResult);
                        List<JObject> list = ((JArray)parsedJSON["rows"]).Select(t => (JObject)t).ToList();
                        // Only the "result" field of the first row is used; an empty "rows" array
                        // throws ArgumentOutOfRangeException.
                        result = (bool)list[0]["result"];
                    }
                }
                #endregion
            }
            else
            {
                result = true;
            }

            return result;
        }

        #region Internal Methods

        /// <summary>
        /// Shared by every JSON call: the caller owns the returned response and must close or
        /// dispose it.
        /// </summary>
        private HttpWebResponse InvokeQuaraRexService(string endpoint, string jsonPayload)
        {
            string serviceUrl = "http://" + serverAddress + ":" + serverPort.ToString() + endpoint;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(serviceUrl);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Accept = "application/json";
            httpWebRequest.Method = "POST";
            httpWebRequest.Headers.Add("AppKey", applicationKey);
            // With a null or empty payload no request stream is opened, and the POST goes out with
            // no body.
            if (!string.IsNullOrEmpty(jsonPayload))
            {
                // Disposing the writer flushes and closes the request stream, which has to happen
                // before GetResponse sends the request.
                using (StreamWriter streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(jsonPayload);
                }
            }
            return httpWebRequest.GetResponse() as HttpWebResponse;
        }

        private HttpWebResponse InvokeQuaraRexService(string endpoint)
        {
            return InvokeQuaraRexService(endpoint, null);
        }

        /// <summary>
        /// Fetches every extension package the server reports, each as a JObject row; both lookup
        /// methods below call it afresh, so each lookup costs one request.
        /// </summary>
        private List<JObject> GetExtensionPackageList()
        {
            List<JObject> packageList = new List<JObject>();

            #region Service Request
            string endpoint = "/Quararex/Subsystems/PlatformSubsystem/Services/GetExtensionPackageList";

            HttpWebResponse httpWebResponse = InvokeQuaraRexService(endpoint);
            #endregion

            #region Response Processing
            Encoding enc = Encoding.ASCII;
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), enc))
            {
                string jsonResult = streamReader.ReadToEnd();
                JObject parsedJSON = JObject.Parse(jsonResult);
                packageList = ((JArray)parsedJSON["rows"]).Select(t => (JObject)t).ToList();
            }
            #endregion

            //Return 
            return packageList;
        }

        /// <summary>
        /// Check is extension with specified name is available on QuaraRex Server
        /// </summary>
        public bool IsExtensionAvailable(string name)
        {
            bool result = false;
            List<JObject> packageList = GetExtensionPackageList();
            // Names are compared exactly, and the loop keeps scanning after a match; the result is
            // the same either way.
            foreach (JObject jObject in packageList)
            {
                string packageName = (string)jObject["name"];
                if (packageName == name)
                {
                    result = true;
                }
            }

            //Return
            return result;
        }

        /// <summary>
        /// Get extension package version from server
        /// </summary>
        public string GetExtensionPacakgeVersion(string name)
        {
            List<JObject> packageList = GetExtensionPackageList();

            foreach (JObject jObject in packageList)
            {
                string packageName = (string)jObject["name"];
                // The match is by substring, and the first hit wins: for example, "OSIPI" would
                // match a package named "OSIPILibrary".
                if (packageName.Contains(name))
                {
                    return (string)jObject["packageVersion"];
                }
            }
            //Exception if no extension found with the specified name
            throw new Exception();
        }

        /// <summary>
        /// Used only to encode the multipart header and footer text; the file bytes are written
        /// unchanged.
        /// </summary>
        private static readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// Uploads an extensions to the connected QuaraRex server
        /// </summary>
        public void UploadExtensionToQuaraRex()
        {
            #region Only upload extension if it's not already uploaded
            // The check uses the package name from the server's metadata, not the zip file name
            // being uploaded.
            if (!IsExtensionAvailable(extensionName))
            {
                #region Service Request
                string endpoint = "/Quararex/ExtensionPackageUploader";
                string serviceUrl = "http://" + serverAddress + ":" + serverPort.ToString() + endpoint;
                // The zip is resolved in the directory of the executing assembly, not in the
                // current working directory.
                string assemblyPath = Path.Combine(executionDirectory, extensionFileName);

                byte[] fileData = ReadFile(assemblyPath);

                // Format "N" writes the Guid as 32 hex digits with no hyphens, so the boundary is
                // ten dashes followed by 32 hex characters, which is unlikely to occur inside the
                // file bytes.
                string boundary = string.Format("----------{0:N}", Guid.NewGuid());
                string contentType = "multipart/form-data; boundary=" + boundary;
                byte[] formData = GetMultipartFormData(boundary, extensionFileName, fileData);

                HttpWebRequest httpWebRequest = WebRequest.Create(serviceUrl) as HttpWebRequest;
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = contentType;
                httpWebRequest.CookieContainer = new CookieContainer();
                // ContentLength is set to the exact body size before the request stream is opened,
                // so the body is sent with a known length.
                httpWebRequest.ContentLength = formData.Length;

                httpWebRequest.Headers.Add("AppKey", applicationKey);
                // Sent with a fixed value alongside the AppKey on the upload request only.
                httpWebRequest.Headers.Add("X-XSRF-TOKEN", "TWX-XSRF-TOKEN-VALUE");

                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(formData, 0, formData.Length);
                    requestStream.Close();
                }
                // The upload response is discarded; an error status throws from GetResponse.
                httpWebRequest.GetResponse().Close();
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Builds a single-part body: a boundary line and part headers, then the raw file bytes,
        /// then the closing boundary, all copied into one array whose length the caller uses as
        /// ContentLength.
        /// </summary>
        private static byte[] GetMultipartFormData(string boundary, string fileName, byte[] fileData)
        {
            Stream formDataStream = new MemoryStream();

            // The part is named "file", carries the zip's file name, and declares its own
            // Content-Type as multipart/form-data.
            string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n",
                boundary, "file", fileName, "multipart/form-data");
            formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

            formDataStream.Write(fileData, 0, fileData.Length);

            // The leading CRLF ends the file data, and the trailing "--" after the boundary marks
            // the end of the whole body.
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // The stream is rewound to the start so that Read copies the whole body from the
            // beginning into the buffer.
            formDataStream.Position = 0;
            byte[] buffer = new byte[formDataStream.Length];
            formDataStream.Read(buffer, 0, buffer.Length);
            formDataStream.Close();

            return buffer;
        }

        private byte[] ReadFile(string path)
        {
            // The file is opened read-only, and a missing file throws FileNotFoundException before
            // any request is made.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The buffer is sized to the whole file, so the entire zip is held in memory, and
                // again in the form body.
                byte[] bytes = new byte[fileStream.Length];
                fileStream.Read(bytes, 0, bytes.Length);

                return bytes;
            }
        }
        #endregion
        #region Private Fields

        /// <summary>
        /// Name of extension package to be used for PI integration
        /// </summary>
        private const string extensionFileName = "OSIPILibrary.zip";

        /// <summary>
        /// Name of extension metadata
        /// </summary>
        private const string extensionName = "OSIPILibrary";

        /// <summary>
        /// Get assembly execution location
        /// </summary>
        private static readonly string executionLocation = Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Get assembly execution directory
        /// </summary>
        private static readonly string executionDirectory = Path.GetDirectoryName(executionLocation);
        #endregion
    }
}
