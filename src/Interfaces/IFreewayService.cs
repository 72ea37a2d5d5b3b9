/*
 * Declares the asynchronous Freeway operations, each returning an FWTransactionOutput whose Cancel
 * property can hold a second output; implementations must be disposed, since the interface extends
 * IDisposable.
 */
using System;
using System.Threading.Tasks;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.Freeway;

namespace GALDELOR.FreedomPay.Interfaces
{
    public interface IFreewayService : IDisposable
    {
        Task<FWTransactionOutput> MakeMotoPaymentAsync(FWSaleInput input);

        Task<FWTransactionOutput> MakeTokenSaleAsync(FWTokenSaleInput input);

        Task<FWTransactionOutput> MakeTokenRefundAsync(FWTokenRefundInput input);

        
        Task<FWTransactionOutput> MakeRefundAsync(FWRefundInput input);

        Task<FWTransactionOutput> MakeVoidAsync(FWVoidInput input);

        Task<FWTransactionOutput> DoDayEndAsync(FWEODInput input);

        /// <summary>
        /// Unlike the other operations, it takes an FWRequest rather than an input object.
        /// </summary>
        Task<FWTransactionOutput> DoTimeoutReversalAsync(FWRequest input);
    }
}
