/*
 * Input carrying an amount, tax, invoice, line items, floor limit and hotel data against a gateway
 * transaction ID. It also inherits the timeout settings.
 */
using System.Collections.Generic;
namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSPreauthSaleInput : FPTransactionInputBase
    {
        public decimal Amount { get; set; }
        /// <summary>
        /// This is non-nullable, so an unset tax reads as zero.
        /// </summary>
        public decimal TaxAmount { get; set; }
        public string InvoiceNo { get; set; }
        public string GatewayTransactionID { set; get; }
        public List<FPItem> Items { get; set; }
        public decimal FloorLimit { set; get; }
        
        public HPC.HotelDataInfo HotelData { set; get; }
    }
}
