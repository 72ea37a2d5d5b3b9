/*
 * Selling-system fields plus a gateway transaction ID.
 */
namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSOfflineStatusInput : FWTransactionInput
    {
        public string GatewayTransactionID { get; set; }
    }
}
