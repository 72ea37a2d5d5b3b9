/*
 * Sends string request bodies by HTTP POST with a retry loop, and masks card numbers for display.
 * PostAsync calls PostExAsync once per attempt and keeps the last result. PostExAsync builds a
 * client, applies the timeout, headers and authorization, posts, and copies the status, headers
 * and body into an HttpResultInfo. Exceptions in either method are logged and returned as error
 * text rather than thrown. The static constructor sets TLS 1.2 as a process-wide setting before
 * the first instance is created.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;
using GALDELOR.FreedomPay.Domain;
using System.Text;
using System.Net;
using System.Reflection;

namespace GALDELOR.FreedomPay.Services
{
    public class GALDELORService : IDisposable
    {
        static GALDELORService()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
        bool _disposed = false;
        protected ILogger Logger;
        private IHttpClientFactory _httpClientFactory = null;
        /// <summary>
        /// The factory is optional; without one, each attempt creates its own HttpClient.
        /// </summary>
        public GALDELORService(ILogger logger, IHttpClientFactory httpClientFactory = null)
        {
            Logger = logger;
            _httpClientFactory = httpClientFactory;
        }
        internal async Task<HttpResultInfo> PostAsync(HttpInput input)
        {
            HttpResultInfo output = new HttpResultInfo();
            try
            {
                // A RetryCount of zero or below still allows exactly one attempt.
                int retryCount = input.RetryCount;
                if (retryCount < 1)
                {
                    retryCount = 1;
                }
                var err = "";
                while (retryCount > 0)
                {
                    output = await PostExAsync(input);

                    // Only failures other than RequestTimeout use up an attempt and loop again; a
                    // success or a timeout ends the loop. For example, with RetryCount 3, two 500
                    // responses followed by a success give a successful result whose ErrorMessage
                    // holds both earlier failures.
                    if (!(output.IsSuccess) && output.StatusCode != System.Net.HttpStatusCode.RequestTimeout)
                    {
                        err += $"RetryCount : {retryCount}. Message: {output.ErrorMessage}";
                        retryCount--;
                        continue;
                    }
                    retryCount = 0;
                }
                if (output != null)
                {
                    // Messages from earlier failed attempts are appended, in order, to the last
                    // attempt's own message, even when that attempt succeeded.
                    output.ErrorMessage = output.ErrorMessage ?? "";
                    output.ErrorMessage += err;
                }
            }
            catch (Exception ex)
            {
                // If an exception escapes, the result from the last completed attempt is returned.
                Logger.LogError(ex, "Url: " + input?.Url);
            }
            return output;
        }
        internal string GetClientApplication()
        {
            // This reads the assembly that contains this code, not the caller's assembly.
            var asm = Assembly.GetExecutingAssembly();

            return asm.GetName().Name;
        }
        internal string GetClientApplicationVersion(ServiceTypes serviceType)
        {
            // POS gets v1.0.1; every other service type gets v1.0.0.
            if (serviceType == ServiceTypes.POS)
            {
                return "v1.0.1";
            }
            return "v1.0.0";
        }

        /// <summary>
        /// Keeps prelen leading and postlen trailing characters and replaces the middle. For
        /// example, "4111111111111111" with 6 and 4 gives "411111******1111". A string shorter than
        /// prelen plus postlen is returned unmasked, and a string of exactly that length gets no
        /// mask characters.
        /// </summary>
        protected string GetMaskedCardNo(string cardNo, int prelen, int postlen, char maskChar = '*')
        {
            if (cardNo.Length < (prelen + postlen))
                return cardNo;

            StringBuilder maskedsb = new StringBuilder(cardNo.Length);

            if (prelen > 0)
                maskedsb.Append(cardNo.Substring(0, prelen));

            maskedsb.Append(maskChar, cardNo.Length - (prelen + postlen));

            if (postlen > 0)
                maskedsb.Append(cardNo.Substring(cardNo.Length - postlen, postlen));

            return maskedsb.ToString();
        }
        private async Task<HttpResultInfo> PostExAsync(HttpInput input)
        {
            HttpResultInfo output = new HttpResultInfo();
            try
            {
                string contentType = input.ContentType;
                // A null or blank content type falls back to the JSON constant.
                if (string.IsNullOrWhiteSpace(input.ContentType))
                {
                    contentType = HttpInput.JSON_CONTENT_TYPE;
                }

                output.Url = input.Url;

                output.RawRequest = input.RequestData;
                // Each attempt gets a fresh client, so headers added to DefaultRequestHeaders do
                // not pile up across retries.
                using (var httpClient = GetHttpClient())
                {

                    // Timeout is in seconds; zero or below means ten minutes.
                    if (input.Timeout > 0)
                    {
                        httpClient.Timeout = TimeSpan.FromSeconds(input.Timeout);
                    }
                    else
                    {
                        httpClient.Timeout = TimeSpan.FromMinutes(10);
                    }
                    AddHeaders(httpClient, input.Headers);
                    SetBearerToken(httpClient, input.Authentication);
                    using (HttpContent httpContent = new StringContent(input.RequestData, Encoding.UTF8, contentType))
                    {
                        using (var response = await httpClient.PostAsync(output.Url, httpContent))
                        {
                            using (response.Content)
                            {
                                output.IsSuccess = response.IsSuccessStatusCode;
                                output.StatusCode = response.StatusCode;
                                // Response headers are captured only on success; only the first
                                // value of each header is kept.
                                if (output.IsSuccess)
                                {
                                    output.Headers = new List<HeaderInfo>();
                                    foreach (var hdr in response.Headers)
                                        output.Headers.Add(new HeaderInfo() { Key = hdr.Key, Value = hdr.Value.FirstOrDefault() });
                                }
                                else
                                {
                                    output.ErrorMessage = $"Status Description : {response.StatusCode}";
                                }
                                // The body is read whether or not the call succeeded, so error
                                // bodies still reach RawResponse.
                                using (response.Content)
                                    output.RawResponse = await response.Content.ReadAsStringAsync();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A timeout is recognised from the exception text, case-insensitively, and marked
                // as RequestTimeout so that PostAsync stops retrying.
                if (ex.Message.ToLower().Contains("timeout"))
                    output.StatusCode = HttpStatusCode.RequestTimeout;
                output.ErrorMessage = ex.ToString();
                Logger.LogError(ex, "Url: " + input?.Url);
            }
            return output;
        }
        private HttpClient GetHttpClient()
        {
            return (_httpClientFactory == null) ? new HttpClient() : _httpClientFactory.CreateClient();
        }
        /// <summary>
        /// Adds a Bearer Authorization header only when the token is not blank.
        /// </summary>
        private void FillHeaders(HttpClient httpClient, string authorizationToken)
        {
            if (!string.IsNullOrWhiteSpace(authorizationToken))
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authorizationToken);
        }
        private void AddHeaders(HttpClient httpClient, Dictionary<string, string> headers)
        {
            // Headers are added as they are. Any exception thrown here is caught by PostExAsync
            // and becomes the result's error.
            if (headers != null && headers.Count > 0)
            {
                foreach (KeyValuePair<string, string> x in headers)
                    httpClient.DefaultRequestHeaders.Add(x.Key, x.Value);
            }
        }
        /// <summary>
        /// The Token is sent exactly as given, under the Bearer or Basic scheme depending on
        /// IsBearer.
        /// </summary>
        private void SetBearerToken(HttpClient httpClient, AuthenticationHeader authInfo)
        {
            if (authInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(authInfo.Token))
                {
                    if (authInfo.IsBearer)
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authInfo.Token);
                    else
                        httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", authInfo.Token);
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The flag makes repeated calls do nothing. Only an explicit Dispose clears the logger and
        /// factory references; the finalizer path only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    Logger = null;
                    _httpClientFactory = null;
                }
                _disposed = true;
            }
        }
        ~GALDELORService()
        {
            this.Dispose(false);
        }
    }
}
