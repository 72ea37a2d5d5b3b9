/*
 * Plain data holders for 3-D Secure authentication results, with no serialization attributes, so
 * any serializer binds them by property name. ThreeDSAuthenticateResponse reaches its cryptogram
 * fields through Payment and then ExtendedData. ThreeDSAuthenticateResponse2 nests a full
 * ThreeDSAuthenticateResponse1 as CmpiLookup, so lookup fields can be read either directly or
 * through that wrapper.
 */
using System;
using System.Collections.Generic;

namespace GALDELOR.FreedomPay.Domain.HPC
{
    public class ThreeDSAuthenticateResponse
    {
        public bool Validated { get; set; }

        public string ActionCode { get; set; }

        /// <summary>
        /// Nullable, so a missing error number stays null and is not confused with an error number
        /// of 0.
        /// </summary>
        public int? ErrorNumber { get; set; }

        public string ErrorDescription { get; set; }

        public Payment Payment { get; set; }
    }

    public class ThreeDSAuthenticateResponse1
    {
        public string Enrolled { get; set; }

        public string ACSUrl { get; set; }

        public string Payload { get; set; }

        /// <summary>
        /// A list rather than a single value; it is null when the source supplies none.
        /// </summary>
        public List<string> ErrorNo { get; set; }

        public string ErrorDesc { get; set; }

        public string TransactionId { get; set; }

        public string EciFlag { get; set; }

        public string Cavv { get; set; }

        public string PAResStatus { get; set; }

        public string ThreeDSVersion { get; set; }

        public string OrderId { get; set; }

        public string TransactionType { get; set; }

        public string SignatureVerification { get; set; }

        public string DSTransactionId { get; set; }

        public string CardBin { get; set; }

        public string Xid { get; set; }

        public string ReasonDesc { get; set; }
    }

    public class ThreeDSAuthenticateResponse2
    {
        public string TransactionId { get; set; }

        public decimal TransactionTotal { get; set; }

        public string Address { get; set; }

        public string CardInformation { get; set; }

        /// <summary>
        /// Reuses the ThreeDSAuthenticateResponse1 shape for the nested lookup result.
        /// </summary>
        public ThreeDSAuthenticateResponse1 CmpiLookup { get; set; }

        public bool Prohibited { get; set; }

        /// <summary>
        /// These last four names are lower-case, unlike the rest of the class; under case-sensitive
        /// binding they match only keys spelt the same way.
        /// </summary>
        public string checkoutTransactionId { get; set; }

        public string requestVerificationToken { get; set; }

        public string cavv { get; set; }

        public string ecom3ds { get; set; }
    }

    public class ExtendedData
    {
        public string ChallengeCancel { get; set; }

        public string CAVV { get; set; }

        public string ECIFlag { get; set; }

        public string PARes { get; set; }

        public string ThreeDSVersion { get; set; }

        public string PAResStatus { get; set; }

        public string SignatureVerification { get; set; }

        public string DSTransactionId { get; set; }        
    }

    public class Payment
    {
        public string Type { get; set; }

        public ExtendedData ExtendedData { get; set; }

        public string ProcessorTransactionId { get; set; }
    }
}
