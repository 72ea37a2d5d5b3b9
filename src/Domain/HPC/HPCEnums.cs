/*
 * Lists HPC payment and request kinds and transaction outcomes, plus SCA exemptions as a flags
 * enum; none carry XML mappings, so they serialize under member names.
 */
using System;

namespace GALDELOR.FreedomPay.Domain.HPC
{
    public enum HPCPaymentTypes
    {
        Card,
        CardOnFile,
        ApplePay,
        GooglePay,
        GiftCard,
        PayPal,
        PayByBank,
        PrivateLabelCard
    }

    public enum HPCRequestTypes
    {
        CardPayment,
        CardPaymentTokenization,
        TokenPayment,
        Tokenization,
        ApplePayPayment,
        GooglePayPayment,
        GiftCardPayment,
        PayPalPayment,
        PayByBankPayment,
        RewardCardPayment,
        PrivateLabelCardPayment,
    }

    public enum FPTransactionStatus
    {
        Approved,
        Declined,
        Cancelled,
        Error
    }

    /// <summary>
    /// Values are distinct bits so exemptions combine: LowValue | TrustedMerchant is 0x05, and
    /// HasFlag(TrustedMerchant) on it is true, while None means no exemption.
    /// </summary>
    [Flags]
    public enum SCAExemptions
    {
        None = 0x00,
        LowValue = 0x01,
        TransactionRiskAnalysis = 0x02,
        TrustedMerchant = 0x04,
        SecureCorporatePayment = 0x08,
        DelegatedAuthentication = 0x10
    }
}
