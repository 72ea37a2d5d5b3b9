namespace GALDELOR.FreedomPay.Domain
{
    /// <summary>
    /// Store and terminal ids shared by the top-level settings and the FCC and HPC blocks.
    /// </summary>
    public class ConfigInfoBase
    {
        /// <summary>
        /// HPC store id
        /// </summary>
        public string StoreId { get; set; }
        /// <summary>
        /// HPC terminal id
        /// </summary>
        public string TerminalId { get; set; }
    }
    
}
