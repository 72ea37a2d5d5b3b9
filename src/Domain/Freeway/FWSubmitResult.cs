/*
 * Reply model that XmlSerializer fills from a SubmitResult document. It holds the top-level
 * decision, reason code and request identifiers, plus one reply block per service that ran. Any
 * block or array missing from the XML stays null, so callers must check it before reading it.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace GALDELOR.FreedomPay.Domain.Freeway
{
    [XmlRootAttribute("SubmitResult")]
    public class FWSubmitResult
    {
        /// <summary>
        /// Decision and ReasonCode remain raw strings; no mapping to meaning is done in this class.
        /// </summary>
        [XmlElement("decision")]
        public string Decision { get; set; }
        [XmlElement("reasonCode")]
        public string ReasonCode { get; set; }
        [XmlElement("requestID")]
        public string RequestID { get; set; }
        [XmlElement("requestToken")]
        public string RequestToken { get; set; }

        [XmlElement("merchantReferenceCode")]
        public string MerchantReferenceCode { get; set; }

        [XmlElement("ccAuthReply")]
        public FWAuthReplyInfo AuthReply { get; set; }

        [XmlElement("ccCaptureReply")]
        public FWCaptureReplyInfo CaptureReply { get; set; }

        [XmlElement("ccCreditReply")]
        public FWCreditReplyInfo CreditReply { get; set; }

        [XmlElement("ccVoidReply")]
        public FWVoidReplyInfo VoidReply { get; set; }

        [XmlElement("ccFollowupReply")]
        public FWFollowupReplyInfo FollowupReply { get; set; }

        [XmlElement("dccReply")]
        public FWDccReplyInfo DccReply { get; set; }

        [XmlElement("eodReply")]
        public FWDccReplyInfo FWEodReply { get; set; }

        [XmlElement("receiptData")]
        public FWReceiptDataInfo ReceiptData { get; set; }

        [XmlElement("tokenInformation")]
        public FWTokenInfo TokenInformation { get; set; }

        /// <summary>
        /// Without XmlArrayItem, each entry inside missingFields is read from a child element named
        /// string; a missing wrapper leaves the array null.
        /// </summary>
        [XmlArray("missingFields")]
        public string[] MissingFields { get; set; }

        /// <summary>
        /// Same reading rule as MissingFields: an invalidFields wrapper with no children gives an
        /// empty array, and no wrapper at all gives null.
        /// </summary>
        [XmlArray("invalidFields")]
        public string[] InvalidFields { get; set; }
    }
}
