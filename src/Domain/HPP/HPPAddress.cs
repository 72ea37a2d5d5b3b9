/*
 * Holds one postal address with every field optional; the HPP request and capture types reuse it
 * for billing, ship-from and ship-to addresses.
 */
namespace GALDELOR.FreedomPay.Domain.HPP
{
    public class HPPAddress
    {
        public string? City { get; set; }
        public string? CountryCode { get; set; }
        public string? Name { get; set; }
        public string? PostalCode { get; set; }
        public string? State { get; set; }
        public string? Street1 { get; set; }
        public string? Street2 { get; set; }
    }
}
