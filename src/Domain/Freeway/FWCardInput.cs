/*
 * Holds a caller's card number, expiry as a full DateTime, the holder's name and the verification
 * number.
 */
using System;

namespace GALDELOR.FreedomPay.Domain.Freeway
{
    public class FWCardInput
    {
        public string CardNo { get; set; }

        public DateTime ExipryDate { get; set; }

        public string CardholderName { get; set; }

        public string CvNumber { get; set; }
    }
}
