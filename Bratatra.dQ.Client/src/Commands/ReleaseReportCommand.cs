namespace Bratatra.dQ.Client.Commands
{
    using Bratatra.dQ.Client.ModusQuarantine;

    /// <summary>
    /// Releases the message from quarantine so it is delivered to the recipient's mailbox and reports it as ham.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class ReleaseReportCommand : ReleaseCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReleaseReportCommand"/> class.
        /// </summary>
        public ReleaseReportCommand()
        {
            // Adds PciCompliant so the PCI compliance state also gates this command.
            this.EnableType |= EnableType.PciCompliant;

            this.SetAsReleaseAndReport();
        }

        /// <summary>
        /// Computes if the Release and Report button should be activated or not.
        /// </summary>
        /// <param name="pPciComplianceManager">The PCI compliance manager</param>
        /// <returns>A value indicating whether the command should be enabled or not.</returns>
        protected override bool ComputeEnabled(PciComplianceManager pPciComplianceManager)
        {
            // A null setting counts as disabled; the result drives server permission, visibility
            // and enabled state together.
            return this._isServerAllowed = this.Visible = pPciComplianceManager.IsReleaseAndReportEnabled ?? false;
        }
    }
}
