/*
 * Defines the XML reply for a POS transaction, read and written by XmlSerializer under the root
 * element POSResponse. It carries identifiers, the approved amount and card data, then decision
 * and error fields, DCC values and EMV results, nearly all as strings. Most elements use
 * IsNullable = false, so a null string leaves the element out instead of writing a nil marker.
 * ShouldSerialize methods keep the two nullable numbers out when they are empty.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.POS
{
    [Serializable]
    [XmlRoot(ElementName = "POSResponse")]
    public class POSResponse
    {
        /// <summary>
        /// XmlSerializer looks up a public ShouldSerialize{Name} method by convention and skips the
        /// element when it returns false, so a null LaneId or CashBackAmount produces no element at
        /// all. Renaming either property without renaming its method loses this behaviour.
        /// </summary>
        public bool ShouldSerializeLaneId() => LaneId.HasValue;
        public bool ShouldSerializeCashBackAmount() => CashBackAmount.HasValue;

        /// <summary>
        /// No ElementName is given, so the element takes the property name, LaneId.
        /// </summary>
        [XmlElement]
        public int? LaneId { get; set; }

        [XmlElement(ElementName = "RequestGuid", IsNullable = false)]
        public string? RequestGuid { get; set; }

        /// <summary>
        /// ElementName changes only the casing on the wire: the property TransactionID is written
        /// and read as TransactionId, and RequestID below as RequestId.
        /// </summary>
        [XmlElement(ElementName = "TransactionId", IsNullable = false)]
        public string? TransactionID { get; set; }

        [XmlElement(ElementName = "RequestId", IsNullable = false)]
        public string? RequestID { get; set; }

        /// <summary>
        /// ApprovedAmount is a non-nullable decimal, so it is always written, as 0 when never set;
        /// IsNullable has no effect on a value type.
        /// </summary>
        [XmlElement(IsNullable = false, ElementName = "ApprovedAmount")]
        public decimal ApprovedAmount { get; set; }

        [XmlElement(IsNullable = false)]
        public string? ApprovalCode { get; set; }

        [XmlElement(IsNullable = false)]
        public string? Token { get; set; }

        [XmlElement(IsNullable = false)]
        public string? MaskedCardNumber { get; set; }

        [XmlElement(IsNullable = false)]
        public string? NameOnCard { get; set; }

        [XmlElement(IsNullable = false)]
        public string? CardType { get; set; }

        [XmlElement(IsNullable = false)]
        public string? IssuerName { get; set; }

        /// <summary>
        /// The expiry date is kept as text, so no date format is applied or checked when it is read
        /// or written.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string? ExpiryDate { get; set; }

        [XmlElement(IsNullable = false)]
        public string? MerchantReferenceCode { get; set; }

        [XmlElement(IsNullable = false)]
        public string? EntryMode { get; set; }

        [XmlElement(IsNullable = false)]
        public string? ChipData { get; set; }

        [XmlElement(IsNullable = false)]
        public string? ReceiptText { get; set; }

        [XmlElement(IsNullable = false)]
        public string? PinVerified { get; set; }

        [XmlElement(IsNullable = false)]
        public string? DeviceVerified { get; set; }

        [XmlElement(IsNullable = false)]
        public string? SignatureRequired { get; set; }

        /// <summary>
        /// CashBackAmount has no IsNullable setting; its ShouldSerialize method above keeps a null
        /// value out of the output.
        /// </summary>
        [XmlElement]
        public decimal? CashBackAmount {  get; set; }
        #region FCS Result Response
        [XmlElement(IsNullable = false)]
        public string? Decision { get; set; }

        [XmlElement(IsNullable = false)]
        public string? ReasonCode { get; set; }

        [XmlElement(IsNullable = false)]
        public string? ErrorCode { get; set; }

        [XmlElement(IsNullable = false)]
        public string? Message { get; set; }

        /// <summary>
        /// Brand is a separate element from IssuerName above, and this type does not fill one from
        /// the other.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string? Brand { get; set; }

        #region Dynamic currency conversion
        /// <summary>
        /// All DCC values are strings, including amounts and rates, so numeric parsing and scale
        /// handling are left to the code that reads them.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string? ExchangeRate { get; set; }
        [XmlElement(IsNullable = false)]
        public string? ForeignCurrencyAlpha { get; set; }
        [XmlElement(IsNullable = false)]
        public string? ForeignCurrencyScale { get; set; }
        [XmlElement(IsNullable = false)]
        public string? ForeignCurrency { get; set; }
        [XmlElement(IsNullable = false)]
        public string? ForeignAmount { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Margin { get; set; }
        [XmlElement(IsNullable = false)]
        public string? DCCAccepted { get; set; }
        [XmlElement(IsNullable = false)]
        public string? DCCDisclaimer { get; set; }
        #endregion
        #region EMV Results
        /// <summary>
        /// EMV results are carried as raw strings without parsing. With no ElementName set, each
        /// element keeps its property name exactly, so emvAID stays lower-case-first and the Tag
        /// properties are written as declared.
        /// </summary>
        [XmlElement(IsNullable = false)]
        public string? EmvTagData { get; set; }
        [XmlElement(IsNullable = false)]
        public string? EmvEnabled { get; set; }
        [XmlElement(IsNullable = false)]
        public string? emvAID { get; set; }
        [XmlElement(IsNullable = false)]
        public string? emvTVR { get; set; }
        [XmlElement(IsNullable = false)]
        public string? emvIAD { get; set; }
        [XmlElement(IsNullable = false)]
        public string? emvTSI { get; set; }
        [XmlElement(IsNullable = false)]
        public string? emvARC { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag50 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag5F2A { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag5F34 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag82 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag95 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9A { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9C { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F02 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F03 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F07 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F0D { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F0E { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F0F { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F10 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F12 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F1A { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F26 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F27 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F34 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F36 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F37 { get; set; }
        [XmlElement(IsNullable = false)]
        public string? CVMMethod { get; set; }
        [XmlElement(IsNullable = false)]
        public string? Tag9F06 { get; set; }
        #endregion
        #endregion
    }
}
