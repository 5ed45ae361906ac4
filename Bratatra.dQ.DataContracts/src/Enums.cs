using System.Reflection;
using System.Runtime.Serialization;

namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Possible responses from the dQ server.
    /// </summary>
    public enum ServerResponse
    {
        /// <summary>
        /// Unknown response.
        /// </summary>
        Unknown,
        /// <summary>
        /// Request successful.
        /// </summary>
        Success,
        /// <summary>
        /// Request failed.
        /// </summary>
        Failure,
        /// <summary>
        /// Email address was already in the list.
        /// </summary>
        AlreadyInList,
        /// <summary>
        /// Available space quota for user was exceeded.
        /// </summary>
        QuotaExceeded,

        /// <summary>
        /// The body of a message could not be had; produced by the client only.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// The operation is not allowed for the message; produced by the client only.
        /// </summary>
        ErrorInvalidOperation,

        /// <summary>
        /// The web quarantine could not be reached; produced by the client only.
        /// </summary>
        Error432
    }

    /// <summary>
    /// Specifies a server's properties that can be retrieved by the client.
    /// </summary>
    public enum ServerProperty
    {
        /// <summary>
        /// Server response was malformed.
        /// </summary>
        Unknown,
        /// <summary>
        /// Gets the customer ID.
        /// </summary>
        CustomerId,
        /// <summary>
        /// Determines whether the server is alive.
        /// </summary>
        IsAlive,
        /// <summary>
        /// Gets the server's version.
        /// </summary>
        ServerVersion,
        /// <summary>
        /// Determines whether release and report is enabled on the server.
        /// </summary>
        IsReleaseAndReportEnabled,
        /// <summary>
        /// Determines whether report spam is enabled on the server.
        /// </summary>
        IsReportSpamEnabled,

        /// <summary>
        /// Whether the client is licensed.
        /// </summary>
        License
    }

    /// <summary>
    /// Defines the different spam confidence levels.
    /// </summary>
    [DataContract]
    public enum SpamConfidenceLevel
    {
        /// <summary>
        /// Policy management.
        /// </summary>
        [EnumMember]
        POLICY_MANAGEMENT = -1,

        /// <summary>
        /// Declaration order does not follow numeric order: EXTREME is 3, STRONG 2 and NORMAL 1, so
        /// comparisons must use the numeric values.
        /// </summary>
        [EnumMember]
        DANGEROUS = 0,

        /// <summary>
        /// The numeric values travel inside this data contract, so changing any of them breaks
        /// agreement between client and server.
        /// </summary>
        [EnumMember]
        SCAN_EXTREME = 3,

        [EnumMember]
        SCAN_STRONG = 2,

        [EnumMember]
        SCAN_NORMAL = 1,

        /// <summary>
        /// The confidence that a quarantined mail is spam, as the client shows it.
        /// </summary>
        [EnumMember]
        NotApplicable = 4,

        [EnumMember]
        VeryLow = 5,

        [EnumMember]
        Low = 6,

        [EnumMember]
        High = 7,

        [EnumMember]
        VeryHigh = 8
    }

    /// <summary>
    /// Specifies the supported version of the application.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum VersionType
    {
        /// <summary>
        /// GetVersion returns Unknown for any version prefix it does not recognise.
        /// </summary>
        Unknown,
        /// <summary>
        /// New members should be added at the end so existing numeric values stay the same.
        /// </summary>
        Outlook2003,
        Outlook2007,
        Outlook2010,
        Outlook2013,
        Outlook2016,
    }
}
