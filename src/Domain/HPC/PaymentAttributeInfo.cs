using System;

namespace GALDELOR.FreedomPay.Domain.HPC
{
    /// <summary>
    /// Card details collected during the session, together with any conversion and 3-D Secure
    /// results returned for it.
    /// </summary>
    public class PaymentAttributeInfo
    {
        public PaymentAttributeInfo()
        {
            // DateTime.MinValue means no expiry date was parsed; check for it before comparing
            // dates.
            ExpirationDate = DateTime.MinValue;
        }

        public string CardIssuer { get; set; }

        public string MaskedCardNumber { get; set; }

        /// <summary>
        /// Returns null when MaskedCardNumber is null, and throws when it is shorter than six
        /// characters.
        /// </summary>
        public string Bin => MaskedCardNumber?.Substring(0, 6);

        public DateTime ExpirationDate { get; private set; }

        public string PostalCode { get; set; }

        public DccDecisionInfo DccDecision { get; set; }

        public DccRateResponseInfo DccRateResponse { get; set; }

        public ThreeDSAuthenticateResponse ThreeDSAuthenticateResponse { get; set; }

        public ThreeDSAuthenticateResponse1 ThreeDSAuthenticateResponse1 { get; set; }

        public ThreeDSAuthenticateResponse2 ThreeDSAuthenticateResponse2 { get; set; }

        /// <summary>
        /// Parses a "MM/YY" value into the last day of that month. A blank value, a value with no
        /// slash, or a value that cannot be parsed leaves ExpirationDate unchanged.
        /// </summary>
        public void SetExpirationDate(string expirationDate)
        {
            try
            {
                if(!string.IsNullOrWhiteSpace(expirationDate))
                {
                    var data = expirationDate.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

                    if(data.Length > 1)
                    {
                        // The year is taken as two digits in the 2000s, so "07/25" becomes 1 July
                        // 2025. A four-digit year would overflow the DateTime range and be caught
                        // below.
                        var date = new DateTime(2000 + Convert.ToInt32(data[1]), Convert.ToInt32(data[0]), 1);
                        // Moving to the first of the next month and stepping back one day gives
                        // the real month end, including 29 February in leap years. For example,
                        // "02/24" becomes 29 February 2024.
                        date = date.AddMonths(1);
                        ExpirationDate = date.AddDays(-1);
                    }
                }
            }
            catch
            {
            }
        }
    }

    public class DCCInfo
    {
        /// <summary>
        /// Customer Card Bin number if we are able to determine it from the card
        /// 
        /// </summary>
        public string Bin { get; set; }

        /// <summary>
        /// There should be a web services call to check if the card holder is eligible for DCC, otherwise customers card will definitely get charged in USD
        /// 
        /// </summary>
        public string Enabled { get; set; }

        /// <summary>
        /// Exchange Rate for the day.
        /// 
        /// </summary>
        public string ExchangeRate { get; set; }

        /// <summary>
        /// Amount that would be charged in Foreign Currency
        /// 
        /// </summary>
        public string ForeignAmount { get; set; }

        /// <summary>
        /// Foreign Currency in Alphanumeric 3 letter code. e.g. MYR, EUR, AED
        /// 
        /// </summary>
        public string ForeignCurrency { get; set; }
    }

    /// <summary>
    /// Records whether the cardholder took the conversion offer, and the foreign amount when they
    /// did.
    /// </summary>
    public class DccDecisionInfo
    {
        /// <summary>
        /// Set to ACCEPTED or REJECTED
        /// 
        /// </summary>
        public string Decision { get; set; }

        /// <summary>
        /// Amount that was charged in Foreign Currency
        /// 
        /// </summary>
        public string ForeignAmount { get; set; }
    }

    /// <summary>
    /// Lower-case names match the JSON fields of the rate reply. Renaming them would stop
    /// Newtonsoft.Json from binding these values.
    /// </summary>
    public class DccRateResponseInfo
    {
        public bool eligible { get; set; }

        /// <summary>
        /// Amount that was charged in Foreign Currency
        /// 
        /// </summary>
        public string convertedAmount { get; set; }

        public string convertedCurrencyCode { get; set; }

        public string margin { get; set; }

        public string originalAmount { get; set; }

        public string originalCurrencyCode { get; set; }

        public string rate { get; set; }

        public string rateSource { get; set; }
    }
}
