namespace Bratatra.dQ.Client.Commands
{
    using System.Reflection;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Outlook;
    using Bratatra.Framework.Configuration;
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.dQ.Client.ModusQuarantine;
    using MsoMailItemExtension = Bratatra.dQ.Client.Extensions.MailItemExtension;

    /// <summary>
    /// Delivers to the mailbox and add the sender address to the trusted list.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class ReleaseTrustCommand : ReleaseCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReleaseTrustCommand"/> class.
        /// </summary>
        public ReleaseTrustCommand()
        {
            // Trust needs one sender, so XMail is removed and single selection is required.
            this.EnableType &= ~EnableType.XMail;
            this.EnableType |= EnableType.SingleSelection;

            this._icon = CommandImages.TrustSender;
            this._labelText = Properties.Resources.CaptionReleaseTrust;

            // Picks the option that releases the message and trusts its sender.
            this._releaseOption = ModusQuarantine.ReleaseOptions.ReleaseAndTrust;
        }
    }
}
