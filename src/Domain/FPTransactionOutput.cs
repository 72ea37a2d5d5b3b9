/*
 * Adds transaction results on top of the generic success, error and HTTP fields inherited from
 * FPOutput<T>. These are the approval flag, codes, statuses, gateway ID, token, approved amount
 * and card data.
 */
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain
{
    /// <summary>
    /// Transaction output base
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FPTransactionOutput<T> : FPOutput<T>
    {
        /// <summary>
        /// This is separate from the inherited IsSuccess, so the two flags can hold different
        /// values.
        /// </summary>
        public bool IsApproved { get ; set ; }
        public string ReasonCode { get; set; }
        public string ErrorCode { get; set; }
        /// <summary>
        /// This holds a raw string, while Status holds the typed FPTransactionStatus. Nothing here
        /// keeps the two in step.
        /// </summary>
        public string TransactionStatus { get; set; }
        public FPTransactionStatus Status { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// GatewayTransactionID primary key
        /// </summary>
        public string GatewayTransactionID { get; set; }          
        public string Token { get ; set ; }
        public decimal ApprovedAmount { set; get; }
        public string ApprovalCode { get; set; }
        /// <summary>
        /// Card object.
        /// </summary>
        public FPCardOutput Card { get ; set; }
    }
}
