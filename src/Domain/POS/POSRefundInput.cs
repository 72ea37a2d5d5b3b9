/*
 * Refund input that adds transaction type, gateway transaction ID and token. Unlike the auth
 * inputs, it has no constructor setting a default type.
 */
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSRefundInput : POSSaleBaseInput
    {
        public POSTransactionTypes TransactionType { set; get; }
        public string GatewayTransactionID { set; get; }        
        public string Token { get; set; }
    }
}
