namespace Bratatra.dQ.Client.Commands
{
    using Bratatra.dQ.Client.ModusQuarantine;
    using MsoMailItemExtension = Bratatra.dQ.Client.Extensions.MailItemExtension;

    /// <summary>
    /// Releases the message from quarantine so it is delivered to the recipient's mailbox.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class ReleaseCommand : ReleaseCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReleaseCommand"/> class.
        /// </summary>
        public ReleaseCommand()
        {
            // All behaviour comes from the base; this only picks the plain release option.
            this.SetAsReleaseOnly();
        }
    }
}
