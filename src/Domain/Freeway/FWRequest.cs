/*
 * Object model that XmlSerializer turns into a request XML document; its attributes fix every
 * element and attribute name. FWRequest is the root. Each service block (authorisation, credit,
 * capture, void, token creation, end-of-day, timeout reversal, follow-up) is a child object with a
 * run attribute that is written whenever the block is present. A block left null is dropped from
 * the document, so only the services a caller fills in are sent. Null strings and values equal to
 * their DefaultValue are also dropped, and nullable numbers and dates are written only when set.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.Freeway
{
    /// <summary>
    /// Serializes as the request root element. XmlSerializer writes child elements in the order the
    /// properties are declared, so moving a property moves its element in the XML.
    /// </summary>
    [Serializable]
    [XmlRoot("request")]
    public class FWRequest
    {
        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("storeId")]
        public string StoreId { get; set; }

        [XmlElement("terminalId")]
        public string TerminalId { get; set; }

        [XmlElement("esKey")]
        public string ESKey { get; set; }

        [XmlElement("merchantReferenceCode")]
        public string MerchantReferenceCode { get; set; }

        /// <summary>
        /// For a string, IsNullable = false only keeps a null out of the output; an empty string is
        /// still written as an empty orderRequestID element.
        /// </summary>
        [XmlElement("orderRequestID", IsNullable = false)]
        public string OrderRequestID { get; set; }

        [XmlElement("requestID", IsNullable = false)]
        public string RequestId { get; set; }

        /// <summary>
        /// Card data on the wire; a null Card leaves no card element, as with a request that only
        /// runs end-of-day or void.
        /// </summary>
        [XmlElement("card")]
        public FWCardInfo Card { get; set; }

        /// <summary>
        /// Present only when an authorisation should run; the run attribute inside decides whether
        /// the service is switched on.
        /// </summary>
        [XmlElement("ccAuthService")]
        public FWAuthInfo AuthService { get; set; }

        [XmlElement("ccCreditService")]
        public FWCreditServiceInfo CreditService { get; set; }

        [XmlElement("ccCaptureService")]
        public FWCaptureInfo CaptureService { get; set; }

        [XmlElement("tokenCreateService")]
        public FWTokenCreateServiceInfo TokenCreateService { get; set; }

        [XmlElement("clientMetadata")]
        public FWClientMetadataInfo ClientMetadata { get; set; }

        [XmlElement("comments", IsNullable = false)]
        public string Comments { get; set; }

        [XmlElement("invoiceHeader", IsNullable = false)]
        public FWInvoiceInfo InvoiceHeader { get; set; }

        [XmlElement("pos", IsNullable = false)]
        public FWPOSInfo POS { get; set; }

        [XmlElement("purchaseTotals", IsNullable = false)]
        public FWPurchaseInfo PurchaseTotals { get; set; }

        [XmlElement("hotelData", IsNullable = false)]
        public FWHotelData HotelData { get; set; }

        [XmlElement("voidService")]
        public FWVoidServiceInfo VoidService { get; set; }

        [XmlElement("eodService")]
        public FWEodServiceInfo EodService { get; set; }

        [XmlElement("torService")]
        public FWTimeoutReversalServiceInfo TORService { get; set; }

        [XmlElement("ccFollowupService")]
        public FWFollowupServiceInfo FollowupService { get; set; }

        /// <summary>
        /// With no XmlArray attribute, the wrapper element takes the property name Items, and each
        /// entry is written as an item element. A null list writes nothing; an empty list writes an
        /// empty Items element.
        /// </summary>
        [XmlArrayItem("item")]
        public List<FWItemInfo> Items { get; set; }
    }

    /// <summary>
    /// Hotel stay details. Nullable numbers are kept out through ShouldSerialize methods, and dates
    /// are carried through string twins so their text form can be controlled.
    /// </summary>
    [Serializable]
    public class FWHotelData
    {
        /// <summary>
        /// XmlSerializer looks for a ShouldSerialize method named after each property. Returning
        /// false while RoomRate is null keeps roomRate out of the output; otherwise a null nullable
        /// decimal would be written as an xsi:nil element.
        /// </summary>
        public bool ShouldSerializeRoomRate()
        {
            return RoomRate.HasValue;
        }

        /// <summary>
        /// Same rule for roomTax: a RoomTax of 0 is still written, only null is skipped.
        /// </summary>
        public bool ShouldSerializeRoomTax()
        {
            return RoomTax.HasValue;
        }

        /// <summary>
        /// Keeps expectedDuration out while the duration is unknown, instead of writing it as nil.
        /// </summary>
        public bool ShouldSerializeExpectedDuration()
        {
            return ExpectedDuration.HasValue;
        }

        private const string _dateStringFormat = @"yyyy-MM-dd\THH:mm:ss\Z";

        /// <summary>
        /// Presets the unit, so roomRateUnit is written as daily unless a caller changes it. During
        /// deserialization an incoming value overwrites this preset.
        /// </summary>
        public FWHotelData()
        {
            RoomRateUnit = "daily";
        }

        [XmlElement(ElementName = "expectedDuration")]
        public int? ExpectedDuration { get; set; }

        /// <summary>
        /// A NoShow left at None matches the DefaultValue, so no noShow element is written.
        /// </summary>
        [XmlElement(ElementName = "noShow", IsNullable = false)]
        [DefaultValue(YesOrNo.None)]
        public YesOrNo NoShow { get; set; }

        /// <summary>
        /// Hidden from XML; CheckinDateString carries this date on the wire.
        /// </summary>
        [XmlIgnore]
        public DateTime? CheckinDate { get; set; }

        [XmlElement(ElementName = "checkinDate", IsNullable = false)]
        public string CheckinDateString
        {
            // Returns null when no check-in date is set, and IsNullable = false then omits the
            // element. Otherwise the text comes from the toISOString extension.
            get => CheckinDate?.toISOString(false);
            // Deserialization goes through this setter, so incoming text is parsed back into
            // CheckinDate by the fromISOString extension.
            set => CheckinDate = default(DateTime).fromISOString(value, false);
        }

        [XmlIgnore]
        public DateTime? CheckoutDate { get; set; }

        [XmlElement(ElementName = "checkoutDate", IsNullable = false)]
        public string CheckoutDateString
        {
            // Mirrors CheckinDateString: a null CheckoutDate means no checkoutDate element.
            get => CheckoutDate?.toISOString(false);
            set => CheckoutDate = default(DateTime).fromISOString(value, false);
        }

        [XmlElement(ElementName = "roomRate")]
        public decimal? RoomRate { get; set; }

        [XmlElement(ElementName = "roomTax")]
        public decimal? RoomTax { get; set; }

        /// <summary>
        /// Setting this to null after construction removes the daily preset and the element with
        /// it.
        /// </summary>
        [XmlElement(ElementName = "roomRateUnit", IsNullable = false)]
        public string RoomRateUnit { get; set; }

        [XmlElement("folioNumber", IsNullable = false)]
        public string FolioNumber { get; set; }
    }

    /// <summary>
    /// Wire form of card data. Expiry travels as separate month and year strings, and accountNumber
    /// is the only element here written without IsNullable; for a string that still means a null is
    /// simply omitted.
    /// </summary>
    [Serializable]
    public class FWCardInfo
    {
        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("cardType", IsNullable = false)]
        public string CardType { get; set; }

        [XmlElement("accountNumber")]
        public string CardNo { get; set; }

        [XmlElement("expirationMonth", IsNullable = false)]
        public string ExpirationMonth { get; set; }

        [XmlElement("expirationYear", IsNullable = false)]
        public string ExpirationYear { get; set; }

        [XmlElement("cvNumber", IsNullable = false)]
        public string CvNumber { get; set; }

        [XmlElement("nameOnCard", IsNullable = false)]
        public string NameOnCard { get; set; }
    }

    /// <summary>
    /// Identifies the selling system and middleware that built the request; each field left null
    /// produces no element.
    /// </summary>
    [Serializable]
    public class FWClientMetadataInfo
    {
        [XmlElement("sellingSystemName", IsNullable = false)]
        public string SellingSystemName { get; set; }

        [XmlElement("sellingSystemVersion")]
        public string SellingSystemVersion { get; set; }

        [XmlElement("sellingMiddlewareName", IsNullable = false)]
        public string SellingMiddlewareName { get; set; }

        [XmlElement("sellingMiddlewareVersion", IsNullable = false)]
        public string SellingMiddlewareVersion { get; set; }
    }

    [Serializable]
    public class FWTokenCreateServiceInfo
    {
        /// <summary>
        /// Presets TokenType, so the type element is written without callers having to set it.
        /// </summary>
        public FWTokenCreateServiceInfo()
        {
            TokenType = "6";
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the preset TokenType is kept alongside the
        /// chosen Run value.
        /// </summary>
        public FWTokenCreateServiceInfo(bool isRun) : this()
        {
            Run = isRun;
        }

        /// <summary>
        /// Written as a run attribute on tokenCreateService, as true or false, whenever the block
        /// is present.
        /// </summary>
        [XmlAttribute("run")]
        public bool Run { get; set; }
        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("type")]
        public string TokenType { get; set; }
    }

    /// <summary>
    /// Bundled with Authorization 
    /// </summary>
    [Serializable]
    public class FWAuthInfo
    {
        /// <summary>
        /// Starts both indicators at None, which equals their DefaultValue, so neither element is
        /// written until a caller picks a real value.
        /// </summary>
        public FWAuthInfo()
        {
            CommerceIndicator = CommerceIndicators.None;
            CofIndicator = FWCofIndicators.None;
        }

        public FWAuthInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }

        [XmlElement("commerceIndicator", IsNullable = false)]
        [DefaultValue(CommerceIndicators.None)]
        public CommerceIndicators CommerceIndicator { get; set; }

        [XmlElement("transType", IsNullable = false)]
        [DefaultValue(FWTransTypes.None)]
        public FWTransTypes TransType { get; set; }

        [XmlElement("authType", IsNullable = false)]
        [DefaultValue(FWAuthTypes.None)]
        public FWAuthTypes AuthType { get; set; }

        /// <summary>
        /// The element is named industryDatatype; the credit and capture blocks use the same name.
        /// </summary>
        [XmlElement("industryDatatype", IsNullable = false)]
        [DefaultValue(FWIndustryDataTypes.None)]
        public FWIndustryDataTypes IndustryDataType { get; set; }

        /// <summary>
        /// Free-form string; a null leaves no scaExemptions element.
        /// </summary>
        [XmlElement("scaExemptions")]
        public string StrongCustomerAuthenticationExemptions { get; set; }

        /// <summary>
        /// With no ElementName, the element takes the property name exactly as written,
        /// capitalised. The same holds for InstallmentCount and InstallmentNumber below.
        /// </summary>
        [XmlElement(IsNullable = false)]
        [DefaultValue(YesOrNo.None)]
        public YesOrNo Recurring { get; set; }

        [XmlElement(IsNullable = false)]
        public string InstallmentCount { get; set; }

        [XmlElement(IsNullable = false)]
        public string InstallmentNumber { get; set; }

        [XmlElement(IsNullable = false, ElementName = "cofComplianceData")]
        public string CofComplianceData { get; set; }

        /// <summary>
        /// A CofIndicator left at None is omitted through DefaultValue, the same way as
        /// CommerceIndicator.
        /// </summary>
        [XmlElement(IsNullable = false, ElementName = "cofIndicator")]
        [DefaultValue(FWCofIndicators.None)]
        public FWCofIndicators CofIndicator { get; set; }
    }

    [Serializable]
    public class FWCreditServiceInfo
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to handle this type; the bool
        /// overload lets a builder switch the service on in one call. The other service blocks
        /// follow the same pair.
        /// </summary>
        public FWCreditServiceInfo()
        {
        }

        public FWCreditServiceInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }

        [XmlElement("industryDatatype", IsNullable = false)]
        [DefaultValue(FWIndustryDataTypes.None)]
        public FWIndustryDataTypes IndustryDataType { get; set; }
    }

    /// <summary>
    /// Void block: the reason and offline fields are plain strings, and each one is omitted when
    /// null.
    /// </summary>
    [Serializable]
    public class FWVoidServiceInfo
    {
        public FWVoidServiceInfo()
        {
        }

        public FWVoidServiceInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }

        [XmlElement("reason", IsNullable = false)]
        public string Reason { get; set; }

        [XmlElement("offline", IsNullable = false)]
        public string Offline { get; set; }

        [XmlElement("offlineCode", IsNullable = false)]
        public string OfflineCode { get; set; }
    }

    [Serializable]
    public class FWCaptureInfo
    {
        public FWCaptureInfo()
        {
        }

        public FWCaptureInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }

        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("industryDatatype", IsNullable = false)]
        [DefaultValue(FWIndustryDataTypes.None)]
        public FWIndustryDataTypes IndustryDataType { get; set; }
    }

    /// <summary>
    /// If InvoiceHeader is set but InvoiceNumber is null, an empty invoiceHeader element is still
    /// written.
    /// </summary>
    [Serializable]
    public class FWInvoiceInfo
    {
        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("invoiceNumber")]
        public string InvoiceNumber { get; set; }
    }

    [Serializable]
    public class FWPOSInfo
    {
        /// <summary>
        /// Every request defaults to an entryMode of keyed and a cardPresent of N unless a caller
        /// overrides them.
        /// </summary>
        public FWPOSInfo()
        {
            EntryMode = "keyed";
            CardPresent = "N";
        }

        [XmlElement("entryMode")]
        public string EntryMode { get; set; }

        [XmlElement("cardPresent")]
        public string CardPresent { get; set; }
    }

    [Serializable]
    public class FWPurchaseInfo
    {
        /// <summary>
        /// Keeps taxTotal out only when no tax is set. A TaxAmount of 0 returns true, so taxTotal
        /// is written as 0.
        /// </summary>
        public bool ShouldSerializeTaxAmount()
        {
            return TaxAmount != null;
        }

        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("taxTotal")]
        public decimal? TaxAmount { get; set; }

        /// <summary>
        /// Non-nullable, so chargeAmount is always written, as 0 if it was never set.
        /// </summary>
        [XmlElement("chargeAmount")]
        public decimal GrandTotalAmount { get; set; }

        [XmlElement("purchaserCode")]
        public string PurchaserCode { get; set; }
    }

    /// <summary>
    /// Holds nothing but the run attribute; when present it serializes as an empty element such as
    /// torService with run set to true.
    /// </summary>
    [Serializable]
    public class FWTimeoutReversalServiceInfo
    {
        public FWTimeoutReversalServiceInfo()
        {
        }

        public FWTimeoutReversalServiceInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }
    }

    /// <summary>
    /// End-of-day block: like the reversal block, only the run attribute is written.
    /// </summary>
    [Serializable]
    public class FWEodServiceInfo
    {
        public FWEodServiceInfo()
        {
        }

        public FWEodServiceInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }
    }

    /// <summary>
    /// Follow-up block: a run attribute with no child elements.
    /// </summary>
    [Serializable]
    public class FWFollowupServiceInfo
    {
        public FWFollowupServiceInfo()
        {
        }

        public FWFollowupServiceInfo(bool isRun)
        {
            Run = isRun;
        }

        [XmlAttribute("run")]
        public bool Run { get; set; }
    }

    /// <summary>
    /// One line item. Every numeric field is a value type with no ShouldSerialize method, so each
    /// is always written, as 0 when unset.
    /// </summary>
    [Serializable]
    public class FWItemInfo
    {
        /// <summary>
        /// Ordering is important, cannot be in alphabatical order
        /// </summary>
        [XmlElement("productSKU")]
        public string ID { get; set; }

        [XmlElement("productDescription")]
        public string Description { get; set; }

        /// <summary>
        /// Quantity and the amounts are taken as given; nothing here checks that they agree with
        /// UnitPrice.
        /// </summary>
        [XmlElement("quantity")]
        public int Qty { get; set; }

        [XmlElement("totalAmount")]
        public decimal Amount { get; set; }

        [XmlElement("taxAmount")]
        public decimal TaxAmount { get; set; }

        [XmlElement("productName")]
        public string Name { get; set; }

        [XmlElement("unitPrice")]
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// SaleCode has no DefaultValue, so saleCode is written even when it holds the enum's
        /// default.
        /// </summary>
        [XmlElement("saleCode")]
        public SaleCodes SaleCode { get; set; }
    }
}
