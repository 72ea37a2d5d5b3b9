/*
 * Carries a sale charged against a stored token: amount and tax, invoice number, gateway
 * transaction ID, the token and an optional expiry date.
 */
using System;

namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSTokenSaleInput : FPTransactionInputBase
    {
        public bool AllowPartialAmount { get; set; }
        public decimal Amount { get; set; }

        public decimal TaxAmount { get; set; }

        public string? InvoiceNo { get; set; }
        public string? GatewayTransactionID { get; set; }
        public string? Token { get; set; }
        public DateTime? ExipryDate { get; set; }
    }
}
