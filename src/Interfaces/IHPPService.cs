using System;
using System.Threading.Tasks;
using GALDELOR.FreedomPay.Domain.HPP;

namespace GALDELOR.FreedomPay.Interfaces
{
    /// <summary>
    /// Hosted payment page operations. Each one returns an HPPTransactionOutput.
    /// </summary>
    public interface IHPPService : IDisposable
    {
        /// <summary> Creates a checkout for an amount </summary>
        /// <param name="input"> This is the transaction input object </param>
        /// <returns> This returns the checkout data</returns>
        Task<HPPTransactionOutput> CreateTransactionAsync(HPPTransactionInput input);

        /// <summary> Creates a card verification checkout </summary>
        /// <param name="input"> This is the verification input object </param>
        /// <returns> This returns the checkout data</returns>
        Task<HPPTransactionOutput> CreateVerificationTransaction(HPPVerificationTransactionInput input);

        /// <summary> Looks up a checkout </summary>
        /// <param name="transactionID"> The checkout id </param>
        /// <returns> This returns the checkout data and its outcome</returns>
        Task<HPPTransactionOutput> GetTransactionAsync(string transactionID);

        /// <summary> Cancels a checkout </summary>
        /// <param name="transactionID"> The checkout id </param>
        /// <returns> This returns the cancelled checkout</returns>
        Task<HPPTransactionOutput> CancelTransaction(string transactionID);
    }
}
