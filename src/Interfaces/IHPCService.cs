using System;
using System.Threading.Tasks;
using GALDELOR.FreedomPay.Domain;
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Interfaces
{
    /// <summary>
    /// Hosted checkout operations: open a session, submit its payment, then acknowledge or reverse
    /// the submission.
    /// </summary>
    public interface IHPCService : IDisposable
    {
        /// <summary> Opens a hosted checkout session </summary>
        /// <param name="input"> This is the session input object </param>
        /// <returns> This returns the hosted form, its session key and workflow id</returns>
        Task<HPCInitOutput> InitAsync(HPCInitInput input);

        /// <summary> Submits the payment captured in a session </summary>
        /// <param name="input"> This is the submit input object </param>
        /// <returns> This returns the transaction result</returns>
        Task<HPCCompleteOutput> SubmitAsync(HPCSubmitInput input);

        /// <summary> Reverses a submission </summary>
        /// <param name="posSyncId"> The pos sync id of the submission </param>
        /// <param name="sessionKey"> The session key </param>
        /// <param name="attemptNo"> The attempt number of the submission </param>
        /// <returns> This returns whether the reversal was taken</returns>
        Task<SubmitReversalOutput> SubmitReversalRequest(string posSyncId, string sessionKey, int attemptNo);

        /// <summary> Acknowledges the result of a submission </summary>
        /// <param name="posSyncId"> The pos sync id of the submission </param>
        /// <param name="sessionKey"> The session key </param>
        /// <param name="attemptNo"> The attempt number of the submission </param>
        /// <returns> This returns whether the acknowledgement was taken</returns>
        Task<SubmitAcknowledgeOutput> SubmitAcknowledgeRequest(string posSyncId, string sessionKey, int attemptNo);
    }
}
