/*
 * Describes the full payment request sent to the HPP: amounts, display and capture switches,
 * addresses, three kinds of line items, free key/value fields and store and terminal identifiers.
 * The same type is echoed back in HPPTransactionInfo.OriginalRequest. Validation attributes limit
 * only three string lengths and the other members carry no checks. Value-type members such as
 * counts and flags read 0 or false when left unset.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GALDELOR.FreedomPay.Domain.HPP
{
    public class HPPOriginalPaymentRequest
    {
        public decimal TransactionTotal { get; set; }
        public decimal taxTotal { get; set; }
        public bool AddressRequired { get; set; }
        public bool AllowInternationalAddresses { get; set; }
        public HPPAddress? BillingAddress { get; set; }
        public bool CaptureMode { get; set; }
        public string? CultureCode { get; set; }
        public bool DCCenabled { get; set; }
        public List<HPPInvoiceItem>? InvoiceItems { get; set; }
        /// <summary>
        /// StringLength(20) is a DataAnnotations limit that applies only when a validator or model
        /// binder runs. For example, a 21-character invoice number is rejected there but is
        /// otherwise kept as is.
        /// </summary>
        [StringLength(20)]
        public string? InvoiceNumber { get; set; }
        /// <summary>
        /// Allows at most 50 characters under the same DataAnnotations validation; null passes,
        /// since StringLength does not require a value.
        /// </summary>
        [StringLength(50)]
        public string? MerchantReferenceCode { get; set; }
        public List<HPPPurchaseItem>? PurchaseItems { get; set; }
        public bool RequestToken { get; set; }
        public bool ShowAddress { get; set; }
        /// <summary>
        /// Allows at most 32 characters when validated; a null token passes the check.
        /// </summary>
        [StringLength(32)]
        public string? TokenValue { get; set; }
        public string? CSSID { get; set; }
        public string? CallbackUri { get; set; }
        public string? ClerkId { get; set; }
        public string? ClientAuthenticationKey { get; set; }
        public string? CommerceTypeOverride { get; set; }
        public string? ConsumerAuthentication { get; set; }
        public string? CurrencyCode { get; set; }
        public string? CustomerCode { get; set; }
        public string? CustomerPODate { get; set; }
        public string? CustomerPONumber { get; set; }
        public string? DateOfBirth { get; set; }
        public bool DateOfBirthRequired { get; set; }
        public string? DealerCustomerNumber { get; set; }
        public string? DynExp { get; set; }
        public int DynExpMonth { get; set; }
        public int DynExpYear { get; set; }
        /// <summary>
        /// Extra key/value pairs, where each HPPFreewayField holds one string key and one string
        /// value; this type does not prevent duplicate keys.
        /// </summary>
        public List<HPPFreewayField>? Fields { get; set; }
        public bool InStore { get; set; }
        public List<HPPLevelThreeItem>? LevelThreeItems { get; set; }
        public HPPAddress? ShipFromAddress { get; set; }
        public HPPAddress? ShipToAddress { get; set; }
        public string? StoreId { get; set; }
        public decimal TaxTotal { get; set; }
        public string? TerminalId { get; set; }
        /// <summary>
        /// Like the other int members, TimeoutMinutes reads 0 when it is never set.
        /// </summary>
        public int TimeoutMinutes { get; set; }
        public int TokenType { get; set; }
        public bool Validations { get; set; }
    }
    /// <summary>
    /// Discount, Freight, Tax, Total and UnitPrice amounts are decimals, while OrigTotalAmount and
    /// OrigUnitPrice are ints, so those two can hold only whole numbers.
    /// </summary>
    public class HPPLevelThreeItem
    {
        public string? AllocCode { get; set; }
        public string? CommodityCode { get; set; }
        public string? Custom1 { get; set; }
        public string? Custom2 { get; set; }
        public string? Custom3 { get; set; }
        public string? Custom4 { get; set; }
        public string? Custom5 { get; set; }
        public string? Custom6 { get; set; }
        public string? Custom7 { get; set; }
        public string? Custom8 { get; set; }
        public string? Custom9 { get; set; }
        public string? CustomFormatId { get; set; }
        public string? CustomerAssetId { get; set; }
        public decimal DiscountAmount { get; set; }
        public bool DiscountFlag { get; set; }
        public string? EidIndicator { get; set; }
        public decimal FreightAmount { get; set; }
        public string? Id { get; set; }
        public int OrigTotalAmount { get; set; }
        public int OrigUnitPrice { get; set; }
        public int PayAlloc { get; set; }
        public string? ProductCode { get; set; }
        public string? ProductDescription { get; set; }
        public string? ProductMake { get; set; }
        public string? ProductModel { get; set; }
        public string? ProductName { get; set; }
        public string? ProductPartNumber { get; set; }
        public string? ProductSKU { get; set; }
        public string? ProductSerial1 { get; set; }
        public string? ProductSerial2 { get; set; }
        public string? ProductSerial3 { get; set; }
        public string? ProductUPC { get; set; }
        public int ProductYear { get; set; }
        public string? PromoCode { get; set; }
        public int Quantity { get; set; }
        public string? SaleCode { get; set; }
        public string? Tag { get; set; }
        public decimal TaxAmount { get; set; }
        public bool TaxIncludedFlag { get; set; }
        public decimal TotalAmount { get; set; }
        public string? UnitOfMeasure { get; set; }
        public decimal UnitPrice { get; set; }
    }
    public class HPPFreewayField
    {
        public string? Key { get; set; }
        public string? Value { get; set; }
    }

    /// <summary>
    /// One labelled value of the invoice. Label and Value are free text, and DisplayOrder is a
    /// plain int whose order is not enforced here.
    /// </summary>
    public class HPPInvoiceItem
    {
        public int DisplayOrder { get; set; }
        public string? FreewayItemType { get; set; }
        public bool IsVisible { get; set; }
        public string? Label { get; set; }
        public string? Value { get; set; }
    }

    /// <summary>
    /// Purchase line with a price and a quantity. No total is computed here, so a line total such
    /// as Price 2.50 times Quantity 4 giving 10.00 is left to the consumer.
    /// </summary>
    public class HPPPurchaseItem
    {
        public string? Description { get; set; }
        public int DisplayOrder { get; set; }
        public decimal Price { get; set; }
        public int Quantity { get; set; }
    }
}
