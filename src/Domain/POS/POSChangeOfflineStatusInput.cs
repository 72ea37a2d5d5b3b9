namespace GALDELOR.FreedomPay.Domain.POS
{
    /// <summary>
    /// Remote offline status
    /// </summary>
    public class POSChangeOfflineStatusInput : FWTransactionInput
    {
        /// <summary>
        /// True requests offline mode, false a return online.
        /// </summary>
        public bool Offline { get; set; }
    }
}
