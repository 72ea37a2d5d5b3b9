/*
 * Names POS request, sale, transaction and tax-status kinds; XmlEnum fixes the wire text for
 * POSRequestTypes and TaxStatusList, while POSSaleTypes and POSTransactionTypes use member names.
 */
using System;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.POS
{
    public enum POSRequestTypes
    {
        /// <summary>
        /// Authorization serializes as "Auth", not its member name, so renaming the member leaves
        /// the XML unchanged.
        /// </summary>
        [XmlEnum("Auth")]
        Authorization,
        [XmlEnum("Capture")]
        Capture,
        [XmlEnum("Sale")]
        Sale,
        [XmlEnum("Refund")]
        Refund,
        [XmlEnum("Void")]
        Void,
        [XmlEnum("Cancel")]
        Cancel,
        [XmlEnum("RefreshToken")]
        RefreshToken,
        [XmlEnum("EodSettlement")]
        EodSettlement,
        [XmlEnum("GetReplayStatus")]
        GetReplayStatus,
        [XmlEnum("GoOffline")]
        GoOffline,
        [XmlEnum("GoOnline")]
        GoOnline,
        [XmlEnum("DelayedCharges")]
        DelayedCharges
    }

    public enum POSSaleTypes
    {
        Normal,
        Installment,
        InitialRecurring
    }

    public enum POSTransactionTypes
    {
        CardPresent,
        Keyed,
        ForcedKey,
        Moto,
        CardNotPresent,
        Token,
        GatewayTransactionID
    }

    public enum TaxStatusList
    {
        /// <summary>
        /// Included is member 0 and the default, so an unset tax status serializes as "Y".
        /// </summary>
        [XmlEnum("Y")]
        Included,
        [XmlEnum("N")]
        NotIncluded
    }
}
