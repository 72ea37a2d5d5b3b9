using System.Collections.Generic;
namespace GALDELOR.FreedomPay.Domain
{
    /// <summary>
    /// Http input object
    /// </summary>
    internal class HttpInput
    {
        /// <summary>
        /// Json content type
        /// </summary>
        internal const string JSON_CONTENT_TYPE = "application/json";
        /// <summary>
        /// XML content type
        /// </summary>
        internal const string XML_CONTENT_TYPE = "text/xml";
        /// <summary>
        /// Three retries by default; set RetryCount to zero for a single attempt.
        /// </summary>
        public HttpInput() 
        {
            RetryCount = 3;
        }
        /// <summary>
        /// Http timeout in seconds.
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// http url
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// request data in json
        /// </summary>
        public string RequestData { get; set; }
        /// <summary>
        /// request header
        /// </summary>
        public Dictionary<string, string> Headers { get; set; }        

        /// <summary>
        /// http auth
        /// </summary>
        public AuthenticationHeader Authentication { get; set; }

        /// <summary>
        /// json or xml 
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// retry count with default 3
        /// </summary>
        public int RetryCount { get; set; }
    }
    /// <summary>
    /// Http result object
    /// </summary>
    public class HttpResultInfo
    {
        public string Url { get; set; }
        public string RawRequest { get; set; }
        public string RawResponse { get; set; }
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Meaningful only when a response was received; defaults to zero otherwise.
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// http result headers
        /// </summary>
        internal List<HeaderInfo> Headers { get; set; }
    }
    /// <summary>
    /// request header
    /// </summary>
    internal class HeaderInfo
    {
        /// <summary>
        /// header key
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// header value
        /// </summary>
        public string Value { get; set; }
    }
    /// <summary>
    /// http authentication for Basic or Bearer
    /// </summary>
    internal class AuthenticationHeader
    {
        /// <summary>
        /// constructor with Bearer type
        /// </summary>
        /// <param name="token"></param>
        /// <param name="isBearer"></param>
        public AuthenticationHeader(string token,bool isBearer=true)
        {
            // Token is stored as given and must already be in its final form for the chosen
            // scheme.
            Token = token;
            IsBearer = isBearer;
        }
        /// <summary>
        /// constructor with Basic type
        /// </summary>
        /// <param name="basicUserID"></param>
        /// <param name="basicPassword"></param>
        public AuthenticationHeader(string basicUserID,string basicPassword)
        {
            IsBearer = false;
            // ASCII encoding turns any non-ASCII character in the user id or password into '?',
            // which changes the credentials.
            byte[] authBuff = System.Text.Encoding.ASCII.GetBytes(basicUserID + ":" + basicPassword);
            // Example: "u" and "p" give "u:p", encoded as "dTpw".
            Token = System.Convert.ToBase64String(authBuff);
        }
        /// <summary>
        /// auth token
        /// </summary>
        public string Token { get; private set; }
        /// <summary>
        /// flag for Bearer type
        /// </summary>
        public bool IsBearer { get; private set; }
    }
}
