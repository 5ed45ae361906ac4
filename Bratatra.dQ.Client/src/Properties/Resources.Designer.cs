namespace Bratatra.dQ.Client.Properties {
    
    
    /// <summary>
    /// The add-in's localizable texts.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Bratatra.dQ.Client.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all resource lookups.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// The text of AttachmentEmptyFileName.
        /// </summary>
        internal static string AttachmentEmptyFileName {
            get {
                return ResourceManager.GetString("AttachmentEmptyFileName", resourceCulture);
            }
        }

        /// <summary>
        /// The text of AttachmentListPage.
        /// </summary>
        internal static string AttachmentListPage {
            get {
                return ResourceManager.GetString("AttachmentListPage", resourceCulture);
            }
        }

        /// <summary>
        /// The text of AttachmentListViewClick.
        /// </summary>
        internal static string AttachmentListViewClick {
            get {
                return ResourceManager.GetString("AttachmentListViewClick", resourceCulture);
            }
        }

        /// <summary>
        /// The text of AuthenticateBalloonText.
        /// </summary>
        internal static string AuthenticateBalloonText {
            get {
                return ResourceManager.GetString("AuthenticateBalloonText", resourceCulture);
            }
        }

        /// <summary>
        /// The text of AuthenticateTitle.
        /// </summary>
        internal static string AuthenticateTitle {
            get {
                return ResourceManager.GetString("AuthenticateTitle", resourceCulture);
            }
        }

        /// <summary>
        /// The text of BodyUnsafeContent.
        /// </summary>
        internal static string BodyUnsafeContent {
            get {
                return ResourceManager.GetString("BodyUnsafeContent", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionBlockSender.
        /// </summary>
        internal static string CaptionBlockSender {
            get {
                return ResourceManager.GetString("CaptionBlockSender", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionConfigure.
        /// </summary>
        internal static string CaptionConfigure {
            get {
                return ResourceManager.GetString("CaptionConfigure", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionEmpty.
        /// </summary>
        internal static string CaptionEmpty {
            get {
                return ResourceManager.GetString("CaptionEmpty", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionReleaseOnly.
        /// </summary>
        internal static string CaptionReleaseOnly {
            get {
                return ResourceManager.GetString("CaptionReleaseOnly", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionReleaseReport.
        /// </summary>
        internal static string CaptionReleaseReport {
            get {
                return ResourceManager.GetString("CaptionReleaseReport", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionReleaseTrust.
        /// </summary>
        internal static string CaptionReleaseTrust {
            get {
                return ResourceManager.GetString("CaptionReleaseTrust", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionReportSpam.
        /// </summary>
        internal static string CaptionReportSpam {
            get {
                return ResourceManager.GetString("CaptionReportSpam", resourceCulture);
            }
        }

        /// <summary>
        /// The text of CaptionTrustSender.
        /// </summary>
        internal static string CaptionTrustSender {
            get {
                return ResourceManager.GetString("CaptionTrustSender", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ColumnConfidenceLevel.
        /// </summary>
        internal static string ColumnConfidenceLevel {
            get {
                return ResourceManager.GetString("ColumnConfidenceLevel", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ColumnType.
        /// </summary>
        internal static string ColumnType {
            get {
                return ResourceManager.GetString("ColumnType", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ErrorConnection.
        /// </summary>
        internal static string ErrorConnection {
            get {
                return ResourceManager.GetString("ErrorConnection", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ErrorQuarantineUnavailable.
        /// </summary>
        internal static string ErrorQuarantineUnavailable {
            get {
                return ResourceManager.GetString("ErrorQuarantineUnavailable", resourceCulture);
            }
        }

        /// <summary>
        /// The text of MaximumSelection.
        /// </summary>
        internal static string MaximumSelection {
            get {
                return ResourceManager.GetString("MaximumSelection", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ReplaceDefaultEmailAddress.
        /// </summary>
        internal static string ReplaceDefaultEmailAddress {
            get {
                return ResourceManager.GetString("ReplaceDefaultEmailAddress", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ReplaceHomePageRoot.
        /// </summary>
        internal static string ReplaceHomePageRoot {
            get {
                return ResourceManager.GetString("ReplaceHomePageRoot", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ReplaceHomePageVersions.
        /// </summary>
        internal static string ReplaceHomePageVersions {
            get {
                return ResourceManager.GetString("ReplaceHomePageVersions", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ReplaceMaximumSelection.
        /// </summary>
        internal static string ReplaceMaximumSelection {
            get {
                return ResourceManager.GetString("ReplaceMaximumSelection", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ReplaceProduct.
        /// </summary>
        internal static string ReplaceProduct {
            get {
                return ResourceManager.GetString("ReplaceProduct", resourceCulture);
            }
        }

        /// <summary>
        /// The text of ReplaceServerIPAddress.
        /// </summary>
        internal static string ReplaceServerIPAddress {
            get {
                return ResourceManager.GetString("ReplaceServerIPAddress", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamCorruptedAttachment.
        /// </summary>
        internal static string SpamCorruptedAttachment {
            get {
                return ResourceManager.GetString("SpamCorruptedAttachment", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamExecutiveSpam.
        /// </summary>
        internal static string SpamExecutiveSpam {
            get {
                return ResourceManager.GetString("SpamExecutiveSpam", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamForbiddenAttachment.
        /// </summary>
        internal static string SpamForbiddenAttachment {
            get {
                return ResourceManager.GetString("SpamForbiddenAttachment", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamMaliciousURL.
        /// </summary>
        internal static string SpamMaliciousURL {
            get {
                return ResourceManager.GetString("SpamMaliciousURL", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamMimeParseError.
        /// </summary>
        internal static string SpamMimeParseError {
            get {
                return ResourceManager.GetString("SpamMimeParseError", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamNone.
        /// </summary>
        internal static string SpamNone {
            get {
                return ResourceManager.GetString("SpamNone", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamPlainSpam.
        /// </summary>
        internal static string SpamPlainSpam {
            get {
                return ResourceManager.GetString("SpamPlainSpam", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamPolicySieve.
        /// </summary>
        internal static string SpamPolicySieve {
            get {
                return ResourceManager.GetString("SpamPolicySieve", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamQuarantineReport.
        /// </summary>
        internal static string SpamQuarantineReport {
            get {
                return ResourceManager.GetString("SpamQuarantineReport", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamSpamBlacklist.
        /// </summary>
        internal static string SpamSpamBlacklist {
            get {
                return ResourceManager.GetString("SpamSpamBlacklist", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamSpamCustom.
        /// </summary>
        internal static string SpamSpamCustom {
            get {
                return ResourceManager.GetString("SpamSpamCustom", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamSpamPhishing.
        /// </summary>
        internal static string SpamSpamPhishing {
            get {
                return ResourceManager.GetString("SpamSpamPhishing", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamSpoofing.
        /// </summary>
        internal static string SpamSpoofing {
            get {
                return ResourceManager.GetString("SpamSpoofing", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamToBeCensored.
        /// </summary>
        internal static string SpamToBeCensored {
            get {
                return ResourceManager.GetString("SpamToBeCensored", resourceCulture);
            }
        }

        /// <summary>
        /// The text of SpamVirus.
        /// </summary>
        internal static string SpamVirus {
            get {
                return ResourceManager.GetString("SpamVirus", resourceCulture);
            }
        }

        /// <summary>
        /// The text of TooltipBlockSender.
        /// </summary>
        internal static string TooltipBlockSender {
            get {
                return ResourceManager.GetString("TooltipBlockSender", resourceCulture);
            }
        }

        /// <summary>
        /// The text of TooltipGoToDqFolder.
        /// </summary>
        internal static string TooltipGoToDqFolder {
            get {
                return ResourceManager.GetString("TooltipGoToDqFolder", resourceCulture);
            }
        }

        /// <summary>
        /// The text of TooltipGoToWebQt.
        /// </summary>
        internal static string TooltipGoToWebQt {
            get {
                return ResourceManager.GetString("TooltipGoToWebQt", resourceCulture);
            }
        }

        /// <summary>
        /// The text of TooltipReleaseReport.
        /// </summary>
        internal static string TooltipReleaseReport {
            get {
                return ResourceManager.GetString("TooltipReleaseReport", resourceCulture);
            }
        }

        /// <summary>
        /// The text of TooltipReportSpam.
        /// </summary>
        internal static string TooltipReportSpam {
            get {
                return ResourceManager.GetString("TooltipReportSpam", resourceCulture);
            }
        }

        /// <summary>
        /// The text of TooltipTrustSender.
        /// </summary>
        internal static string TooltipTrustSender {
            get {
                return ResourceManager.GetString("TooltipTrustSender", resourceCulture);
            }
        }
    }
}
