using System;
using System.Collections.Generic;
using System.Text;

using com.quararex.common;
using com.quararex.common.utils;

namespace com.quararex.communications.common
{
    /// <summary>
    /// This class represents the security claims provided by a client to the server the can be used 
    /// to identify and authenticate the client.  This class contains a dictionary of claim names to claim
    /// values of type string that a handler can use to identify and authenticate the client.  The set of
    /// claims expected my differ based upon the type of connection the client is making to the server.
    /// <para/>
    /// The claims for each connection must be handled differently by the SecurityHandler code running on
    /// the server.
    /// <para/>
    /// For the REST/HTTP subsystem, standard REST API query parameters will be parsed into the securityClaims
    /// map, as well as the HTTP Headers.  This allows us to allow the client to interoperate with the key
    /// headers and parameters that a given REST client may expect or require.
    /// <para/>
    /// For WebSocket connections, the securityClaims must exist within the open request to be considered
    /// authenticated, otherwise a guest session will be created.
    /// </summary>
    public class SecurityClaims
    {
        /// <summary>
        /// This field is never null. The dictionary constructor stores the caller's instance rather
        /// than a copy, so addClaim also changes the caller's dictionary.
        /// </summary>
        private Dictionary<String, String> _claims = new Dictionary<string, string>();

        public SecurityClaims()
        {

        }

        /// <summary>
        /// This constructor sets the collection of claims.
        /// </summary>
        /// <param name="claims"></param>
        public SecurityClaims(Dictionary<String, String> claims)
        {
            if (claims != null)
            {
                _claims = claims;
            }
        }

        // Factory methods for use with HTTP and WebSocket connections as those interfaces
        // use a different header strategy.

        /// <summary>
        /// This methods allows us to build the claims from a H5 style header.
        /// </summary>
        public static SecurityClaims fromBasicAuth(String header)
        {
            SecurityClaims securityClaims = new SecurityClaims();

            // This assumes the header begins with a six-character scheme prefix such as "Basic ".
            // A header shorter than six characters throws ArgumentOutOfRangeException.
            String base64Str = header.Substring(6).Trim();
            byte[] bytes = new byte[0];
            Base64Decoder decoder = new Base64Decoder(base64Str);
            try
            {
                bytes = decoder.processBytes();
            }
            catch (Exception e)
            {
                throw;
            }

            String userId = "";
            String password = "";

            String data = Encoding.UTF8.GetString(bytes);

            // The split happens only at the first colon, so a password may contain colons. For
            // example, "bob:a:b" gives user ID "bob" and password "a:b". With no colon, the whole
            // text becomes the user ID and the password stays empty. Split with a count always
            // returns at least one element.
            String[] splits = data.Split(':', 2);
            if (splits.Length == 2)
            {
                userId = splits[0];
                password = splits[1];
            }
            else if (splits.Length == 1)
            {
                userId = splits[0];
            }

            // Both claims are always added, even when empty.
            securityClaims.addClaim(RESTAPIConstants.PARAM_USERID, userId);
            securityClaims.addClaim(RESTAPIConstants.PARAM_PASSWORD, password);

            return securityClaims;
        }

        /// <summary>
        /// This returns the live dictionary, so changes made by callers affect this object.
        /// </summary>
        public Dictionary<String, String> getClaims()
        {
            return _claims;
        }


        /// <summary>
        /// This method allows an HTTP/WebSockets connection to authenticate using an AppKey directly.
        /// </summary>
        public static SecurityClaims fromAppKey(String appkey)
        {
            SecurityClaims securityClaims = new SecurityClaims();
            securityClaims.addClaim(RESTAPIConstants.PARAM_APPKEY, appkey);
            return securityClaims;
        }

        /// <summary>
        /// This method allows WEBSOCKET connection to authenticate.
        /// </summary>
        public static SecurityClaims fromCredentials(String uid, String pwd)
        {
            SecurityClaims securityClaims = new SecurityClaims();
            securityClaims.addClaim(RESTAPIConstants.PARAM_USERID, uid);
            securityClaims.addClaim(RESTAPIConstants.PARAM_PASSWORD, pwd);
            return securityClaims;
        }

        /// <summary>
        /// This method allows building of headers from a client-provided set of HTTP
        /// headers.  The newer Websockets clients can provide these in the Websockets open header.
        /// </summary>
        public static SecurityClaims fromHttpHeaders(Dictionary<String, List<String>> headers)
        {
            SecurityClaims securityClaims = new SecurityClaims();

            // Copy user ID and password to claims
            if (headers.ContainsKey(RESTAPIConstants.PARAM_USERID) && headers.ContainsKey(RESTAPIConstants.PARAM_PASSWORD))
            {
             
                List<String> uids = headers[RESTAPIConstants.PARAM_USERID];
                List<String> pwds = headers[RESTAPIConstants.PARAM_PASSWORD];
                String uid = uids[0];
                String password = pwds[0];
                securityClaims.addClaim(RESTAPIConstants.PARAM_USERID, uid);
                securityClaims.addClaim(RESTAPIConstants.PARAM_PASSWORD, password);

            }
            // If not username/password credentials, look for appKey
            else if (headers.ContainsKey(RESTAPIConstants.PARAM_APPKEY))
            {
                List<String> appKeys = headers[RESTAPIConstants.PARAM_APPKEY];
                String appKey = appKeys[0];
                securityClaims.addClaim(RESTAPIConstants.PARAM_APPKEY, appKey);
            }
           
            return securityClaims;
        }

        /// <summary>
        /// This method returns whether the claims collection has any claims present.
        /// </summary>
        public Boolean hasClaims()
        {
            return _claims.Count > 0;
        }

        /// <summary>
        /// This method returns the number of claims in the map.
        /// </summary>
        public int count()
        {
            return _claims.Count;
        }

        public void addClaim(String name, String value)
        {
            // Dictionary.Add throws ArgumentException for a name already present and
            // ArgumentNullException for a null name.
            _claims.Add(name, value);
        }

        public override String ToString()
        {
            ObjectToString ots = new ObjectToString(GetType().Name);
            foreach (var kvp in _claims)
            {
                String k = kvp.Key;
                // The password value is replaced with asterisks so that it does not appear in the
                // text output.
                String v = kvp.Key.Equals(RESTAPIConstants.PARAM_PASSWORD) ? "********" : kvp.Value;
                ots.append(k, v);
            }
            return ots.ToString();
        }
    }
}
