/*
 * Builds JSON requests for a hosted checkout service's create, verify, get and cancel operations,
 * posts them, and turns the replies into HPPTransactionOutput objects. Each public method starts a
 * fresh dictionary, has SetCredentials add the store and terminal IDs, adds its own fields, and
 * passes it to ProcessDataAsync. ProcessDataAsync posts the JSON to a URL from GetUrl and, on a
 * successful reply, uses GetTransactionData, which deserializes through GetResponseObject and maps
 * the decision through FillData. Failures are caught at each level and logged, so callers get an
 * output with ErrorMessage or IsSuccess false rather than an exception. The shared _config must
 * hold its final credentials before any request, which the constructor settles.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Domain.HPP;
using GALDELOR.FreedomPay.Interfaces;

namespace GALDELOR.FreedomPay.Services
{
    public class HPPService : GALDELORService, IHPPService
    {
        /// <summary>
        /// Supplies StoreId, TerminalId and HPPUrlDomain for every request; because it is a
        /// reference, the constructor's changes to it also change the caller's ConfigInfo object.
        /// </summary>
        private ConfigInfo _config = null;
        private const string LIVE_URL = "https://payments.freedompay.com/checkoutservice/checkoutservice.svc";
        private const string TEST_URL = "https://payments.uat.freedompay.com/CheckoutService/CheckoutService.svc";
        /// <summary>
        /// FillData compares these decision strings ignoring case, so "accept" also counts as
        /// approval.
        /// </summary>
        private const string DECISION_APPROVE = "ACCEPT";
        private const string DECISION_REJECT = "REJECT";
        private const string DECISION_FAILURE = "FAILURE";
        private const string DECISION_ERROR = "ERROR";

        /// <summary>
        /// Each name here becomes the last path segment of the request URL built by GetUrl.
        /// </summary>
        private struct Methods
        {
            public const string CREATE_TRANSACTION = "CreateTransaction";
            public const string CREATE_VERIFICATION_TRANSACTION = "CreateVerificationTransaction";
            public const string GET_TRANSACTION = "GetTransaction";
            public const string CANCEL_TRANSACTION = "CancelTransaction";
        }

        /// <summary>
        /// A null config throws a NullReferenceException here, while a null HPC section is skipped
        /// by the ?. check.
        /// </summary>
        public HPPService(ILogger logger, ConfigInfo config, IHttpClientFactory httpClientFactory = null) : 
            base(logger, httpClientFactory) 
        {
            _config = config;
            // When HPC has a non-blank StoreId, both HPC IDs replace the top-level ones, including
            // a TerminalId that may be blank.
            if (!string.IsNullOrWhiteSpace(_config.HPC?.StoreId))
            {
                _config.StoreId = _config.HPC.StoreId;
                _config.TerminalId = _config.HPC.TerminalId;
            }
        }

        /// <summary>
        /// This method is used to create a new transaction
        /// </summary>
        /// <param name="input">HTTP Post request data class instance.</param>
        /// <returns>The response with the HTTP Post information.</returns>
        public async Task<HPPTransactionOutput> CreateTransactionAsync(HPPTransactionInput input)
        {
            // Created before the try so the catch block has an object to append the error text to.
            HPPTransactionOutput output = new HPPTransactionOutput();

            try
            {
                Dictionary<string, object> requestInput = new Dictionary<string, object>();
                // Dictionary.Add throws ArgumentException on a duplicate key, so each key may be
                // added only once; that exception would be caught below and reported in
                // ErrorMessage.
                SetCredentials(requestInput);
                requestInput.Add("TransactionTotal", input.Amount);

                // MerchantReferenceCode is left out entirely when TransactionID is null, empty or
                // whitespace.
                if (string.IsNullOrWhiteSpace(input.TransactionID) == false)
                    requestInput.Add("MerchantReferenceCode", input.TransactionID);
                
                // These flags are sent as the strings "true" and "false", not as JSON booleans.
                requestInput.Add("AddressRequired", "true");
                requestInput.Add("DCCenabled", "false");
                requestInput.Add("RequestToken", "true");

                // Serialized as a list of Key/Value objects; a null BillingAddress throws a
                // NullReferenceException, which ends in ErrorMessage, while other null values are
                // sent as they are.
                var scaFields = new List<dynamic>()
                {
                    new { Key = "ChallengeIndicator", Value = "04" },
                    new { Key = "AuthenticationIndicator", Value = "04" },
                    new { Key = "BillingAddress1", Value = input.BillingAddress.Address1 },
                    new { Key = "BillingCity", Value = input.BillingAddress.City },
                    new { Key = "BillingCountryCode", Value = input.BillingAddress.CountryCode },                    
                    new { Key = "BillingFirstName", Value = input.FirstName },
                    new { Key = "BillingLastName", Value = input.LastName },                    
                    new { Key = "BillingPostalCode", Value = input.BillingAddress.PostalCode },
                    new { Key = "MobilePhone", Value = input.MobilePhone },                   
                };

                // Email is the only field left out when blank.
                if (string.IsNullOrWhiteSpace(input.Email) == false)
                    scaFields.Add(new { Key = "Email", Value = input.Email });

                requestInput.Add("Fields", scaFields);

                // The result of ProcessDataAsync replaces the empty output, so its IsSuccess,
                // HttpResult and ErrorMessage are what the caller sees.
                output = await ProcessDataAsync(requestInput, Methods.CREATE_TRANSACTION, false);
            }
            catch (Exception ex)
            {
                // Appends with +=, so any text already in ErrorMessage is kept ahead of the
                // exception details.
                output.ErrorMessage += ex.ToString();
                Logger.LogError(ex, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// Builds the same request as CreateTransactionAsync except that no TransactionTotal is
        /// sent, and it posts to the CreateVerificationTransaction endpoint.
        /// </summary>
        public async Task<HPPTransactionOutput> CreateVerificationTransaction(HPPVerificationTransactionInput input)
        {
            HPPTransactionOutput output = new HPPTransactionOutput();
            
            try
            {
                Dictionary<string, object> requestInput = new Dictionary<string, object>();
                SetCredentials(requestInput);

                if (string.IsNullOrWhiteSpace(input.TransactionID) == false)
                    requestInput.Add("MerchantReferenceCode", input.TransactionID);

                requestInput.Add("AddressRequired", "true");
                requestInput.Add("DCCenabled", "false");
                requestInput.Add("RequestToken", "true");

                var scaFields = new List<dynamic>()
                {
                    new { Key = "ChallengeIndicator", Value = "04" },
                    new { Key = "AuthenticationIndicator", Value = "04" },
                    new { Key = "BillingAddress1", Value = input.BillingAddress.Address1 },
                    new { Key = "BillingCity", Value = input.BillingAddress.City },
                    new { Key = "BillingCountryCode", Value = input.BillingAddress.CountryCode },
                    new { Key = "BillingFirstName", Value = input.FirstName },
                    new { Key = "BillingLastName", Value = input.LastName },
                    new { Key = "BillingPostalCode", Value = input.BillingAddress.PostalCode },
                    new { Key = "MobilePhone", Value = input.MobilePhone },
                };

                if (string.IsNullOrWhiteSpace(input.Email) == false)
                    scaFields.Add(new { Key = "Email", Value = input.Email });

                requestInput.Add("Fields", scaFields);

                output = await ProcessDataAsync(requestInput, Methods.CREATE_VERIFICATION_TRANSACTION, false);              
            }
            catch (Exception ex)
            {
                output.ErrorMessage += ex.ToString();
                Logger.LogError(ex, "Input: " + input?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// This method is used to get transaction information
        /// </summary>
        /// <param name="transactionID">Transaction ID</param>
        /// <returns>The response with the HTTP Post information.</returns>
        public async Task<HPPTransactionOutput> GetTransactionAsync(string transactionID)
        {
            HPPTransactionOutput output = new HPPTransactionOutput();

            try
            {
                Dictionary<string, object> requestInput = new Dictionary<string, object>();
                SetCredentials(requestInput);
                // The ID is sent exactly as given, with no check for null or blank, so any
                // rejection comes back in the reply.
                requestInput.Add("ID", transactionID);

                output = await ProcessDataAsync(requestInput, Methods.GET_TRANSACTION, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage += ex.ToString();
                Logger.LogError(ex, "Input: " + transactionID);
            }

            return output;
        }

        /// <summary>
        /// This method is used to cancels a transaction
        /// </summary>
        /// <param name="transactionID">Transaction ID</param>
        /// <returns>The response with the HTTP Post information.</returns>
        public async Task<HPPTransactionOutput> CancelTransaction(string transactionID)
        {
            HPPTransactionOutput output = new HPPTransactionOutput();

            try
            {
                Dictionary<string, object> requestInput = new Dictionary<string, object>();
                SetCredentials(requestInput);
                requestInput.Add("ID", transactionID);

                // Same request shape as GetTransactionAsync; only the endpoint name differs.
                output = await ProcessDataAsync(requestInput, Methods.CANCEL_TRANSACTION, false);
            }
            catch (Exception ex)
            {
                output.ErrorMessage += ex.ToString();
                Logger.LogError(ex, "Input: " + transactionID);
            }

            return output;
        }

        private async Task<HPPTransactionOutput> ProcessDataAsync(
            Dictionary<string, object> request, string methodName, bool autoTimeoutCancel, int timeout = 0)
        {
            HPPTransactionOutput output = new HPPTransactionOutput();

            try
            {                
                // The request dictionary is serialized to JSON and posted as the body, with the
                // content type set to JSON.
                var httpResult = await PostAsync(
                    new HttpInput() 
                    {
                        Url = GetUrl(methodName), RequestData = request.ToJsonText(), ContentType = HttpInput.JSON_CONTENT_TYPE
                    });
                // A successful reply that can be read becomes the output; otherwise IsSuccess
                // stays false.
                if (httpResult.IsSuccess)
                {
                    // A null here means the body could not be deserialized, which leaves output as
                    // a fresh object with IsSuccess false.
                    var data = GetTransactionData(httpResult.RawResponse);
                    if (data != null)
                    {
                        output = data;
                        output.IsSuccess = true;
                    }
                }
                // HttpResult is attached whether or not parsing succeeded, so callers can inspect
                // the raw reply of a failed call.
                output.HttpResult = httpResult;
            }
            catch (Exception ex)
            {
                // Uses = rather than +=, replacing any earlier message on this output.
                output.ErrorMessage = ex.ToString();
                Logger.LogError(ex, "Input: " + request?.ToJsonText());
            }

            return output;
        }

        /// <summary>
        /// This method returns transaction data
        /// </summary>
        /// <param name="rawResponse">Raw response from FP server</param>
        /// <returns>A response object with transaction data</returns>
        private HPPTransactionOutput GetTransactionData(string rawResponse)
        {
            // Stays null when deserialization fails, which ProcessDataAsync reads as an
            // unsuccessful call.
            HPPTransactionOutput output = null;

            HPPTransactionInfo responseObject = GetResponseObject(rawResponse);

            if (responseObject != null)
            {
                output = new HPPTransactionOutput();
                output.Result = responseObject;

                output.ReasonCode = responseObject.ReasonCode;

                // An authorization response takes precedence over a capture response; when neither
                // has a FreewayResponse, TransactionStatus and Status keep their defaults.
                if (responseObject.AuthResponse != null && responseObject.AuthResponse.FreewayResponse != null)
                    FillData(output, responseObject.AuthResponse);
                else if (responseObject.CaptureResponse != null && responseObject.CaptureResponse.FreewayResponse != null)
                    FillData(output, responseObject.CaptureResponse);

                if (responseObject.TokenInformation != null)
                {
                    output.Token = responseObject.TokenInformation.Token;
                }

                // The card object is always created, even when all three source fields are null.
                output.Card = new FPCardOutput();
                output.Card.MaskedCardNo = responseObject.MaskedCardNumber;
                output.Card.CardholderName = responseObject.NameOnCard;
                output.Card.IssuerName = responseObject.CardIssuer;

                try
                {
                    // Two-digit years are moved into the 2000s, so 27 becomes 2027, while a
                    // four-digit value such as 2027 is greater than 2000 and is used unchanged.
                    int year = 2000 + responseObject.DynExpYear;
                    if (responseObject.DynExpYear > 2000)
                        year = responseObject.DynExpYear;

                    // Gives the last day of the expiry month: month 2 of 2028 becomes 1 Feb, then
                    // 1 Mar, then 29 Feb 2028. A month outside 1–12 throws, is logged, and leaves
                    // ExpiryDate unset while the rest of the output is kept.
                    output.Card.ExpiryDate = new DateTime(year, responseObject.DynExpMonth, 1).AddMonths(1).AddDays(-1);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Input: " + rawResponse);
                }
            }

            return output;
        }

        private void FillData(HPPTransactionOutput output, HPPCaptureResponse response)
        {
            // The FreewayResponse decision below overwrites this value whenever it is present.
            output.TransactionStatus = response.AuthorizationDecision;

            if (response.FreewayResponse != null)
            {
                output.TransactionStatus = response.FreewayResponse.Decision;
                output.GatewayTransactionID = response.FreewayResponse.FreewayRequestId;
                output.ApprovedAmount = response.FreewayResponse.Amount;
                output.ApprovalCode = response.FreewayResponse.AuthorizationCode;                
            }

            // string.Compare with ignoreCase true; a null or any other value besides ACCEPT or
            // REJECT gives Status Error with IsApproved left false.
            if (string.Compare(output.TransactionStatus, DECISION_APPROVE, true) == 0)
            { 
                output.IsApproved = true;
                output.Status = FPTransactionStatus.Approved;
            }
            else if (string.Compare(output.TransactionStatus, DECISION_REJECT, true) == 0)
                output.Status = FPTransactionStatus.Declined;
            else
                output.Status = FPTransactionStatus.Error;
        }

        private HPPTransactionInfo GetResponseObject(string rawResponse)
        {
            HPPTransactionInfo output = null;

            try
            {
                // Exceptions thrown while parsing are logged here and turn into a null result
                // instead of reaching the caller.
                output = rawResponse.ToJsonObject<HPPTransactionInfo>();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "GetResponseObject");
            }

            return output;
        }

        private string GetUrl(string methodName)
        {
            // The method name becomes the final segment, as in
            // .../CheckoutService/CheckoutService.svc/GetTransaction on the configured domain.
            return "https://" + _config.HPPUrlDomain + $"/CheckoutService/CheckoutService.svc/{methodName}";
        }

        private void SetCredentials(Dictionary<string, object> request)
        {
            // Each public method calls this first on a fresh dictionary, so these keys cannot
            // collide with ones added earlier.
            request.Add("StoreId", _config.StoreId);
            request.Add("TerminalId", _config.TerminalId);
        }
    }
}
