/*
 * Names the integer category codes; only Unknown has an explicit value, so every later member is
 * one more than the member above it.
 */
namespace Bratatra.Redemption
{
    /// <summary>
    /// The category of a quarantined mail; each value is the code the quarantine server sends.
    /// </summary>
    public enum SpamCategoryType
    {
        /// <summary>
        /// Unknown = 0 is also what default(SpamCategoryType) gives, so an unset category reads as
        /// Unknown.
        /// </summary>
        Unknown = 0,
        None,
        CleanPass,
        AdvancedEmailFiltering,
        BouncedEmails,
        ForbiddenMails,
        Phishing,
        AttachmentError,
        CorruptedAttachment,
        ForbiddenAttachment,
        MimeParseError,
        PolicySieve,
        QuarantineReport,
        PlainSpam,
        HighJunkMail,
        SpamHighestScore,
        SpamDynamicProfile,
        SpamSameSerial,
        SpamHighScore,
        SpamSameIpSerial,
        SpamMediumScore,
        SpamLowScore,
        SpamPolicy,
        SpamBadCorrelation,
        SpamMime,
        ForbiddenMimeTypeChecker,
        SpamBlacklist,
        CustomRule,
        SpamPhishing,
        SpamPhishingReclassified,
        SpamPhishingWarning,
        SpamSpoofedSender,
        SpamSpoofedRecipient,
        SpamSmtpVerificationError,
        SpamMaliciousUrl,
        ToBeCensored,
        Virus,
        /// <summary>
        /// Inserting or reordering members shifts every later code: as listed, Virus is 36 and
        /// ExecutiveSpam is 37.
        /// </summary>
        ExecutiveSpam
    }
}
