/*
 * Describes POS sale input. POSHotelData serializes hotel stay details to XML, converting dates
 * through string proxy properties and leaving optional numbers out when null. POSSaleBaseInput and
 * POSSaleInput carry amount, card, token and item data, with default sale and transaction types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain.POS
{
    [Serializable]
    public class POSHotelData
    {
        /// <summary>
        /// The doubled backslashes yield \T and \Z, which mark T and Z as literal characters. The
        /// text must therefore look like year-month-dayThour:minute:secondZ, with no fractions or
        /// offset.
        /// </summary>
        private const string _dateStringFormat = "yyyy-MM-dd\\THH:mm:ss\\Z";

        public bool ShouldSerializeRoomRate() => RoomRate.HasValue;
        public bool ShouldSerializeRoomTax() => RoomTax.HasValue;
        public bool ShouldSerializeExpectedDuration() => ExpectedDuration.HasValue;

        public POSHotelData()
        {
            // RoomRateUnit starts as "daily", so it is written unless a caller sets it to null, in
            // which case IsNullable = false leaves it out.
            RoomRateUnit = "daily";
        }

        [System.Xml.Serialization.XmlElement(ElementName = "expectedDuration")]
        public int? ExpectedDuration { get; set; }

        /// <summary>
        /// XmlIgnore keeps the DateTime out of the XML; CheckinDateString below is the element
        /// actually written and read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DateTime? CheckinDate { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "checkinDate", IsNullable = false)]
        public string? CheckinDateString
        {
            get => CheckinDate?.toISOString();
            // ParseExact throws FormatException for text that does not match the format and
            // ArgumentNullException for null. Because Z is matched literally, this call neither
            // converts the parsed value to UTC nor marks it as UTC.
            set => CheckinDate = DateTime.ParseExact(value, _dateStringFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        [System.Xml.Serialization.XmlIgnore]
        public DateTime? CheckoutDate { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "checkoutDate", IsNullable = false)]
        public string? CheckoutDateString
        {
            get => CheckoutDate?.toISOString();
            set => CheckoutDate = DateTime.ParseExact(value, _dateStringFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        [System.Xml.Serialization.XmlElement(ElementName = "roomRate")]
        public decimal? RoomRate { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "roomTax")]
        public decimal? RoomTax { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "roomRateUnit", IsNullable = false)]
        public string? RoomRateUnit { get; set; }
        [System.Xml.Serialization.XmlElement("folioNumber", IsNullable = false)]
        public string? FolioNumber { get; set; }
    }
    public class POSSaleBaseInput : FPTransactionInputBase
    {
        public bool AllowPartialAmount { get; set; }

        public string? InvoiceNo { get; set; }

        public decimal Amount { get; set; }

        public decimal FloorLimit { get; set; }

        public decimal TaxAmount { get; set; }
        public bool CreateToken { get; set; }
        public string? CardNo { get; set; }
        public DateTime? ExipryDate { get; set; }
        public string? CvvNo { get; set; }
        public string? NameOnCard { get; set; }
        public bool UseDCC { get; set; }
        public bool DynamicExpirationToken { get; set; }
        public bool EnableAVS { get; set; }
        public string? BillToPostalCode { get; set; }

        public List<FPItem>? Items { get; set; }
    }

    public class POSSaleInput : POSSaleBaseInput
    {
        public POSSaleInput()
        {
            SaleType = POSSaleTypes.Normal;
            // Unless a caller changes them, a new POSSaleInput is a Normal sale with the
            // CardPresent transaction type.
            TransactionType = POSTransactionTypes.CardPresent;
        }
        public POSSaleTypes SaleType { get; set; }
        public POSTransactionTypes TransactionType { get; set; }
        public string? Token { get; set; }
        public HotelDataInfo? HotelData { get; set; }
    }
}
