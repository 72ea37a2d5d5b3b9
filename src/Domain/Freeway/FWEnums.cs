/*
 * Defines Freeway request codes whose members carry explicit numbers for casts and storage, while
 * XmlEnum fixes the text XmlSerializer exchanges. Changing a number leaves the XML unchanged, but
 * changing an XmlEnum string does not, and XML text that matches no member fails to deserialize.
 */
using System;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.Freeway
{
    [Serializable]
    public enum FWAuthTypes
    {
        /// <summary>
        /// None is 0, so a default or unset FWAuthTypes value is None rather than any auth code.
        /// </summary>
        [XmlEnum(null)]
        None    = 0,
        [XmlEnum("verbal")]
        Verbal = 1,
        [XmlEnum("forced")]
        Forced = 2,
        [XmlEnum("adjustment")]
        Adjustment = 3,
        [XmlEnum("link")]
        Link = 4,
        [XmlEnum("reauth")]
        Reauth = 5,
        [XmlEnum("offline")]
        Offline=6,
    }

    [Serializable]
    public enum FWIndustryDataTypes
    {
        [XmlEnum(null)]
        None = 0,
        [XmlEnum("hotel")]
        Hotel = 1,
        [XmlEnum("autorental")]
        Autorental = 2,
        [XmlEnum("healthcare")]
        Healthcare = 3,
        [XmlEnum("restaurant")]
        Restaurant = 4,
    }

    [Serializable]
    public enum FWTransTypes
    {
        [XmlEnum(null)]
        None = 0,
        [XmlEnum("purchase")]
        Purchase = 1,
        [XmlEnum("verify")]
        Verify = 2,
    }

    public enum FWCofIndicators
    {
        [XmlEnum(null)]
        None = 0,
        [XmlEnum("S")]
        Stored = 1,
        [XmlEnum("U")]
        Use = 2,
    }
}
