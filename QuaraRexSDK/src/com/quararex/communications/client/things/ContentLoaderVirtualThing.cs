/*
 * Publishes HTTP client operations as remote services of a virtual thing. Each public service
 * method carries attributes that declare its service name, category, result type and parameters
 * with their base types and defaults, and its body passes every argument unchanged to a matching
 * static HttpUtilities call. An incoming request reaches handleServiceRequest with a service name
 * and a ValueCollection. The name is first checked against the thing shape and then handed to a
 * ReflectionProcessor, which is given this instance and the parameters and produces the InfoTable
 * result. The class keeps no per-instance state beyond what the base class holds, and the
 * protected helpers at the end read typed values from a ValueCollection, falling back to a
 * caller-supplied default when a key is absent.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Xml;
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.logging;
using com.quararex.common.processors;
using com.quararex.common.utils;
using com.quararex.communications.client;
using com.quararex.communications.common;
using com.quararex.metadata.annotations;
using com.quararex.metadata.collections;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.primitives;
using com.quararex.types;


namespace com.quararex.communications.client.things
{
    /// <summary>
    /// Every service method here is a pass-through. The attributes define the contract callers see,
    /// and the body only forwards, so a change to what a service does has to be made in
    /// HttpUtilities, while a change to its name, parameters or defaults is made in the attributes.
    /// Across the class each baseType pairs with one C# type: STRING with string, NUMBER with
    /// double, INTEGER with int, BOOLEAN with bool, JSON with JObject, XML with XmlDocument, and
    /// both IMAGE and BLOB with byte[]. A new parameter should keep that pairing.
    /// </summary>
    public class ContentLoaderVirtualThing : VirtualThing
    {
        /// <summary>
        /// One TraceSource obtained from LoggerFactory for this type. Because the field is static
        /// and readonly, it is set once when the type is initialized and is shared by every
        /// instance, so log output from all loader things goes through the same source.
        /// </summary>
        private static readonly TraceSource LOG = LoggerFactory.getLogger(typeof(ContentLoaderVirtualThing));

        /// <summary>
        /// The name, description and client go straight to the VirtualThing base constructor.
        /// Nothing is validated in this constructor, so null or empty arguments are left for the
        /// base class to handle.
        /// </summary>
        public ContentLoaderVirtualThing(string name, string description, ConnectedThingClient client) : base(name,description,client)
        {
            // Runs only after the base constructor has returned, so any base state is in place
            // before annotation-driven setup begins. handleServiceRequest later asks
            // getThingShape() and getServiceProcessor() about service names, and those lookups can
            // only succeed once setup of this kind is complete.
            initializeFromAnnotations();

            // Logged last, so the message appears only when both the base constructor and
            // initializeFromAnnotations have returned without throwing. The text comes from
            // ToString() on the fully constructed object.
            LoggerFactory.Log(LOG, TraceEventType.Information, "Creating new " + this.ToString());
        }

        /* Handle Service Requests
         * ServiceName 		- String, name of service being requested
         * parameters 		- ValueCollection, requested service parameters
         * It is mandatory to implement this method
         * The user is expected to return an InfoTable in line with the Entity Definition
         * Failure to do so could result in unexpected system behavior.
         */
        public override InfoTable handleServiceRequest(string serviceName, ValueCollection parameters)
        {
            // The definition lookup comes before the processor lookup, so an unknown service name
            // is rejected without touching any processor. Only sd's nullness is used in this
            // method; nothing else is read from the definition.
            com.quararex.metadata.ServiceDefinition sd = getThingShape().getServiceDefinition(serviceName);
            // A null definition means the thing shape knows no service by this name. The check is
            // against the shape, not against the C# methods of this class.
            if (sd == null)
            {
                // Reported with the NOT_FOUND status, and the message names both the service and
                // this thing, for example "Service [Foo] Does Not Exist On Thing [Loader1]". The
                // exception leaves this method, so nothing below runs.
                throw new InvalidRequestException("Service [" + serviceName + "] Does Not Exist On Thing [" + getName() + "]",
                        RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
            }

            // The code treats a service that has a definition but no processor as its own failure.
            // Both failures use the same exception type and status and differ only in message text
            // ("Service Processor" instead of "Service"), which is the way to tell them apart in
            // logs.
            ReflectionProcessor processor = getServiceProcessor(serviceName);
            // Without this check, a missing processor would surface as a null reference on the
            // next line instead of a not-found error naming the service.
            if (processor == null)
            {
                // Same status as the missing-definition case, so a caller cannot tell the two
                // apart by status code alone.
                throw new InvalidRequestException("Service Processor [" + serviceName + "] Does Not Exist On Thing [" + getName() + "]",
                        RESTAPIConstants.StatusCode.STATUS_NOT_FOUND);
            }

            // The processor receives this instance and the raw ValueCollection, and its InfoTable
            // is returned unchanged. Any exception raised by the service method or by
            // HttpUtilities is not caught in this method and reaches the caller as is.
            return processor.processService(this, parameters);
        }

        /// <summary>
        /// Declares the GetCookies service in the Cookies category with a STRING result. Unlike
        /// most services here, it has no withCookies parameter. url, username, password, headers
        /// and ignoreSSLErrors declare no defaultValue aspect. The rest declare one, such as
        /// timeout 60 (seconds, per its description), useNTLM false, useProxy false, proxyPort 8080
        /// and proxyScheme http.
        /// </summary>
        [QuararexServiceDefinition( name="GetCookies", description="Issue a URL call and get the returned cookies back", category="Cookies")]
        [return: QuararexServiceResult( name="result", description="Cookies", baseType="STRING" )]
        public string GetCookies(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url
            ,[QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username
            ,[QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password
            ,[QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers
            ,[QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors
            ,[QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout
            ,[QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM
            ,[QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation
            ,[QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain
            ,[QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy
            ,[QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost
            ,[QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort
            ,[QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // All thirteen arguments are forwarded positionally in declaration order. If the
             // signature were reordered without reordering this call, values would silently land
             // in the wrong HttpUtilities parameter wherever neighbouring types match, for example
             // username and password, or workstation and domain, and the compiler would not catch
             // it.
             return HttpUtilities.GetCookies(url,username,password,headers,ignoreSSLErrors,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares the Delete service in the Delete category with a STRING result. It takes the
        /// shared credential, header, SSL, timeout, NTLM and proxy parameters plus withCookies,
        /// which defaults to false. It has no body parameter; the url is the only target.
        /// </summary>
        [QuararexServiceDefinition( name="Delete", description="Invoke an HTTP delete request on a URL", category="Delete")]
        [return: QuararexServiceResult( name="result", description="Result as string", baseType="STRING" )]
        public string Delete(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url
            ,[QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username
            ,[QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password
            ,[QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers
            ,[QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors
            ,[QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies
            ,[QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout
            ,[QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM
            ,[QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation
            ,[QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain
            ,[QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy
            ,[QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost
            ,[QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort
            ,[QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Forwards fourteen arguments. withCookies sits between ignoreSSLErrors and timeout,
             // the same position it holds in every other service that has it, and the call follows
             // the signature order exactly.
             return HttpUtilities.Delete(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares GetText in the Text category with a STRING result. Its parameter list and
        /// defaults match LoadText further down, and both bodies make the same
        /// HttpUtilities.LoadText call, so the two service names run identical code for the same
        /// arguments.
        /// </summary>
        [QuararexServiceDefinition( name="GetText", description="Get text content from a URL", category="Text")]
        [return: QuararexServiceResult( name="result", description="Loaded content as text content", baseType="STRING" )]
        public string GetText(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Calls HttpUtilities.LoadText, the same helper used by the LoadText service.
             // Changing that helper changes both services at once.
             return HttpUtilities.LoadText(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares GetXML in the XML category with an XML result. It uses the same parameter list
        /// and defaults as the LoadXML service and makes the same HttpUtilities.LoadXML call.
        /// </summary>
        [QuararexServiceDefinition( name="GetXML", description="Get XML content from a URL", category="XML")]
        [return: QuararexServiceResult( name="result", description="Loaded content as text content", baseType="XML" )]
        public XmlDocument GetXML(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // The XmlDocument returned by HttpUtilities.LoadXML is passed back as is. Any
             // transport or parse exception from that call is not caught in this method.
             return HttpUtilities.LoadXML(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares GetJSON in the JSON category with a JSON result. It shares its parameter list,
        /// defaults and HttpUtilities.LoadJSON call with the LoadJSON service.
        /// </summary>
        [QuararexServiceDefinition(name="GetJSON", description="Get json content from a URL", category = "JSON")]
        [return: QuararexServiceResult( name="result", description="Loaded content as text content", baseType="JSON" )]
        public JObject GetJSON(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Fourteen arguments forwarded in declaration order. headers is a JObject passed
             // through untouched; this method never inspects it or checks it for null.
             return HttpUtilities.LoadJSON(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares LoadXML in the XML category with an XML result. Apart from the service name and
        /// descriptions, it matches GetXML parameter for parameter.
        /// </summary>
        [QuararexServiceDefinition(name="LoadXML", description="Load XML Content from a URL", category = "XML")]
        [return: QuararexServiceResult( name="result", description="Loaded content as XML document", baseType="XML" )]
        public XmlDocument LoadXML(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // The same HttpUtilities.LoadXML call as GetXML, with withCookies after
             // ignoreSSLErrors. The result comes back without further processing.
             return HttpUtilities.LoadXML(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares LoadText in the Text category with a STRING result. It shares its parameters,
        /// defaults and HttpUtilities call with GetText.
        /// </summary>
        [QuararexServiceDefinition(name="LoadText", description="Load text content from a URL", category = "Text")]
        [return: QuararexServiceResult( name="result", description="Loaded content as text content", baseType="STRING" )]
        public string LoadText(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Forwards to HttpUtilities.LoadText in declaration order. Whatever string that call
             // returns, including null or an empty string, is returned unchanged.
             return HttpUtilities.LoadText(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares LoadImage in the Image category with an IMAGE result. It has no withCookies
        /// parameter, and its body makes the same HttpUtilities.LoadBinary call as the LoadBinary
        /// service. The two services differ only in declared result baseType (IMAGE here, BLOB
        /// there), category and descriptions.
        /// </summary>
        [QuararexServiceDefinition(name="LoadImage", description="Load image content from a URL", category = "Image")]
        [return: QuararexServiceResult( name="result", description="Loaded content as an image primitive", baseType="IMAGE" )]
        public byte[] LoadImage(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Thirteen arguments in declaration order. The returned bytes pass straight through,
             // so nothing in this method checks that they form an image.
             return HttpUtilities.LoadBinary(url,username,password,headers,ignoreSSLErrors,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares LoadBinary in the Binary category with a BLOB result. Like LoadImage and the
        /// other byte-array services, it has no withCookies parameter.
        /// </summary>
        [QuararexServiceDefinition(name="LoadBinary", description="Load binary content from a URL", category = "Binary")]
        [return: QuararexServiceResult( name="result", description="Loaded content as an blob/binary primitive", baseType="BLOB" )]
        public byte[] LoadBinary(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Identical call to the one in LoadImage. The byte array from
             // HttpUtilities.LoadBinary is returned unchanged.
             return HttpUtilities.LoadBinary(url,username,password,headers,ignoreSSLErrors,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares LoadJSON in the JSON category with a JSON result. It has the same parameter
        /// list and defaults as GetJSON.
        /// </summary>
        [QuararexServiceDefinition(name="LoadJSON", description="Load JSON content from a URL", category ="JSON")]
        [return: QuararexServiceResult( name="result", description="Loaded content as a JSON Object", baseType="JSON" )]
        public JObject LoadJSON(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Same HttpUtilities.LoadJSON call as GetJSON, so the two services stay in step only
             // while both forward here.
             return HttpUtilities.LoadJSON(url,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PostText in the Text category. content and contentType, placed right after url,
        /// are the posted body and the type text sent with it. Neither declares a default, and
        /// withCookies is present with a default of false.
        /// </summary>
        [QuararexServiceDefinition(name="PostText", description="Load text content from a URL via HTTP POST",category="Text")]
        [return: QuararexServiceResult( name="result", description="Loaded content as string", baseType="STRING" )]
        public string PostText(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as string", baseType="STRING" )] string content,
            [QuararexServiceParameter( name="contentType", description="Posted content type as string", baseType="STRING" )] string contentType,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Sixteen arguments forwarded in declaration order. content and contentType are both
             // strings, so swapping them in the signature or in this call would still compile but
             // send the type text as the body.
             return HttpUtilities.PostText(url,content,contentType,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PostImage in the Image category. The posted content is an IMAGE parameter
        /// carried as byte[], and mimeType follows it. Like the other byte-array services, it has
        /// no withCookies parameter.
        /// </summary>
        [QuararexServiceDefinition(name="PostImage", description="Load Image content from a URL via HTTP POST" ,category="Image")]
        [return: QuararexServiceResult( name="result", description="Loaded content as an image primitive", baseType="IMAGE" )]
        public byte[] PostImage(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as image", baseType="IMAGE" )] byte[] content,
            [QuararexServiceParameter( name="mimeType", description="Mime Type", baseType="STRING" )] string mimeType,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Fifteen arguments: url, content and mimeType, then the shared credential, header,
             // SSL, timeout, NTLM and proxy parameters. The returned bytes are passed through
             // unchanged.
             return HttpUtilities.PostImage(url,content,mimeType,username,password,headers,ignoreSSLErrors,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PostBinary in the Binary category with a BLOB body and BLOB result. There is no
        /// content-type or mime-type parameter and no withCookies parameter.
        /// </summary>
        [QuararexServiceDefinition(name="PostBinary", description="Load binary content from a URL via HTTP POST", category="Binary")]
        [return: QuararexServiceResult( name="result", description="Loaded content as an blob/binary primitive", baseType="BLOB" )]
        public byte[] PostBinary(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as image", baseType="BLOB" )] byte[] content,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Fourteen arguments in declaration order, with content placed straight after url,
             // matching PostBinary's signature.
             return HttpUtilities.PostBinary(url,content,username,password,headers,ignoreSSLErrors,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PostJSON in the JSON category. It posts a JObject body and returns a JObject,
        /// and it includes withCookies with a default of false.
        /// </summary>
        [QuararexServiceDefinition(name="PostJSON", description="Load JSON content from a URL via HTTP POST", category="JSON")]
        [return: QuararexServiceResult( name="result", description="Loaded content as JSON Object", baseType="JSON" )]
        public JObject PostJSON(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as JSON object", baseType="JSON" )] JObject content,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Fifteen arguments. content and headers are both JObject, so exchanging their
             // positions would compile but post the header object as the body.
             return HttpUtilities.PostJSON(url,content,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }
        
        /// <summary>
        /// Declares PostXML in the XML category. It posts an XmlDocument body, returns an
        /// XmlDocument, and takes withCookies with a default of false.
        /// </summary>
        [QuararexServiceDefinition(name="PostXML", description="Load XML content from a URL via HTTP POST", category="XML")]
        [return: QuararexServiceResult( name="result", description="Loaded content as XML document", baseType="XML" )]
        public XmlDocument PostXML(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as XML document", baseType="XML" )] XmlDocument content,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Forwards to HttpUtilities.PostXML in declaration order. The posted document is
             // handed over as the same object the caller supplied.
             return HttpUtilities.PostXML(url,content,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PutJSON in the JSON category. Its parameters and defaults are identical to
        /// PostJSON, and only the HttpUtilities method called differs.
        /// </summary>
        [QuararexServiceDefinition(name="PutJSON", description="Load JSON content from a URL via HTTP PUT", category="JSON")]
        [return: QuararexServiceResult( name="result", description="Loaded content as JSON Object", baseType="JSON" )]
        public JObject PutJSON(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as JSON object", baseType="JSON" )] JObject content,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Same argument order as PostJSON, so the content/headers pairing of JObject values
             // applies here as well.
             return HttpUtilities.PutJSON(url,content,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PutBinary in the Binary category. It mirrors PostBinary, with a BLOB body, a
        /// BLOB result and no type or withCookies parameter.
        /// </summary>
        [QuararexServiceDefinition(name="PutBinary", description="Load binary content from a URL via HTTP PUT", category="Binary")]
        [return: QuararexServiceResult( name="result", description="Loaded content as an blob/binary primitive", baseType="BLOB" )]
        public byte[] PutBinary(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as image", baseType="BLOB" )] byte[] content,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Fourteen arguments in declaration order, forwarded to HttpUtilities.PutBinary.
             return HttpUtilities.PutBinary(url,content,username,password,headers,ignoreSSLErrors,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PutText in the Text category. It mirrors PostText, with a string body, a
        /// contentType string and withCookies defaulting to false.
        /// </summary>
        [QuararexServiceDefinition(name="PutText", description="Load text content from a URL via HTTP PUT", category="Text")]
        [return: QuararexServiceResult( name="result", description="Loaded content as a string", baseType="STRING" )]
        public string PutText(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as string", baseType="STRING" )] string content,
            [QuararexServiceParameter( name="contentType", description="Posted content type as string", baseType="STRING" )] string contentType,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Sixteen arguments in the same order as PostText. content and contentType are both
             // strings here too, so their positions must stay aligned with the signature.
             return HttpUtilities.PutText(url,content,contentType,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Declares PutXML in the XML category. It mirrors PostXML, sending and returning an
        /// XmlDocument, with withCookies defaulting to false.
        /// </summary>
        [QuararexServiceDefinition(name="PutXML", description="Load XML content from a URL via HTTP PUT", category="XML")]
        [return: QuararexServiceResult( name="result", description="Loaded content as XML document", baseType="XML" )]
        public XmlDocument PutXML(
            [QuararexServiceParameter( name="url", description="URL to load", baseType="STRING" )] string url,
            [QuararexServiceParameter( name="content", description="Posted content as XML document", baseType="XML" )] XmlDocument content,
            [QuararexServiceParameter( name="username", description="Optional user name credential", baseType="STRING" )] string username,
            [QuararexServiceParameter( name="password", description="Optional password credential", baseType="STRING" )] string password,
            [QuararexServiceParameter( name="headers", description="Optional HTTP headers", baseType="JSON" )] JObject headers,
            [QuararexServiceParameter( name="ignoreSSLErrors", description="Ignore SSL Certificate Errors", baseType="BOOLEAN" )] bool ignoreSSLErrors,
            [QuararexServiceParameter( name="withCookies", description="Include cookies in response", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool withCookies,
            [QuararexServiceParameter( name="timeout", description="Optional timeout in seconds", baseType="NUMBER", aspects=new string[] { "defaultValue:60" } )] double timeout,
            [QuararexServiceParameter( name="useNTLM", description="Use NTLM Authentication", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useNTLM,
            [QuararexServiceParameter( name="workstation", description="Auth workstation", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string workstation,
            [QuararexServiceParameter( name="domain", description="Auth domain", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string domain,
            [QuararexServiceParameter( name="useProxy", description="Use Proxy server", baseType="BOOLEAN", aspects=new string[] { "defaultValue:false" } )] bool useProxy,
            [QuararexServiceParameter( name="proxyHost", description="Proxy host", baseType="STRING", aspects=new string[] { "defaultValue:" } )] string proxyHost,
            [QuararexServiceParameter( name="proxyPort", description="Proxy port", baseType="INTEGER", aspects=new string[] { "defaultValue:8080" } )] int    proxyPort,
            [QuararexServiceParameter( name="proxyScheme", description="Proxy scheme", baseType="STRING", aspects=new string[] { "defaultValue:http" } )] string proxyScheme
            )
        {
             // Forwards to HttpUtilities.PutXML in declaration order and returns the resulting
             // document unchanged.
             return HttpUtilities.PutXML(url,content,username,password,headers,ignoreSSLErrors,withCookies,timeout,useNTLM,workstation,domain,useProxy,proxyHost,proxyPort,proxyScheme);
        }

        /// <summary>
        /// Returns defaultValue only when the key is absent. When the key is present, its value is
        /// cast to string. A stored null therefore comes back as null rather than the default, and
        /// a stored non-string value makes the cast throw instead of falling back.
        /// </summary>
        protected string getStringParam(ValueCollection parameters, string name, string defaultValue)
        {
            string returnValue = defaultValue;

            // Only key presence is tested. The stored value is neither null-checked nor
            // type-checked before the cast below.
            if (parameters.ContainsKey(name))
            {
                returnValue = (string)parameters.getValue(name);
            }

            return returnValue;
        }

        /// <summary>
        /// Unlike the other readers, this one checks the runtime type before using the value. Only
        /// a stored Double is converted. A missing key, or a key holding any other type, including
        /// an int or a null, yields defaultValue without an error.
        /// </summary>
        protected int getIntegerParam(ValueCollection parameters, String name, int defaultValue)
        {
            int returnValue = defaultValue;

            if (parameters.ContainsKey(name))
            {
                Object value = parameters.getValue(name);
                // The is-test is false for null, so a stored null falls back to the default here,
                // while the other readers would return null or throw.
                if (value is Double)
                {
                    // Convert.ChangeType to int rounds to the nearest whole number with ties going
                    // to the even neighbour: 7.4 becomes 7, 7.5 becomes 8, and 6.5 becomes 6. A
                    // value outside the int range, or NaN, throws OverflowException rather than
                    // clamping.
                    returnValue = (int)Convert.ChangeType(value, typeof(int));
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the value with a direct cast from the stored object. A stored double is returned
        /// as is. A boxed int or any other type throws instead of converting, and so does a stored
        /// null, since null cannot become a double. Only an absent key gives defaultValue.
        /// </summary>
        protected double getDoubleParam(ValueCollection parameters, String name, double defaultValue)
        {
            double returnValue = defaultValue;

            if (parameters.ContainsKey(name))
            {
                returnValue = (double)parameters.getValue(name);
            }

            return returnValue;
        }

        /// <summary>
        /// Reference cast, so the cast itself makes no copy. The array returned is whatever object
        /// the collection holds, and a stored null comes back as null. A stored value of another
        /// type throws.
        /// </summary>
        protected byte[] getBlobParam(ValueCollection parameters, String name, byte[] defaultValue)
        {
            byte[] returnValue = defaultValue;

            if (parameters.ContainsKey(name))
            {
                returnValue = (byte[])parameters.getValue(name);
            }

            return returnValue;
        }

        /// <summary>
        /// Same pattern as getDoubleParam. A stored bool is unboxed, an absent key gives
        /// defaultValue, and a stored null or a value of another type throws rather than falling
        /// back.
        /// </summary>
        protected Boolean getBooleanParam(ValueCollection parameters, String name, Boolean defaultValue)
        {
            Boolean returnValue = defaultValue;

            if (parameters.ContainsKey(name))
            {
                returnValue = (Boolean)parameters.getValue(name);
            }

            return returnValue;
        }

        /// <summary>
        /// Reference cast to InfoTable. A stored InfoTable is returned as the same object the
        /// collection holds, a stored null is returned as null, and anything that is not an
        /// InfoTable throws. An absent key yields defaultValue, which may itself be null.
        /// </summary>
        protected InfoTable getInfoTableParam(ValueCollection parameters, String name, InfoTable defaultValue)
        {
            InfoTable returnValue = defaultValue;

            if (parameters.ContainsKey(name))
            {
                returnValue = (InfoTable)parameters.getValue(name);
            }

            return returnValue;
        }

    }
}
