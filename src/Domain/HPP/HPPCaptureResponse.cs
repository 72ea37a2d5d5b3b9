/*
 * Models one HPP authorization or capture reply. Decision flags and the billing address sit at the
 * top, and the gateway reply, DCC details and token data are nested as optional objects, so any
 * branch may be null when absent.
 */
namespace GALDELOR.FreedomPay.Domain.HPP
{
    public class HPPCaptureResponse
    {
        public string? AuthorizationDecision { get; set; }
        public HPPAddress? BillingAddress { get; set; }
        public HPPFreewayReply? FreewayResponse { get; set; }
        public HPPDCCReply? DCCInfo { get; set; }
        public bool DCCOptIn { get; set; }
        public bool WasAuthorized { get; set; }
        public bool WasCaptured { get; set; }
    }

    /// <summary>
    /// Gateway reply for one attempt; Amount is a non-nullable decimal, so it reads 0 when not
    /// supplied.
    /// </summary>
    public class HPPFreewayReply
    {
        public decimal Amount { get; set; }
        public string? AuthorizationCode { get; set; }
        public string? AvsResponse { get; set; }
        public string? CvvResponse { get; set; }
        public string? Decision { get; set; }
        public string? FreewayRequestId { get; set; }
        public HPPTokenInformation? TokenInfo { get; set; }
    }

    public class HPPDCCReply
    {
        public string? CurrencyCode { get; set; }
        public string? CurrencySymbol { get; set; }
        public string? DisclosureText { get; set; }
        public decimal ForeignAmount { get; set; }
        public decimal FormattedCurrency { get; set; }
        public decimal Margin { get; set; }
        public decimal Rate { get; set; }
        public string? RateSource { get; set; }
    }
    /// <summary>
    /// Unlike HPCTokenInfo, this type keeps the expiration month, year and token expiry as strings
    /// rather than ints or a DateTime, so no parsing happens on this side.
    /// </summary>
    public class HPPTokenInformation
    {
        public string? CardExpirationMonth { get; set; }
        public string? CardExpirationYear { get; set; }
        public string? Token { get; set; }
        public string? TokenExpiration { get; set; }
    }
}
