using System;
using System.Runtime.Serialization;

namespace Bratatra.dQ.Client.ModusQuarantine
{
    /// <summary>
    /// The header of a quarantined mail, as the server lists it.
    /// </summary>
    [DataContract(Name = "QuarantineMail", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
    public class QuarantineMail
    {
        [DataMember]
        public string MessageId { get; set; }

        /// <summary>
        /// The category code (a SpamCategoryType value).
        /// </summary>
        [DataMember]
        public int Category { get; set; }

        /// <summary>
        /// The confidence code (a SpamConfidenceLevel value).
        /// </summary>
        [DataMember]
        public int ConfidenceLevel { get; set; }

        [DataMember]
        public string From { get; set; }

        [DataMember]
        public string To { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public DateTime ReceivedTime { get; set; }
    }
}
