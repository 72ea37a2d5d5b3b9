/*
 * Input carrying an amount, tax, invoice, line items, floor limit and hotel data against a gateway
 * transaction ID.
 */
using System.Collections.Generic;
namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSCaptureInput : FPTransactionInputBase
    {
        public decimal Amount { get; set; }
        /// <summary>
        /// This is nullable, unlike the preauth inputs, so an unset tax is distinct from zero.
        /// </summary>
        public decimal? TaxAmount { get; set; }
        public string InvoiceNo { get; set; }
        public string GatewayTransactionID { set; get; }
        public List<FPItem> Items { get; set; }
        public decimal FloorLimit { set; get; }
        public HPC.HotelDataInfo HotelData { set; get; }

    }
}
