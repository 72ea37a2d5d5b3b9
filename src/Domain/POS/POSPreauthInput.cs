/*
 * Same shape as POSAuthInput: transaction type, token, gateway transaction ID and hotel data on
 * the shared sale fields.
 */
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSPreauthInput : POSSaleBaseInput
    {
        /// <summary>
        /// Defaults to CardPresent unless a caller overrides it.
        /// </summary>
        public POSPreauthInput()
        {
            TransactionType = POSTransactionTypes.CardPresent;
        }
        public POSTransactionTypes TransactionType { set; get; }
        public string Token { get; set; }
        public string GatewayTransactionID { set; get; }
        public HotelDataInfo HotelData { set; get; }
    }
}
