using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.POS
{
    /// <summary>
    /// Terminal request. XmlSerializer calls each ShouldSerializeX method by name, and a false
    /// result drops the element, so renaming a property without its method breaks omission.
    /// </summary>
    public class POSRequest
    {
        /// <summary>
        /// Nullable values serialize as xsi:nil when present but null; these methods leave them out
        /// entirely.
        /// </summary>
        public bool ShouldSerializeLaneId() { return LaneId.HasValue; }
        public bool ShouldSerializeTaxAmount() { return TaxAmount.HasValue; }
        public bool ShouldSerializeChargeAmount() { return ChargeAmount.HasValue; }
        public bool ShouldSerializeFloorLimit() { return FloorLimit.HasValue; }

        [XmlElement]
        public int? LaneId { get; set; }
        [XmlElement]
        public POSRequestTypes RequestType { get; set; }
        [XmlElement]
        public decimal? ChargeAmount { get; set; }
        [XmlElement]
        public decimal? TaxAmount { get; set; }
        [XmlElement]
        public decimal? FloorLimit { get; set; }
        [XmlElement(IsNullable = false)]
        public string CustomerCode { get; set; }
        [XmlElement(IsNullable = false)]
        public string SellingSystemName { get; set; }
        [XmlElement(IsNullable = false)]
        public string SellingSystemVersion { get; set; }
        [XmlElement(IsNullable = false)]
        public string SellingSystemMiddlewareName { get; set; }
        [XmlElement(IsNullable = false)]
        public string SellingSystemMiddlewareVersion { get; set; }
        /// <summary>
        /// ClientEnvironment
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string ClientEnvironment { get { return SellingSystemMiddlewareName + " " + SellingSystemMiddlewareVersion; } set { _clientEnvironment = value; } }
        /// <summary>
        /// Written by the setter but never read, so assigning ClientEnvironment has no effect on
        /// the XML.
        /// </summary>
        private string _clientEnvironment;
        [XmlElement(IsNullable = false)]
        public string StoreId { get; set; }
        [XmlElement(IsNullable = false)]
        public string TerminalId { get; set; }
        [XmlElement(IsNullable = false)]
        public string WorkstationId { get; set; }
        [XmlElement(IsNullable = false)]
        public string MerchantReferenceCode { get; set; }

        [XmlElement(IsNullable = false)]
        public string RequestId { get; set; }
        [XmlElement(IsNullable = false)]
        public string InvoiceNumber { get; set; }
        /// <summary>
        /// Each entry is written as an Item element inside an Items wrapper; a null list omits the
        /// wrapper.
        /// </summary>
        [XmlArrayItem(ElementName = "Item"), XmlArray(IsNullable = false)]
        public List<POSItem> Items { get; set; }
        [XmlElement(IsNullable = false)]
        public string CardNumber { get; set; }
        [XmlElement(IsNullable = false)]
        public string ExpiryDate { get; set; }
        [XmlElement(IsNullable = false)]
        public string CvNumber { get; set; }
        [XmlElement(IsNullable = false)]
        public string NameOnCard { get; set; }
        [XmlElement(IsNullable = false)]
        public string EntryMode { get; set; }
        [XmlElement(IsNullable = false)]
        public string ForcedEntryMode { get; set; }
        [XmlElement(IsNullable = false)]
        public string TokenType { get; set; }
        /// <summary>
        /// When the value equals the DefaultValue of None, XmlSerializer skips the element, so None
        /// means not sent.
        /// </summary>
        [XmlElement(IsNullable = false)]
        [DefaultValue(YesOrNo.None)]
        public YesOrNo AllowPartial { get; set; }
        [XmlElement(IsNullable = false)]
        public string CardType { get; set; }
        [XmlElement(IsNullable = false)]
        [DefaultValue(YesOrNo.None)]
        public YesOrNo UseDCC { get; set; }
        [XmlElement(IsNullable = false)]
        public string TokenDynExp { get; set; }
        [XmlElement(IsNullable = false)]
        [DefaultValue(YesOrNo.None)]
        public YesOrNo EnableAVS { get; set; }
        [XmlElement(IsNullable = false)]
        public string BillTo_PostalCode { get; set; }
        [XmlElement(IsNullable = false)]
        public string Recurring { get; set; }
        /// <summary>
        /// None is skipped the same way as the YesOrNo flags.
        /// </summary>
        [XmlElement("CommerceIndicator", IsNullable = false)]
        [DefaultValue(CommerceIndicators.None)]
        public CommerceIndicators CommerceIndicator { get; set; }
        [XmlElement(IsNullable = false)]
        public string InstallmentCount { get; set; }
        [XmlElement(IsNullable = false)]
        public string InstallmentNumber { get; set; }

        [XmlElement("IndustryType", IsNullable = false)]
        public string IndustryType { get; set; }
        /// <summary>
        /// The Hotel_ element names are the wire names; the property names can change without
        /// affecting the XML.
        /// </summary>
        [XmlElement("Hotel_FolioNumber", IsNullable = false)]
        public string FolioNumber { get; set; }
        [XmlElement("Hotel_CheckInDate", IsNullable = false)]
        public string CheckInDate { get; set; }
        [XmlElement("Hotel_CheckOutDate", IsNullable = false)]
        public string CheckOutDate { get; set; }
        [XmlElement("Hotel_RoomRate", IsNullable = false)]
        public string RoomRate { get; set; }
        [XmlElement("Hotel_RoomTax", IsNullable = false)]
        public string RoomTax { get; set; }
    }

    /// <summary>
    /// Line item in the Freeway namespace; the element names are lowercase camel case, unlike
    /// POSRequest.
    /// </summary>
    public class POSItem
    {
        /// <summary>
        /// Null amounts, quantity and sale code are left out instead of being sent as nil.
        /// </summary>
        public bool ShouldSerializeTaxAmount() { return TaxAmount.HasValue; }
        public bool ShouldSerializeUnitPrice() { return UnitPrice.HasValue; }
        public bool ShouldSerializeQuantity() { return Quantity.HasValue; }
        public bool ShouldSerializeTotalAmount() { return TotalAmount.HasValue; }
        public bool ShouldSerializeSaleCode() { return SaleCode.HasValue; }

        /// <summary>
        /// Y or N
        /// </summary>
        [XmlElement(ElementName = "taxIncludedFlag", Namespace = "http://freeway.freedompay.com/")]
        [EnumDataType(typeof(TaxStatusList))]
        public TaxStatusList TaxStatus { get; set; }
        [XmlElement(ElementName = "productCode", Namespace = "http://freeway.freedompay.com/")]
        [StringLength(15)]
        public string ProductCode { get; set; }
        /// <summary>
        /// Product UPC as employed by retailers in the United States.The valid syntax is defined by the Universal Product Code overview website .This value can be 8-14 upper case characters or numbers enclosed in single quotation marks with no embedded spaces.
        /// </summary>
        [XmlElement(ElementName = "productUPC", Namespace = "http://freeway.freedompay.com/", IsNullable = false)]
        [StringLength(14)]
        public string ProductUPC { get; set; }
        /// <summary>
        /// Product Stock Keeping Unit.This value can be up to 30 upper case characters or numbers enclosed in single quotation marks with no embedded spaces.
        /// </summary>
        [XmlElement(ElementName = "productSKU", Namespace = "http://freeway.freedompay.com/", IsNullable = false)]
        [StringLength(30)]
        public string ProductSKU { get; set; }
        /// <summary>
        /// Name of product ordered in item. Maximum length is 30 characters.
        /// </summary>
        [XmlElement(ElementName = "productName", Namespace = "http://freeway.freedompay.com/", IsNullable = false)]
        public string ProductName { get; set; }
        /// <summary>
        /// Product description that describes the item ordered, up to 254 characters in length.
        /// </summary>
        [XmlElement(ElementName = "productDescription", Namespace = "http://freeway.freedompay.com/", IsNullable = false)]
        public string ProductDescription { get; set; }
        /// <summary>
        /// The nature of a product or service sold to the account holder.
        /// </summary>
        [XmlElement(ElementName = "commodityCode", Namespace = "http://freeway.freedompay.com/", IsNullable = false)]
        public string CommodityCode { get; set; }
        /// <summary>
        /// Cost of item ordered in item, can include a decimal point, commas, and one currency symbol at the start of string, up to 15 digits in length. Do not enter any spaces or other symbols, as the system will throw an error.<br />
        /// For example, to state that an item costs 2 million Japanese yen, enter 2000000 not &#165; 2,000,000.
        /// </summary>
        [XmlElement(ElementName = "unitPrice", Namespace = "http://freeway.freedompay.com/")]
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// Quantity of the items ordered.
        /// </summary>
        [XmlElement(ElementName = "quantity", Namespace = "http://freeway.freedompay.com/")]
        public int? Quantity { get; set; }
        /// <summary>
        /// Value of the item charged (usually Quantity x Unit).
        /// </summary>
        [XmlElement(ElementName = "totalAmount", Namespace = "http://freeway.freedompay.com/")]
        public decimal? TotalAmount { get; set; }
        /// <summary>
        /// Tax of the item charged
        /// </summary>
        [XmlElement(ElementName = "taxAmount", Namespace = "http://freeway.freedompay.com/")]
        public decimal? TaxAmount { get; set; }
        /// <summary>
        /// Limited to three characters under validation.
        /// </summary>
        [XmlElement(ElementName = "unitOfMeasure", Namespace = "http://freeway.freedompay.com/", IsNullable = false)]
        [StringLength(3)]
        public string UnitOfMeasure { get; set; }
        /// <summary>
        /// Nullable so an unset sale code is left out rather than sent as the enum's zero value.
        /// </summary>
        [XmlElement(ElementName = "saleCode", Namespace = "http://freeway.freedompay.com/")]
        public SaleCodes? SaleCode { get; set; }
    }
}
