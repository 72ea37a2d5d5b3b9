/*
 * Input models for Freeway operations. FWEODInput adds nothing to its base type. FWRefundInput
 * refers back to an earlier transaction through GatewayTransactionID. FWSaleInput carries
 * everything needed for a new charge: card, address, hotel data and line items.
 */
using GALDELOR.FreedomPay.Domain.HPC;
using System.Collections.Generic;

namespace GALDELOR.FreedomPay.Domain.Freeway
{
    public class FWEODInput : FWTransactionInput
    {
    }

    public class FWRefundInput : FPTransactionInputBase
    {
        /// <summary>
        /// Links the refund to an earlier transaction by the gateway's own identifier rather than
        /// by InvoiceNo.
        /// </summary>
        public string GatewayTransactionID { get; set; }

        public string Remarks { get; set; }

        public string InvoiceNo { get; set; }

        public decimal Amount { get; set; }

        public string PurchaserID { get; set; }

        public string FolioNo { get; set; }
    }

    public class FWSaleInput : FPTransactionInputBase
    {
        public string InvoiceNo { get; set; }

        public decimal Amount { get; set; }

        public decimal TaxAmount { get; set; }

        public string Remarks { get; set; }

        public string PurchaserID { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public FPAddressInfo Address { get; set; }

        /// <summary>
        /// The card arrives here with a DateTime expiry; the request wire form (FWCardInfo) splits
        /// expiry into month and year strings.
        /// </summary>
        public FWCardInput Card { get; set; }

        public string CurrencyCode { get; set; }

        public bool CreateToken { get; set; }

        public HotelDataInfo HotelData { get; set; }

        public List<FPItem> Items { get; set; }
    }
}
