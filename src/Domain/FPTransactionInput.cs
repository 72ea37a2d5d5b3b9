namespace GALDELOR.FreedomPay.Domain
{
    /// <summary>
    /// Input object in transaction.
    /// </summary>
    public class FPTransactionInputBase : FPTransactionInputObject
    {
        /// <summary>
        /// Timed-out transactions are cancelled automatically unless the caller clears this flag.
        /// </summary>
        public FPTransactionInputBase()
        {
            AutoTimeoutCancel = true;
        }
        /// <summary>
        /// FP instruction in seconds.This element tells the FP Freeway X-Gate technology how long a POS terminal should stay in an instructed transaction before it times out and invokes a timeout error on the FP Freeway credit processing software. Used in synchronous transactions only.
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// If false,just igore (auto timeout) transaction even if the transatcion is time out.
        /// </summary>
        public bool AutoTimeoutCancel { get; set; }
    }

    /// <summary>
    /// POS Software Name
    /// </summary>
    public class FWTransactionInput
    {
        /// <summary>
        /// , the name of the POS System software being used to access FP Freeway.
        /// </summary>
        public string SellingSystemName { get; set; }
        /// <summary>
        /// the version of the POS System software.
        /// </summary>
        public string SellingSystemVersion { get; set; }
        /// <summary>
        /// the middleware software.
        /// </summary>
        public string MiddlewareName { get; set; }
        /// <summary>
        /// the middleware software version indicator.
        /// </summary>
        public string MiddlewareVersion { get; set; }
    }

    /// <summary>
    /// Primary key
    /// </summary>
    public class FPTransactionInputObject: FWTransactionInput
    {
        /// <summary>
        /// MerchantReferenceCode
        /// </summary>
        public string TransactionID { get; set; }
    }
}
