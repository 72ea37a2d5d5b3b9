/*
 * Wraps an HPC completion result in the shared output types and adds whether 3DS is needed, the
 * reason code, the HTTP result of the submit or reversal, and payment attributes.
 */
namespace GALDELOR.FreedomPay.Domain.HPC
{
    public class HPCTransactionOutput : FPTransactionOutput<HPCCompleteResult>
    {
    }

    /// <summary>
    /// Complete output to tell is 3ds needed
    /// </summary>
    public class HPCCompleteOutput : FPOutput<HPCTransactionOutput>
    {
        public bool Invoke3ds { get; set; }
        public string? ReasonCode { get; set; }
        public HttpResultInfo? SubmitOrReversalHttpResult { get; set; }
        public PaymentAttributeInfo? Attibutes { get; set; }
    }
}
