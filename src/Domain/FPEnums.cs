/*
 * Maps payment codes to the text XmlSerializer reads and writes through XmlEnum, so enum members
 * stand in for the short strings in the XML. Enums without XmlEnum, such as TokenSaleTypes and
 * ServiceTypes, serialize under their member names.
 */
using System;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain
{
    [Serializable]
    public enum CommerceIndicators
    {
        /// <summary>
        /// None is member 0, so an unset CommerceIndicators property defaults to it.
        /// </summary>
        [XmlEnum(null)]
        None,
        [XmlEnum("moto")]
        MailOrderOrTelephoneOrder,
        [XmlEnum("reauthorize")]
        Reauthorize,
        [XmlEnum("recurring")]
        Recurring,
        [XmlEnum("internet")]
        Internet,
        [XmlEnum("retail")]
        Retail,
        [XmlEnum("loyaltyadj")]
        Loyaltyadj,
        [XmlEnum("DelayedCharges")]
        DelayedCharges,
        /// <summary>
        /// unscheduled example: continuous membership with a gym
        /// </summary>
        [XmlEnum("unscheduled")]
        Unscheduled,
        [XmlEnum("NoShow")]
        NoShow,
    }

    [Serializable]
    public enum YesOrNo
    {
        [XmlEnum(null)]
        None,
        [XmlEnum("Y")]
        Yes,
        [XmlEnum("N")]
        No
    }

    [Serializable]
    public enum SaleCodes
    {
        /// <summary>
        /// SaleCodes has no None member, so an unset value is Sale and serializes as "S".
        /// </summary>
        [XmlEnum("S")]
        Sale,
        [XmlEnum("R")]
        Return,
        [XmlEnum("L")]
        LeaseOrRental,
    }

    public enum TokenSaleTypes
    {
        Normal,
        Installment,
        InitialRecurring,
        Recurring,
        NoShow,
        DelayedCharge,
        Unscheduled,
        Capture,
    }

    public enum ServiceTypes
    {
        Freeway,
        POS,
        HPC,
        HPP
    }
}
