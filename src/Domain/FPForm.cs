/*
 * Plain data holders for a postal address and an order line item, with no validation or behavior.
 */
namespace GALDELOR.FreedomPay.Domain
{
    public class FPAddressInfo
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }

        public string City { get; set; }
        public string State { get; set; }

        public string CountryCode { get; set; }

        public string PostalCode { get; set; }
    }

    public class FPItem
    {
        /// <summary>
        /// Item ID
        /// </summary>
        public string ID { get; set; }
        public string Description { get; set; }
        public int Qty { get; set; }
        /// <summary>
        /// Decimal keeps money exact, and nothing here ties Amount to Qty or TaxAmount.
        /// </summary>
        public decimal TaxAmount { get; set; }
        public decimal Amount { get; set; }
    }    
}
