/*
 * Input naming a gateway transaction with an amount, tax, invoice, items, floor limit and hotel
 * data, plus the inherited timeout settings.
 */
using System.Collections.Generic;
namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSPreauthTopupInput : FPTransactionInputBase
    {
        public string GatewayTransactionID { set; get; }
        public decimal Amount { get; set; }        
        public string InvoiceNo { get; set; }
        public List<FPItem> Items { get; set; }
        public decimal FloorLimit { set; get; }
        /// <summary>
        /// This is non-nullable like in POSPreauthSaleInput, so zero and unset look the same.
        /// </summary>
        public decimal TaxAmount { get; set; }
        public HPC.HotelDataInfo HotelData { set; get; }
    }
}
