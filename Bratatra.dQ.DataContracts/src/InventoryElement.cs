/*
 * Data contract for one client installation's report, serialized by WCF's DataContractSerializer:
 * its IP address, operating system, Outlook and DqVersion strings, the user's e-mail and the last
 * connection time.
 */
using System;
using System.Runtime.Serialization;

namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// What a client installation reports about itself and its user.
    /// </summary>
    [DataContract]
    public class InventoryElement
    {
        [DataMember]
        public string ClientIp { get; set; }

        [DataMember]
        public string DqVersion { get; set; }

        [DataMember]
        public DateTime LastConnectedDate { get; set; }

        [DataMember]
        public string OperatingSystem { get; set; }

        [DataMember]
        public string OutlookVersion { get; set; }

        [DataMember]
        public string UserEmail { get; set; }
    }
}
