/*
 * Releases quarantined mails through the service, one per pass of the base execution loop. Each
 * pass takes the single selected item, or the first item of the multi-selection. It removes that
 * item from the list, sends releaseMessage with the chosen ReleaseOptions, and then deletes the
 * local Outlook item. Derived commands pick the mode, icon and texts with SetAsReleaseOnly or
 * SetAsReleaseAndReport.
 */
using Microsoft.Office.Interop.Outlook;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.DataContracts;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.Commands
{
    internal class ReleaseCommandBase : ModusCommandBase
    {
        protected ReleaseOptions _releaseOption;
        /// <summary>
        /// This is the item handled in the current pass, kept so OnPostExec deletes the same item
        /// that was released.
        /// </summary>
        MailItem _currentMailItem;

        public ReleaseCommandBase()
        {
            _messageSuccess = "The message was released successfully and will arrive in your Inbox momentarily";
            _messageAlreadyInList = "Your message has been released, but the sender’s address is already on your trusted list";
            _messageQuotaExceeded = "Your message has been released, but you have reached the maximum number of trusted senders allowed";
            _messageError = "There was an error releasing your message, please try again later";

            // The constructor swaps the base's single-selection requirement for multi-selection,
            // category and quarantine-folder conditions.
            EnableType &= ~EnableType.SingleSelection;
            EnableType |= EnableType.MultipleSelection | EnableType.CategoryAllowed | EnableType.InAnyQTFolder;

            _visibleType |= VisibleType.IsModusMail;
        }

        protected override bool ShouldExecute()
        {
            if (!base.ShouldExecute())
                return false;

            // Execution stops when nothing is selected, or when the multi-selection list has been
            // emptied by earlier passes.
            if (SelectedMailItems == null
                && SelectedMailItem == null)
                return false;

            if (SelectedMailItems != null
                && SelectedMailItems.Count == 0)
                return false;
            return true;
        }


        protected override ServerResponse OnExec(IModusQuarantine pClient)
        {
            var ModusId = GetCurrentModusMailId();
            LogManager.This.PostDebug(LogCategoryType.Command, $"{_captionError} with ModusId: {ModusId}");
            return pClient.releaseMessage(_credentials.Token, _credentials.UserName, ModusId, _releaseOption);
        }

        string GetCurrentModusMailId()
        {
            //After a release command, we delete the item, al we need to do here is get the modus id, and clear the item (so we don't try to release it again, if we have more)
            if (SelectedMailItems == null)
            {
                _currentMailItem = SelectedMailItem;
                return SelectedMailItem.GetModusId();
            }
            else
            {
                _currentMailItem = SelectedMailItems[0];
                var ret = SelectedMailItems[0].GetModusId();
                // Removing the item here is what advances the loop in DoExecute. With three
                // selected mails there are three passes, and the list ends empty so ShouldExecute
                // returns false.
                SelectedMailItems.RemoveAt(0);
                return ret;
            }
        }

        protected override void OnPostExec()
        {
            // This runs only after the release request returned, so a failed request leaves the
            // mail in place.
            _currentMailItem.Delete();
        }

        protected void SetAsReleaseOnly()
        {
            _icon = CommandImages.Release;
            _iconLarge = CommandImages.ReleaseLarge;
            // Release-only uses the same resource for label and tooltip, while release-and-report
            // has a separate tooltip.
            _labelText = Properties.Resources.CaptionReleaseOnly;
            Tooltip = Properties.Resources.CaptionReleaseOnly;
            _releaseOption = ReleaseOptions.ReleaseOnly;
        }
        protected void SetAsReleaseAndReport()
        {
            _icon = CommandImages.ReleaseReport;
            _iconLarge = CommandImages.ReleaseReportLarge;
            _labelText = Properties.Resources.CaptionReleaseReport;
            Tooltip = Properties.Resources.TooltipReleaseReport;
            _releaseOption = ReleaseOptions.ReleaseAndReport;
        }
    }
}
