using System;
using Newtonsoft.Json;
using GALDELOR.FreedomPay.Domain.POS;

namespace GALDELOR.FreedomPay.Domain.HPC
{
    /// <summary>
    /// Either a card reply or a PayPal reply is expected; the other stays null.
    /// </summary>
    public class HPCCompleteResult
    {
        public HPCFreewayResponseInfo? FreewayResponse { get; set; }
        public HPCPayPalReply? PayPalResponse { get; set; }
    }

    /// <summary>
    /// Result of a completed transaction which has been authorized or charged.
    /// </summary>
    public class HPCFreewayResponseInfo
    {
        /// <summary>
        /// JSON keys are camel case and must match these names exactly.
        /// </summary>
        [JsonProperty("decision")]
        public string? Decision { get; set; }
        [JsonProperty("reasonCode")]
        public string? ReasonCode { get; set; }
        [JsonProperty("requestID")]
        public string? RequestID { get; set; }
        /// <summary>
        /// Only the reply for the operation performed is present; the others are null.
        /// </summary>
        [JsonProperty("ccAuthReply")]
        public HPCAuthReplyInfo? AuthReply { get; set; }
        [JsonProperty("ccCaptureReply")]
        public HPCCaptureReplyInfo? CaptureReply { get; set; }
        [JsonProperty("ccCreditReply")]
        public HPCCreditReplyInfo? CreditReply { get; set; }
        [JsonProperty("tokenInformation")]
        public HPCTokenInfo? TokenInformation { get; set; }
    }

    public class HPCCreditReplyInfo
    {
        [JsonProperty("authorizationCode")]
        public string? AuthorizationCode { get; set; }
        [JsonProperty("processorResponseMessage")]
        public string? Message { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    public class HPCAuthReplyInfo
    {
        [JsonProperty("authorizationCode")]
        public string? AuthorizationCode { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        // FC V2: router, leasePool or GSID users will get this. Newtonsoft is required
        [JsonProperty("authorizedDateTime")]
        public DateTime? AuthorizedDateTime { get;set; }

        /// <summary>
        /// Kept as raw text from the gateway.
        /// </summary>
        [JsonProperty("cofComplianceData")]
        public string? CofComplianceData { get; set; }
    }
    public class HPCCaptureReplyInfo
    {
        [JsonProperty("authorizationCode")]
        public string? AuthorizationCode { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }
    /// <summary>
    /// Card expiry arrives as numbers; a missing value leaves 0.
    /// </summary>
    public class HPCTokenInfo
    {
        [JsonProperty("token")]
        public string? Token { get; set; }
        [JsonProperty("accountNumberMasked")]
        public string? AccountNumberMasked { get; set; }
        [JsonProperty("cardExpirationMonth")]
        public int CardExpirationMonth { get; set; }
        [JsonProperty("cardExpirationYear")]
        public int CardExpirationYear { get; set; }
        /// <summary>
        /// Null when the gateway gives no token expiry.
        /// </summary>
        [JsonProperty("tokenExpiration")]
        public DateTime? TokenExpiration { get; set; }
        [JsonProperty("cardType")]
        public string? CardType { get; set; }
        /// <summary>
        /// The JSON key is "brand", mapped to IssuerName so it matches the card output field.
        /// </summary>
        [JsonProperty("brand")]
        public string? IssuerName { get; set; }

    }

    /// <summary>
    /// Only the fields read from PayPal's reply are mapped; other keys are ignored.
    /// </summary>
    public class HPCPayPalReply
    {
        /// <summary>
        /// The UTC time stamped by PayPal at the time the payment was created, in Internet date and time format as defined in RFC 3339 Section 5.6. For example, 2014-10-12T15:18:37Z.
        /// </summary>
        [JsonProperty("create_time")]
        public string? CreatedOn { get; set; }
        /// <summary>
        /// The value of this field is sale.
        /// </summary>
        [JsonProperty("intent")]
        public string? Intent { get; set; }
        /// <summary>
        /// The PayPal-generated ID for the authorized payment.
        /// </summary>
        [JsonProperty("id")]
        public string? ID { get; set; }
    }
}
