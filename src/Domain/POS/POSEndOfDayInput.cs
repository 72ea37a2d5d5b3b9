/*
 * Adds nothing to the inherited transaction ID and selling-system fields.
 */
namespace GALDELOR.FreedomPay.Domain.POS
{
    public class POSEndOfDayInput : FPTransactionInputObject
    {
    }
}
