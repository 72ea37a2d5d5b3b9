using System;
using System.Collections.Generic;

namespace GALDELOR.FreedomPay.Domain.HPC
{
    /// <summary>
    /// A saved-card token and the time it stops being usable.
    /// </summary>
    public class TokenInformation
    {
        public DateTime ExpiryOn { get; set; }

        public string Token { get; set; }
    }

    /// <summary>
    /// Request to complete a hosted session. The constructor sets three retries, automatic submit
    /// or reversal, 3-D Secure validation and no SCA exemption.
    /// </summary>
    public class HPCSubmitInput
    {
        public HPCSubmitInput()
        {
            RetryCount = 3;
            // With the default of true, submit, reversal and end-of-day run without further calls;
            // set it to false to drive each step by hand.
            AutoSumbitOrReversal = true;
            Validate3ds = true;
            SCAExemption = SCAExemptions.None;
        }

        /// <summary>
        /// This attribute is used only for communication layer. Number of times the communication to Freeway should be retried
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Field <code>AutoSumbitOrReversal</code> can be use defer Submit, Reversal, EOD, TOR functionaly to the external system. 
        /// If this property is not set or not specified, it will always claible these function automatically as soon as Client complete the request.
        /// Otherwise it is manual by explictly call function for each function that is required.
        /// </summary>
        public bool AutoSumbitOrReversal { get; set; }

        /// <summary>
        /// Number of seconds to wait for communcation. This is no logner used.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Access Token that is passed down to Client. It is a unique ID for a payment context between client and freeway. For Offline Queue, it is set automatically by the system
        /// </summary>
        public string PaymentKey { get; set; }

        /// <summary>
        /// Session Key in an existing context. For Offline Queue, it is set automatically by the system
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// Freeway Token Informatiom. For offline Queue, it is set automatically by the system
        /// </summary>
        public TokenInformation TokenInformation { get; set; }

        /// <summary>
        /// Number of times this request has been retired.
        /// </summary>
        public int AttemptNo { get; set; }

        /// <summary>
        /// When <code>CardOnFile</code> property is set to false (or undefinded), it will use a user provided token stored in either FB (IntegrationOs, GaldeLorFe)  or stored in Golf system
        /// otherwise, it can specify whether we want to get a Token and save the card information for later use(for example an existing SEGW Golf).
        /// </summary>
        public HPCPaymentTypes PaymentType { get; set; }

        /// <summary>
        /// Works together with PaymentType to decide which gateway services run for this request.
        /// </summary>
        public HPCRequestTypes RequestType { get; set; }

        /// <summary>
        /// Amount amount that was charged
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Indicate if 3D Secure is required for card processor for this transaction.
        /// Set accordingly based on property <code>CardOnFile</code>. Set <code>true</code> if 3D Secure is required.
        /// </summary>
        public bool ThreeDSecureEnabled { get; set; }

        /// <summary>
        /// Marketplace applications can specify whether to apply strong customer authentication exemptions for cost-effective transactions.
        /// </summary>
        public SCAExemptions SCAExemption { get; set; }

        /// <summary>
        /// If card processor is enabled for 3D Secure, specify if extended validation for 3DS connections should be done
        /// </summary>
        public bool Validate3ds { get; set; }

        /// <summary>
        /// System Generated unique Transaction ID
        /// </summary>
        public string TransactionID { get; set; }

        /// <summary>
        /// Name on the Card. We no longer in exchange of information from click-to-pay data, data should be passed in the Session. We don't need this anymore
        /// </summary>
        public string NameOnCard { get; set; }

        /// <summary>
        /// Pos Sync ID
        /// </summary>
        public string PosSyncId { get; set; }

        /// <summary>
        /// IntOs Call will have PosSyncId set. For XOSFE, ResortCode is set as PosSyncID
        /// </summary>
        public string SellingSystemName { get; set; }

        /// <summary>
        /// Product Version Build. Currently set during the integration POS call
        /// </summary>
        public string SellingSystemVersion { get; set; }

        /// <summary>
        /// Currently set to IntOS. For future integration this can be GALDELOR too
        /// </summary>
        public string SellingMiddlewareName { get; set; }

        /// <summary>
        /// Build Version
        /// </summary>
        public string SellingMiddlewareVersion { get; set; }

        /// <summary>
        /// A default of false means no fraud check is asked for unless the caller sets it.
        /// </summary>
        public bool FraudCheckEnabled { get; set; }

        public CurrencyInfo Currency { get; set; }

        /// <summary>
        /// Non-Integrated Only - Using to reference an Invoice Number in Gov System
        /// </summary>
        public string InvoiceNo { get; set; }

        /// <summary>
        /// PaymentAttributes, for auth contains "CardAttributes", every service can update this attribute. On the execution of each service, it looks up for PaymentAttributeInfo.
        /// </summary>
        public List<FreedomPaymentAttibute> PaymentAttributes { get; set; }

        /// <summary>
        /// Flag to indicates if this request is contain only Authorization. On Submit, this flag to indicates if the submit in fact do an authorization
        /// </summary>
        public bool IsAuthorization { get; set; }

        /// <summary>
        /// Folio to be charger for Hotel Transaction
        /// </summary>
        public HotelDataInfo HotelData { get; set; }

        public PurchaseInfo Purchase { get; set; }

        /// <summary>
        /// List of Item details
        /// </summary>
        public List<ItemInfo> Items { get; set; }

        /// <summary>
        /// Marks the first payment of a recurring series.
        /// </summary>
        public bool InitialRecurring { get; set; }

        /// <summary>
        /// Flag for AVS Enablement
        ///  
        /// </summary>
        public bool EnableAVS { get; set; }

    }

    /// <summary>
    /// One purchased line item. Amount is the line total, not the unit price.
    /// </summary>
    public class ItemInfo
    {
        public ItemInfo()
        {
        }

        public string ID { get; set; }

        public string Description { get; set; }

        public int Qty { get; set; }

        public decimal Amount { get; set; }

        public decimal TaxAmount { get; set; }
    }

    public class HotelDataInfo
    {
        public DateTime CheckinOn { get; set; }

        public DateTime CheckoutOn { get; set; }

        public decimal RoomRate { get; set; }

        public decimal RoomTax { get; set; }

        public string FolioNo { get; set; }
    }

    public class PurchaseInfo
    {
        public decimal TaxTotal { get; set; }

        public decimal Gross { get; set; }
    }

    /// <summary>
    /// Value is an untyped object, so each consumer has to know what type to expect for each Key.
    /// </summary>
    public class FreedomPaymentAttibute
    {
        public string Key { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Holds the ISO 4217 currency code in both letter and numeric form, for example "USD" and
    /// "840".
    /// </summary>
    public class CurrencyInfo
    {
        public string AlphabeticCode { get; set; }

        public string NumericCode { get; set; }
    }
}
