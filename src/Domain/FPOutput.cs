namespace GALDELOR.FreedomPay.Domain
{
    /// <summary>
    /// Common output object
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FPOutput<T> : FPOutputBase
    {
        /// <summary>
        /// May be default when IsSuccess is false; check the flag before reading it.
        /// </summary>
        public T Result { get; set; }
    }
    /// <summary>
    /// Output base
    /// </summary>
    public class FPOutputBase
    {
        /// <summary>
        /// False means ErrorMessage and, when a call was made, HttpResult explain the failure.
        /// </summary>
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Call HTTP request result
        /// </summary>
        public HttpResultInfo HttpResult { get; set; }
    }

    /// <summary>
    /// Freeway submit reversal output object
    /// </summary>
    public class SubmitReversalOutput : FPOutputBase
    { }

    /// <summary>
    /// Freeway submit acknowledge output object
    /// </summary>
    public class SubmitAcknowledgeOutput : FPOutputBase
    { }
}
