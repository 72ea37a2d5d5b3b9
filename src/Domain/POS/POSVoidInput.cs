namespace GALDELOR.FreedomPay.Domain.POS
{
    /// <summary>
    /// Store and Forward Sale void
    /// </summary>
    public class POSVoidInput : FPTransactionInputObject
    {
        /// <summary>
        /// The amount of the original sale being voided.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Original transaction's GatewayTransactionID
        /// </summary>
        public string? GatewayTransactionID { get; set; }

        /// <summary>
        /// Required. Not shipped.
        /// </summary>
        public string? InvoiceNo { get; set; }
    }
}
