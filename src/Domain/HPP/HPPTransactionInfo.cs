/*
 * Collects the HPP transaction result: status codes and messages, the auth and capture replies
 * plus any failed attempts, card and token details, and the original request echoed back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain.HPP
{
    public class HPPTransactionInfo
    {
        public string? ReasonCode { get; set; }
        /// <summary>
        /// Through StringEnumConverter, Newtonsoft writes and reads PaymentType by its enum member
        /// name rather than its integer value.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public HPCPaymentTypes PaymentType { get; set; }
        public string? ProcessorResponseCode { get; set; }
        public string? ResponseMessage { get; set; }
        public string? StoreName { get; set; }
        /// <summary>
        /// Both steps use the same HPPCaptureResponse shape, and either may be null.
        /// FailedResponses below collects further replies of that shape in a list.
        /// </summary>
        public HPPCaptureResponse? AuthResponse { get; set; }
        public HPPCaptureResponse? CaptureResponse { get; set; }
        public string? CardIssuer { get; set; }
        public string? CreditApplicationInformation { get; set; }
        public string? CustomerEmail { get; set; }
        public string? DealerCustomerNumber { get; set; }
        public int DynExpMonth { get; set; }
        public int DynExpYear { get; set; }
        public List<HPPCaptureResponse>? FailedResponses { get; set; }
        public string? FormattedDynExpMonth { get; set; }
        public string? FormattedDynExpYear { get; set; }
        public string? FreewayResponseCode { get; set; }
        public string? InvoiceNumber { get; set; }
        public string? LastPromoCode { get; set; }
        public string? LastPromoDescription { get; set; }
        public string? MaskedCardNumber { get; set; }
        public string? MerchantReferenceCode { get; set; }
        public string? NameOnCard { get; set; }
        public string? ThreeDSecureActionCode { get; set; }
        public HPPOriginalPaymentRequest? OriginalRequest { get; set; }
        public HPPTokenInformation? TokenInformation { get; set; }
    }
}
