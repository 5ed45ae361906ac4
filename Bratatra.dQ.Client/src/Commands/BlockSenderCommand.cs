namespace Bratatra.dQ.Client.Commands
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Outlook;
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.dQ.Client.ModusQuarantine;
    using Bratatra.dQ.DataContracts;
    using Bratatra.Framework.Core.Log.Interface;
    using MsoMailItemExtension = Bratatra.dQ.Client.Extensions.MailItemExtension;

    /// <summary>
    /// Allows user to block sender of a message received in the Microsoft Outlook quarantine folder.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class BlockSenderCommand : ModusCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockSenderCommand"/> class.
        /// </summary>
        public BlockSenderCommand()
        {
            this._icon = CommandImages.BlockSender;
            this._labelText = Properties.Resources.CaptionBlockSender;
            this._tooltip = Properties.Resources.TooltipBlockSender;
            this._messageSuccess = "The address was successfully added to your blocked list";
            this._messageAlreadyInList = "The sender's address is already on the blocked list";
            this._messageQuotaExceeded = "You have reached the maximum number of blocked senders allowed";
            this._messageError = "An error occurred while adding to blocked senders, please try again later";

            // The cloud brand runs the call asynchronously and keeps the default selection rules;
            // the other brands drop XMail and accept multi-selection.
            if (ClientManager.IsSpamReporterCloud)
            {
                this._isAsynchronous = true;
                this.EnableType |= Commands.EnableType.CategoryAllowed;
            }
            else
            {
                // Clears only the XMail flag and leaves the other default enable flags set.
                this.EnableType &= ~Commands.EnableType.XMail;
                this.EnableType |=
                    Commands.EnableType.MultipleSelection |
                    Commands.EnableType.CategoryAllowed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether command should execute.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance should execute; otherwise, <c>false</c>.
        /// </value>
        protected override bool ShouldExecute()
        {
            if (!base.ShouldExecute())
            {
                return false;
            }

            // With no multi-selection list and no single item there is nothing to block.
            if ((this.SelectedMailItems == null) && (SelectedMailItem == null))
            {
                return false;
            }

            // An empty selection list blocks execution even if a single item is set, because
            // OnExec uses the list whenever it is not null.
            if ((this.SelectedMailItems != null) && (this.SelectedMailItems.Count == 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="pClient">The client.</param>
        /// <returns>Server response for the blocking command</returns>
        protected override ServerResponse OnExec(IModusQuarantine pClient)
        {
            // handling multi-selection
            if (this.SelectedMailItems == null)
            {
                // A null list means single selection, so one call is made and its response
                // returned as is.
                return this.BlockSingleSender(pClient, this.SelectedMailItem);
            }

            // Each sender is sent in turn; one failure does not stop the rest of the selection.
            List<ServerResponse> responses = new List<ServerResponse>();
            foreach (MailItem selection in this.SelectedMailItems)
            {
                responses.Add(this.BlockSingleSender(pClient, selection));
            }

            // post treatment: return the first failing response
            SelectedMailItems.Clear();

            // Success and AlreadyInList both count as success, so blocking three senders with
            // responses Success, AlreadyInList, QuotaExceeded returns QuotaExceeded.
            foreach (ServerResponse anyResponse in responses)
            {
                if ((anyResponse == ServerResponse.Success) || (anyResponse == ServerResponse.AlreadyInList))
                {
                    continue;
                }

                return anyResponse;
            }

            // Reached only when every response counted as success, including an empty list.
            return ServerResponse.Success;
        }

        /// <summary>
        /// Blocks the sender of the mail item. This method is supposed to be executed for each mail items which have their sender blocked.
        /// </summary>
        /// <param name="pClient">The client.</param>
        /// <param name="pMailItem">A mail items corresponding to a message whith sender to block.</param>
        /// <returns>An error value depending on the results of the operations.</returns>
        protected ServerResponse BlockSingleSender(IModusQuarantine pClient, MailItem pMailItem)
        {
            string senderAddress = MsoMailItemExtension.GetSenderAddress(pMailItem);

            // An empty address is logged and reported as Success so one unreadable sender does not
            // fail the whole multi-selection.
            if (string.Empty == senderAddress)
            {
                LogManager.This.PostError(LogCategoryType.Command, "Cannot retrieve sender email address. Unsupported origin");
                return ServerResponse.Success;
            }

            LogManager.This.PostDebug(LogCategoryType.Command, string.Format("{0}: {1}", this._captionError, senderAddress));

            // The server answer is passed through unchanged so OnExec can rank it.
            return pClient.addToBlockedSenders(this._credentials.Token, this._credentials.UserName, senderAddress);
        }
    }
}
