/*
 * Binds HPP results to the shared generic types: a transaction result, a cancel result carrying a
 * bool, and a verification input.
 */
namespace GALDELOR.FreedomPay.Domain.HPP
{
    public class HPPTransactionOutput : FPTransactionOutput<HPPTransactionInfo>
    {
    }

    public class HPPCancelOutput : FPOutput<bool>
    {
    }

    public class HPPVerificationTransactionInput : HPPTransactionInputBase
    {
    }
}
