using System;

namespace GALDELOR.FreedomPay.Domain.HPC
{
    /// <summary>
    /// Credit card info returned by freedompay.
    /// </summary>
    public class FPCardOutput
    {
        public FPCardOutput()
        {
            // MinValue stands for an unknown expiry, so test for it before showing or comparing
            // the date.
            ExpiryDate = DateTime.MinValue; 
        }

        /// <summary>
        /// By HPP, it is empty
        /// </summary>
        public string? CardholderName { get; set; }
        public string? MaskedCardNo { get; set; }
        public string? CardType { get; set; }
        public string? IssuerName { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string? Token { get; set; }
    }
}
