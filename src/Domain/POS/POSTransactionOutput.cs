using System.ComponentModel.DataAnnotations.Schema;

namespace GALDELOR.FreedomPay.Domain.POS
{
    /// <summary>
    /// Cancel holds the result of a follow-up cancellation, if one was made.
    /// </summary>
    public class POSTransactionOutput : FPOutput<POSTransactionResult>
    {
        public POSTransactionOutput? Cancel { get; set; }
    }
    /// <summary>
    /// ReceiptText is repeated here so callers need not open the raw response.
    /// </summary>
    public class POSTransactionResult : FPTransactionOutput<POSResponse>
    {
        /// <summary>
        /// When not empty, can direclty print it as a receipt
        /// </summary>
        public string? ReceiptText { get; set; }
    }
}
