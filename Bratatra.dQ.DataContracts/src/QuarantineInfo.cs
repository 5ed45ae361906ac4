using System.Runtime.Serialization;

namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Contains info about the quarantine of one user.
    /// </summary>
    [DataContract]
    public class QuarantineInfo
    {
        #region Constructor

        public QuarantineInfo()
        {
            // Every member is IsRequired, so these defaults ensure an empty quarantine still
            // serializes with a count of zero, an empty ID and the minimum date.
            MessageCount = 0;
            NewestMessageId = string.Empty;
            NewestMessageReceivedTime = System.DateTime.MinValue;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the number of messages in the quarantine.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        public int MessageCount
        {
            // The count is a signed int, so nothing here stops a negative value.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the ID of the newest message in the quarantine.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public string NewestMessageId
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the time the newest message was received in the quarantine.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public System.DateTime NewestMessageReceivedTime
        {
            get;
            set;
        }

        #endregion
    }
}
