using System;
using System.Threading.Tasks;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.POS;

namespace GALDELOR.FreedomPay.Interfaces
{
    /// <summary>
    /// Operations sent to a payment device. Each one returns a POSTransactionOutput.
    /// </summary>
    public interface IPOSService: IDisposable
    {
        /// <summary> Go online or offline </summary>
        /// <param name="input">indicates either go offline or go online
        /// and the device id</param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> ChangeOfflineStatusAsync(POSChangeOfflineStatusInput input);

        /// <summary>
        /// Asks the device about transactions stored while it was offline.
        /// </summary>
        Task<POSTransactionOutput> GetOfflineTransactionStatusAsync(POSOfflineStatusInput input);

        /// <summary> End of day POS settle request </summary>
        /// <param name="input"> This is the order object </param>
        /// <returns> This is the transaction result</returns>
        Task<POSTransactionOutput> EndOfDayAsync(POSEndOfDayInput input);

        /// <summary> Voids a transaction </summary>
        /// <param name="input"> This creates the void input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> VoidTransactionAsync(POSVoidInput input);

        /// <summary> Pre-authorization to withhold the funds for an amount </summary>
        /// <param name="input"> This creates the preauth input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> PreauthorizationAsync(POSPreauthInput input);

        /// <summary> Preauthorization Top-Up request to withhold additional funds for the original amount </summary>
        /// <param name="input"> This creates the preauth topup input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> PreauthorizationTopupAsync(POSPreauthTopupInput input);

        /// <summary> Preauthorization Sale request to release withheld funds and immediately debit the account </summary>
        /// <param name="input"> This creates the preauth sale input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> PreauthorizationSaleAsync(POSPreauthSaleInput input);

        /// <summary> Sale request to immediately debit the consumer account </summary>
        /// <param name="input"> This is the order object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> SaleAsync(POSSaleInput input);

        /// <summary> Sale request to immediately debit the consumer account using token tender </summary>
        /// <param name="input"> This is the order object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> TokenSaleAsync(TokenSaleInput input);

        /// <summary> Refund request to credit the consumer account </summary>
        /// <param name="input"> This creates the refund input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> RefundAsync(POSRefundInput input);

        /// <summary> Refund request to credit the given token account using token tender </summary>
        /// <param name="input"> This creates the token refund input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> TokenRefundAsync(POSTokenRefundInput input);

        /// <summary> Authorization request to withhold the funds from the consumer account </summary>
        /// <param name="input"> This creates the auth input object </param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> AuthorizationAsync(POSAuthInput input);

        /// <summary> Capture request to finalize the transaction and enable settlement </summary>
        /// <param name="input"> This creates  the capture input object</param>
        /// <returns> This returns the response data</returns>
        Task<POSTransactionOutput> CaptureAsync(POSCaptureInput input);

        /// <summary> Cancel request for in-progress POS request </summary>
        /// <param name="input"> This creates  the POSRequest object</param>
        /// <returns> This creates  the response data</returns>
        Task<POSTransactionOutput> CancelPOSRequestAsync(POSRequest input);
    }
}
