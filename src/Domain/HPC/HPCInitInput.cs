namespace GALDELOR.FreedomPay.Domain.HPC
{
    /// <summary>
    /// Settings for opening a hosted card-entry session. Defaults favour saving the card, a plain
    /// sale rather than an authorization, and three retries.
    /// </summary>
    public class HPCInitInput
    {
        public HPCInitInput()
        {
            // Defaults to true, so a caller that never sets this will have the card saved.
            CardOnFile = true;
            IsAuthorization = false;
            // Zero is accepted and means the request is sent with no retries.
            RetryCount = 3;
        }

        public TokenInformation TokenInformation { get; set; }

        public bool IsIntegrated { get; set; }

        /// <summary>
        /// Amount in the major unit of the currency in Currency; nothing here checks the sign or
        /// the scale.
        /// </summary>
        public decimal Amount { get; set; }

        public HPCPaymentTypes PaymentType { get; set; }

        public HPCRequestTypes RequestType { get; set; }

        public CurrencyInfo Currency { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string MobilePhone { get; set; }

        public FPAddressInfo BillingAddress { get; set; }

        public string TransactionID { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// Only asks for a currency conversion offer; the offer itself comes back in the payment
        /// attributes.
        /// </summary>
        public bool EnableDynamicCurrency { get; set; }

        /// <summary>
        /// Indicates if the card information should be saved for later use
        /// </summary>
        public bool CardOnFile { get; set; }

        public bool ThreeDSecureEnabled { get; set; }

        public bool FraudCheckEnabled { get; set; }

        /// <summary>
        /// Initial Only - Indicates the build would only be saved for future invocations
        /// </summary>
        public bool IsAuthorization { get; set; }

        /// <summary>
        /// Non-Integrated only - Used by the external customer to reference an invoice NO, call the GovService
        /// </summary>
        public string InvoiceNo { get; set; }

        /// <summary>
        /// Number of communication retries to Freeway
        /// </summary>
        public int RetryCount { get; set; }
    }

    /// <summary>
    /// Result of opening a session. SessionKey and ContextID are needed later to submit against the
    /// same session.
    /// </summary>
    public class HPCInitOutput : FPOutputBase
    {
        /// <summary>
        /// Freeway return's the Session Key. This is required info to display freeway on client browser
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// Freeway's unique id for a HPC session
        /// </summary>
        public string ContextID { get; set; }

        /// <summary>
        /// HTML-encoded data that is required to display freeway on client browser. This is not used in ReactJS based implmentaion
        /// </summary>
        public string HtmlFrameControl { get; set; }

        /// <summary>
        /// Pos Information for the building that is generating the Sale
        ///
        /// </summary>
        public string PosSyncId { get; set; }
    }
}
