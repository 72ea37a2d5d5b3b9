using System;
using System.Collections.Generic;
using System.Linq;

using GALDELOR.FreedomPay.Domain.HPC;
using GALDELOR.FreedomPay.Domain.POS;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.Freeway
{
    /// <summary>
    /// Maps the network element of a gateway reply. Every field is kept as a string, so codes with
    /// leading zeros and empty elements pass through XML deserialization unchanged.
    /// </summary>
    public class FWNetworkDataInfo
    {
        //
        // Summary:
        //     Indicates whether the data is USA/Canada or something else
        [XmlElement("network")]
        public string Network { get; set; }

        //
        // Summary:
        //     System Trace Audit Number
        [XmlElement("stan")]
        public string Stan { get; set; }

        //
        // Summary:
        //     Authorization Characteristics Indicator (ACI). This code shall be present if
        //     it was received from the authorization processor.
        [XmlElement("aci")]
        public string Aci { get; set; }

        //
        // Summary:
        //     Gets or sets the Terminal Data Capability Code.
        [XmlElement("tdcc")]
        public string Tdcc { get; set; }

        //
        // Summary:
        //     Used as part of the downgrade qualification code. Required with vcode on response
        //     data that is downgraded due to missing or nonvalid AVS data.
        [XmlElement("pcode")]
        public string Pcode { get; set; }

        //
        // Summary:
        //     Validation code. This code is present if the specific field was transmitted in
        //     the authorization request OR in the PCAS upload.
        [XmlElement("vcode")]
        public string Vcode { get; set; }

        //
        // Summary:
        //     This code is returned in the Visa and MasterCard response messages when a transaction
        //     is downgraded. Downgrade occurs when a transaction does not qualify for best interchange
        //     rates. Downgrade changes the response value of this field for the transaction.
        [XmlElement("downgradeCode")]
        public string DowngradeCode { get; set; }

        //
        // Summary:
        //     CVC Error 1000
        [XmlElement("cvcError")]
        public string CvcError { get; set; }

        //
        // Summary:
        //     Data Error 1003
        [XmlElement("dataError")]
        public string DataError { get; set; }

        //
        // Summary:
        //     Indicates the source (for example, host or terminal) used to authorize the transaction.
        [XmlElement("authSource")]
        public string AuthSource { get; set; }

        //
        // Summary:
        //     12:20 EMV Named data element for Visa 12-20 (44.10)
        [XmlElement("responseCode")]
        public string ResponseCode { get; set; }

        //
        // Summary:
        //     12:26 EMV Named data element for Visa 12-26 (62.36)
        [XmlElement("ProductId")]
        public string productId { get; set; }

        //
        // Summary:
        //     12:27 EMV Named data element for Visa 12-27 (62.37)
        [XmlElement("programId")]
        public string ProgramId { get; set; }

        //
        // Summary:
        //     12:30 EMV Named data element for Visa 12-30 (63.13)
        [XmlElement("merchantAdvice")]
        public string MerchantAdvice { get; set; }

        //
        // Summary:
        //     12:33 EMV Named data element for Visa 12-33 (63.30)
        [XmlElement("serviceOption")]
        public string ServiceOption { get; set; }

        /// <summary>
        /// Fleet prompt data is held as one raw string and is not split into separate prompts here.
        /// </summary>
        [XmlElement("fleetPrompts")]
        public string FleetPrompts { get; set; }

        //
        // Summary:
        //     Data from the network or payment processor that is custom to a specific customer.
        //      Examples include: *A &lt;depositindicator&gt; tag for deposit requests. *Loyalty
        //     program tag *A Visa Test ID in the response
        [XmlElement("program")]
        public FWNetworkCustomDataInfo customData { get; set; }
        //
        // Summary:
        //     Gets or sets the MAC.
        [XmlElement("mac")]
        public string Mac { get; set; }
        //
        // Summary:
        //     A payment device sequence number that is supplied by the gateway to be echoed
        //     back in the response as well as assigned to each transaction. This is being exposed
        //     as a string even though it is an integer to deal with serialization bugs in older
        //     versions of tablet O/S.
        [XmlElement("PosSeqNum")]
        public string posSeqNum { get; set; }
        //
        // Summary:
        //     TR-31 key block contain the TDES key used for MAC calculation and validation.
        [XmlElement("macKey")]
        public string MacKey { get; set; }
        //
        // Summary:
        //     TR-31 key block that contains the TDES key used for PIN encryption.
        [XmlElement("pinKey")]
        public string PinKey { get; set; }
        //
        // Summary:
        //     TR-31 key block that contains the TDES key used to encrypt data fields on transaction
        //     request and response.
        [XmlElement("fieldKey")]
        public string FieldKey { get; set; }
        /// <summary>
        /// Date and time arrive as two separate strings with no parsing here, so callers must
        /// combine and validate them.
        /// </summary>
        [XmlElement("transDate")]
        public string TransDate { get; set; }
        [XmlElement("transTime")]
        public string TransTime { get; set; }
        //
        // Summary:
        //     HPCTransactionID (alphanumeric)
        [XmlElement("hostControlData")]
        public string HostControlData { get; set; }
    }

    /// <summary>
    /// One program's custom network data: the code names the program and Data holds its entries.
    /// </summary>
    public class FWNetworkCustomDataInfo
    {
        //
        // Summary:
        //     Data from the network or payment processor that is custom to a specific customer.
        //      Examples include: *A &lt;depositindicator&gt; tag for deposit requests. *Loyalty
        //     program tag *A Visa Test ID in the response
        [XmlArray("data")]
        public string[] Data { get; set; }
        //
        // Summary:
        //     This value identifies the program that data corresponds to in the &lt;data&gt;
        //     node.
        [XmlElement("code")]
        public string code { get; set; }
    }

    /// <summary>
    /// Currency conversion reply. Amounts, rates and timestamps stay strings, so a caller must
    /// parse ForeignAmount together with ForeignCurrencyScale before doing any arithmetic.
    /// </summary>
    public class FWDccReplyInfo
    {
        //
        // Summary:
        //     The processor response code returned from the Foreign Exchange Rate processor
        //     for this transaction.
        [XmlElement("processorResponseCode")]
        public string ProcessorResponseCode { get; set; }
        //
        // Summary:
        //     Yes or No
        [XmlElement("supported")]
        public string Supported { get; set; }
        //
        // Summary:
        //     Margin percent added to base rate.
        [XmlElement("margin")]
        public string Margin { get; set; }
        //
        // Summary:
        //     A code that identifies a specific reason code that needs to be returned back
        //     in response to Fee/Rate processing.
        //     B-Bypassed By Org, R-Returned To Org, E-Error, related to a specific transaction,
        //     S-SYSTEM Error, T-Timeout Error
        [XmlElement("reasonCode")]
        public string ReasonCode { get; set; }
        //
        // Summary:
        //     Formatted fee data.
        //      dcc=xxx where xxx is fee in decimal with 3 significant digits.
        //     intl=yy where yy is fee in decimal with 2 significant digits.
        [XmlElement("rate")]
        public string Rate { get; set; }
        //
        // Summary:
        //     Time rate provided yymmddhhmm.
        [XmlElement("rateTimestamp")]
        public string RateTimestamp { get; set; }
        //
        // Summary:
        //     The amount to be charged to the consumer and the amount that will show up on
        //     the cardholders statement.
        [XmlElement("foreignAmount")]
        public string ForeignAmount { get; set; }
        //
        // Summary:
        //     Numeric, ISO 4217 currency code, 840 for US Dollars.
        [XmlElement("foreignCurrency")]
        public string ForeignCurrency { get; set; }
        //
        // Summary:
        //     3 letter, ISO 4217 alpha currency code, USD for US Dollar.
        [XmlElement("foreignCurrencyAlpha")]
        public string ForeignCurrencyAlpha { get; set; }
        //
        // Summary:
        //     2 digit scale
        [XmlElement("foreignCurrencyScale")]
        public string ForeignCurrencyScale { get; set; }
        //
        // Summary:
        //     Gets or sets token to be used to by the PCATS Core on behalf of the payment system.
        [XmlElement("hostData")]
        public string HostData { get; set; }
        //
        // Summary:
        //     Descriptive name of the DCC system or network that determined the exchange rate.
        [XmlElement("rateSource")]
        public string RateSource { get; set; }
        //
        // Summary:
        //     The validity period in seconds of the exchange rate.
        [XmlElement("rateLifetime")]
        public string RateLifetime { get; set; }
    }

    /// <summary>
    /// Reply details for followup messages, with the processor code and its displayable text.
    /// </summary>
    public class FWFollowupReplyInfo
    {
        //
        // Summary:
        //     A code that identifies a specific processor response code that needs to be returned
        //     in response to Followup Messages processing.
        [XmlElement("reasonCode")]
        public string ReasonCode { get; set; }
        //
        // Summary:
        //     The response code as per the network supported.
        [XmlElement("processorResponseCode")]
        public string ProcessorResponseCode { get; set; }

        //
        // Summary:
        //     Text associated with the responseCode that can be displayed.
        [XmlElement("processorResponseMessage")]
        public string ProcessorResponseMessage { get; set; }
    }

    /// <summary>
    /// Receipt fields. Pan is already masked by the gateway, and each receiptMessage entry is
    /// printed as its own line.
    /// </summary>
    public class FWReceiptDataInfo
    {
        //
        // Summary:
        //     Masked card account number
        [XmlElement("pan")]
        public string Pan { get; set; }
        //
        // Summary:
        //     Name of card brand or network such as VISA, MCRD, or DISC.
        [XmlElement("networkLabel")]
        public string NetworkLabel { get; set; }
        //
        // Summary:
        //     Receipt message to be printed by the POS Client
        [XmlArrayItem("receiptMessage")]
        public string[] receiptMessage { get; set; }
    }

    /// <summary>
    /// Amount is a non-nullable decimal, so a reply with no amount element deserializes as 0 rather
    /// than as missing.
    /// </summary>
    public class FWAuthReplyInfo
    {
        //
        // Summary:
        //     Authorization code given by the card processor
        [XmlElement("authorizationCode")]
        public string AuthorizationCode { get; set; }
        //
        // Summary:
        //     Order total
        [XmlElement("amount")]
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Same shape as the authorization reply, so a missing amount also reads as 0 here.
    /// </summary>
    public class FWCaptureReplyInfo
    {
        //
        // Summary:
        //     Authorization code given by the card processor
        [XmlElement("authorizationCode")]
        public string AuthorizationCode { get; set; }

        //
        // Summary:
        //     Order total
        [XmlElement("amount")]
        public decimal Amount { get; set; }

    }

    /// <summary>
    /// Message maps to the processorResponseMessage element, not to an element named message.
    /// </summary>
    public class FWCreditReplyInfo
    {
        //
        // Summary:
        //     Authorization code given by the card processor
        [XmlElement("authorizationCode")]
        public string AuthorizationCode { get; set; }
        //
        // Summary:
        //     Gets or sets the message.
        [XmlElement("processorResponseMessage")]
        public string Message { get; set; }
        //
        // Summary:
        //     Order total
        [XmlElement("amount")]
        public decimal Amount { get; set; }

    }

    /// <summary>
    /// Void reply. Amount is a decimal and reads as 0 when absent, while every other field stays a
    /// raw string.
    /// </summary>
    public class FWVoidReplyInfo
    {
        //
        // Summary:
        //     Gets or sets a unique identifier used to indentify a transaction.
        [XmlElement("prevRequestID")]
        public string PrevRequestID { get; set; }
        //
        // Summary:
        //     This field defines if a retailer has enhanced data enabled or not.
        //     Y – Yes, N - No
        [XmlElement("enhancedDataEnabled")]
        public string EnhancedDataEnabled { get; set; }
        //
        // Summary:
        //     Partial Amount = “Yes” if amount specified in Transaction is residual from the
        //     authorized amount and there was a subsequent authorization(s) successfully performed
        //     against the card used in the Transaction. If “Yes” the “amount” in this Transaction
        //     reflects the residual balance of the authorized amount
        [XmlElement("partialAmount")]
        public string PartialAmount { get; set; }
        //
        // Summary:
        //     A processor generated response code. For example, 000 would be generated for
        //     a VISA approval response. In combination with the reasonCode, this response
        //     code is used by RQM for evaluation.
        [XmlElement("processorResponseCode")]
        public string ProcessorResponseCode { get; set; }
        //
        // Summary:
        //     Text associated with the responseCode that can be displayed by the POS Client.
        [XmlElement("processorResponseMessage")]
        public string ProcessorResponseMessage { get; set; }
        //
        // Summary:
        //     RQM generated Number assigned by RQM to keep track of a specific credit card
        //     transaction.
        [XmlElement("processorTransactionID")]
        public string ProcessorTransactionID { get; set; }
        //
        // Summary:
        //     This field is a two digit code that identifies a specific RQM response code
        //     that needs to be passed back to the POS Client. For example, 01 would be used
        //     to indicate that an approval response should be displayed to the merchant and
        //     cardholder.
        [XmlElement("reasonCode")]
        public string ReasonCode { get; set; }
        //
        // Summary:
        //     Reconciliation Number assigned by the processor, unlike the transactionID RQM
        //     doesn&apos;t generate this number, but rather, it is generated by the processor.
        [XmlElement("reconciliationID")]
        public string ReconciliationID { get; set; }
        //
        // Summary:
        //     Timestamp that records the date/time for when a response was generated.
        //     Format: yyyyMMddhhmmss: where the first 8 are yyyyMMdd and the last 6 are hhmmss.
        [XmlElement("requestDateTime")]
        public string RequestDateTime { get; set; }
        //
        // Summary:
        //     Gets or sets the Forward Code which is a seven-digit response field that only
        //     applies to verify transactions (Visa Check, MasterCard Check, Voyager and WEX).
        //         1   Error Code
        //         2   Issuing Institution ID
        //         5   Settlement Date
        [XmlElement("forwardCode")]
        public string ForwardCode { get; set; }
        //
        // Summary:
        //     Date merchant data is running. Populated from dayEnd request.
        [XmlElement("settlementDate")]
        public string SettlementDate { get; set; }
        //
        // Summary:
        //     Response conversion rate for the transaction in the time zone field.
        [XmlElement("conversionRate")]
        public string ConversionRate { get; set; }
        //
        // Summary:
        //     Order total
        [XmlElement("amount")]
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// The expiry month, year and token expiration are value types, so a missing element
    /// deserializes as 0 or DateTime.MinValue and cannot be told apart from a real value.
    /// </summary>
    public class FWTokenInfo
    {
        //
        // Summary:
        //     Gets or sets token that represents a credit card.
        [XmlElement("token")]
        public string Token { get; set; }
        //
        // Summary:
        //     Gets or sets consumer&apos;s account number – masked.
        [XmlElement("accountNumberMasked")]
        public string AccountNumberMasked { get; set; }
        //
        // Summary:
        //     Gets or sets the card expiration month.
        [XmlElement("cardExpirationMonth")]
        public int CardExpirationMonth { get; set; }
        //
        // Summary:
        //     Gets or sets the card expiration year.
        [XmlElement("cardExpirationYear")]
        public int CardExpirationYear { get; set; }
        //
        // Summary:
        //     Gets or sets the token expiration date and time.
        [XmlElement("tokenExpiration")]
        public DateTime TokenExpiration { get; set; }
        //
        // Summary:
        //     The form of payment used. This will be a human-readable form such as VISA, DISCOVER,
        //     etc.
        [XmlElement("cardType")]
        public string CardType { get; set; }
        //
        // Summary:
        //     Gets or sets the issuer name or brand.
        [XmlElement("brand")]
        public string IssuerName { get; set; }
    }

    /// <summary>
    /// Input for refunding to a stored token instead of a presented card.
    /// </summary>
    public class FWTokenRefundInput : FPTransactionInputBase
    {
        public string InvoiceNo { get; set; }
        public decimal Amount { get; set; }
        public decimal TaxAmount { get; set; }
        public string Remarks { get; set; }
        public string PurchaserID { get; set; }
        /// <summary>
        /// The gateway ID of an earlier transaction, carried alongside the token.
        /// </summary>
        public string GatewayTransactionID { get; set; }
        public string Token { get; set; }

        /// <summary>
        /// Hotel folio details for lodging refunds.
        /// </summary>
        public HotelDataInfo HotelData { get; set; }
        public List<FPItem> Items { get; set; }
    }

    /// <summary>
    /// Input for charging a stored token. SaleType picks which token sale flow is used.
    /// </summary>
    public class FWTokenSaleInput : FPTransactionInputBase
    {
        public string InvoiceNo { get; set; }

        public decimal Amount { get; set; }

        public decimal TaxAmount { get; set; }

        public string Remarks { get; set; }

        public string PurchaserID { get; set; }

        public string GatewayTransactionID { get; set; }

        public string Token { get; set; }

        public string NameOnCard { get; set; }

        public HotelDataInfo HotelData { get; set; }

        /// <summary>
        /// The default value is Normal, because it is the first member of TokenSaleTypes.
        /// </summary>
        public TokenSaleTypes SaleType { get; set; }

        /// <summary>
        /// Installment details for the sale.
        /// </summary>
        public InstallmentInfo Installment { get; set; }

        /// <summary>
        /// When true, the sale also asks the gateway to create a token.
        /// </summary>
        public bool CreateToken { get; set; }

        public List<FPItem> Items { get; set; }
        /// <summary>
        /// Card-on-file compliance data is passed as an opaque string.
        /// </summary>
        public string CofComplianceData { get; set; }
    }

    /// <summary>
    /// Cancel holds a second output of the same type, so a cancel result can be nested inside the
    /// original result.
    /// </summary>
    public class FWTransactionOutput : FPOutput<FWTransactionResult>
    {
        public FWTransactionOutput Cancel { get; set; }
    }

    public class FWTransactionResult : FPTransactionOutput<FWSubmitResult>
    {
    }

    /// <summary>
    /// Void input, located by gateway transaction ID and folio number.
    /// </summary>
    public class FWVoidInput : FPTransactionInputObject
    {
        public string GatewayTransactionID { get; set; }
        public string FolioNo { get; set; }
    }
}
