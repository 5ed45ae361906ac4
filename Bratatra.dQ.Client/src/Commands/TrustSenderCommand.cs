/*
 * Adds the selected message's sender to the user's trusted senders on the quarantine server. The
 * constructor sets the label, the icon and the texts for success, duplicate, quota and error
 * outcomes. ShouldExecute requires a selected item, and OnExec then reads the sender address and
 * returns the server's ServerResponse to ModusCommandBase.
 */
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.Properties;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.Commands
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class TrustSenderCommand : ModusCommandBase
    {
        #region Methods | Constructors

        public TrustSenderCommand()
        {
            _icon = CommandImages.TrustSender;
            _labelText = Resources.CaptionTrustSender;
            _tooltip = Resources.TooltipTrustSender;
            _messageSuccess = "The address was successfully added to your trusted list";
            _messageAlreadyInList = "The sender's address is already on the trusted list";
            _messageQuotaExceeded = "You have reached the maximum number of trusted senders allowed";
            _messageError = "An error occurred while adding to trusted senders, please try again later";

            if (ClientManager.IsSpamReporterCloud)
            {
                // Only cloud mode marks the command asynchronous; otherwise the base default
                // stays.
                _isAsynchronous = true;
            }
            EnableType |= EnableType.CategoryAllowed;
        }

        #region Overrides

        protected override bool ShouldExecute()
        {
            // OnExec dereferences SelectedMailItem, so a missing selection stops execution here.
            if (!base.ShouldExecute() || SelectedMailItem == null)
            {
                return false;
            }
            return true;
        }

        protected override ServerResponse OnExec(IModusQuarantine pClient)
        {
            var senderAddress = SelectedMailItem.GetSenderAddress();
            // An empty sender address returns ErrorInvalidOperation without contacting the server.
            if (string.Empty == senderAddress)
            {
                LogManager.This.PostError(LogCategoryType.Command, "Cannot retrieve sender email address. Unsupported origin.");
                return ServerResponse.ErrorInvalidOperation;
            }
            LogManager.This.PostDebug(LogCategoryType.Command, string.Format("{0}: {1}", _captionError, senderAddress));

            // The token and user name come from the _credentials held by the base class.
            return pClient.addToTrustedSenders(_credentials.Token, _credentials.UserName, senderAddress);
        }
        #endregion

        #endregion
    }
}
