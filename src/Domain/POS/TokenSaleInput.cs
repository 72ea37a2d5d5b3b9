/*
 * Extends the token sale input with a sale type, installment, items, floor limit and hotel data.
 * POSTokenRefundInput adds only a floor limit, and InstallmentInfo holds two ints, Total and No.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Headers;
using GALDELOR.FreedomPay.Domain.HPC;

namespace GALDELOR.FreedomPay.Domain.POS
{
    public class TokenSaleInput : POSTokenSaleInput
    {
        public TokenSaleInput()
        {
            // A new TokenSaleInput defaults to the Normal sale type.
            SaleType = TokenSaleTypes.Normal;
        }
        public TokenSaleTypes SaleType { get; set; }

        public InstallmentInfo? Installment { get; set; }
        public List<FPItem>? Items { get; set; }
        public decimal FloorLimit { get; set; }
        public HotelDataInfo? HotelData { get; set; }
    }

    /// <summary>
    /// Token Refund
    /// </summary>
    public class POSTokenRefundInput : POSTokenSaleInput
    {
        public decimal FloorLimit { get; set; }
    }

    public class InstallmentInfo
    {
        public int Total { get; set; }
        public int No { get; set; }
    }
}
