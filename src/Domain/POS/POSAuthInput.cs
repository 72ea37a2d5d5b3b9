/*
 * Authorization input that adds transaction type, token, gateway transaction ID and hotel data to
 * the shared sale fields.
 */
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSAuthInput : POSSaleBaseInput
    {
        /// <summary>
        /// Defaults to CardPresent unless a caller overrides it.
        /// </summary>
        public POSAuthInput()
        {
            TransactionType = POSTransactionTypes.CardPresent;
        }
        public POSTransactionTypes TransactionType { set; get; }
        public string Token { get; set; }
        public string GatewayTransactionID { set; get; }        
        public HotelDataInfo HotelData { set; get; }
    }
}
