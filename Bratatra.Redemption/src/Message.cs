using System;

namespace Bratatra.Redemption
{
    /// <summary>
    /// A quarantined message as it is put into the quarantine folder.
    /// </summary>
    public class Message
    {
        public string MessageId { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int Category { get; set; }
        public int ConfidenceLevel { get; set; }
        public DateTime ReceivedTime { get; set; }
    }
}
