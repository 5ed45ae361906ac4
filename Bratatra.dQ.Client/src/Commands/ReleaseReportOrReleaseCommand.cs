/*
 * Shows a single release button whose mode follows the PCI setting from the server. The mode is
 * re-evaluated each time the enabled state is computed. It starts as release-only and switches to
 * release-and-report only when IsReleaseAndReportEnabled is exactly true.
 */
using System.Reflection;

namespace Bratatra.dQ.Client.Commands
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class ReleaseReportOrReleaseCommand : ReleaseCommandBase
    {
        public ReleaseReportOrReleaseCommand()
        {
            EnableType |= EnableType.PciCompliant;
            SetAsReleaseOnly();
        }

        protected override bool ComputeEnabled(PciComplianceManager pPciComplianceManager)
        {
            // null (options not yet fetched) and false both fall back to release-only.
            if (pPciComplianceManager.IsReleaseAndReportEnabled != true)
                SetAsReleaseOnly();
            else
                SetAsReleaseAndReport();

            return base.ComputeEnabled(pPciComplianceManager);
        }
    }
}
