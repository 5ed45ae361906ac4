namespace Bratatra.dQ.Client.Commands
{
    using System;
    using System.IO;
    using System.Reflection;
    using Microsoft.Office.Interop.Outlook;
    using MicrosoftClass = Microsoft.Office.Interop.Outlook;
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.dQ.DataContracts;
    using Bratatra.Framework.Core.Log.Interface;
    using MsoMailItemExtension = Bratatra.dQ.Client.Extensions.MailItemExtension;

    /// <summary>
    /// Utility command which retrieves the body and attachment for a message in the quarantine if it is not already retrieved.
    /// </summary>
    internal class GetEmailBodyCommand : ModusCommandBase
    {
        /// <summary>
        /// Obviously, indicates if the command is currently retrieving the message body.
        /// </summary>
        private bool _isRetrievingBody;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetEmailBodyCommand"/> class.
        /// </summary>
        public GetEmailBodyCommand()
        {
            // Adds InQTFolder so the fetch only runs while a quarantine folder is shown.
            this.EnableType |= EnableType.InQTFolder;

            // the command must be launched when mail selection is changed
            this.TriggerType |= TriggerType.SelectionChanged;
            // Runs off the UI thread because it is triggered on every selection change.
            this._isAsynchronous = true;
            this._messageError = "An error occurred while getting the body";
        }

        /// <summary>
        /// Executes the command only when initial conditions are respected.
        /// </summary>
        /// <returns>True if the initial conditions are respected. False otherwise.</returns>
        protected override bool ShouldExecute()
        {
            // No fetch while the folder is being deleted or when nothing single is selected.
            if (!base.ShouldExecute() || (this.SelectedMailItem == null) || (ClientManager.This.QtFolder.IsDeleting))
            {
                return false;
            }

            // Items already marked as retrieved are skipped, so each body is downloaded once.
            return !MsoMailItemExtension.IsBodyRetrieved(this.SelectedMailItem);
        }

        /// <summary>
        /// Retrieves the body and set the appropriate field in every properties.
        /// </summary>
        /// <param name="pClient">The client.</param>
        /// <returns>
        /// Server response for the GetEmailBodyCommand
        /// </returns>
        protected override ServerResponse OnExec(ModusQuarantine.IModusQuarantine pClient)
        {
            // A second trigger while a fetch is in progress returns NotAvailable instead of
            // fetching the same body twice.
            if (this._isRetrievingBody)
            {
                return ServerResponse.NotAvailable;
            }

            try
            {
                this._isRetrievingBody = true;

                string modusId = MsoMailItemExtension.GetModusId(this.SelectedMailItem);

                LogManager.This.PostDebug(LogCategoryType.Command, string.Format("{0} with ModusId: {1}", this._captionError, modusId));

                // Items without a ModusId are not quarantine entries; Success is returned and
                // nothing is marked as retrieved.
                if (string.IsNullOrWhiteSpace(modusId))
                {
                    return ServerResponse.Success;
                }

                EmailContentDescription description = pClient.GetBodyForMessageId(this._credentials.Token, this._credentials.UserName, modusId);

                // Body and attachment list are written before the retrieved flag, so a failure in
                // either leaves the item to be fetched again.
                this.HandleEmailBody(this.SelectedMailItem, description);
                this.HandleEmailAttachements(this.SelectedMailItem, description);
                MsoMailItemExtension.SetBodyRetrieved(this.SelectedMailItem);

                // Saving persists the body, the attachment and the flag on the Outlook item.
                this.SelectedMailItem.Save();

                this._isRetrievingBody = false;

                return ServerResponse.Success;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Clears the guard on every exit path, including the early return and exceptions.
                this._isRetrievingBody = false;
            }
        }

        /// <summary>
        /// Handles the email body.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <param name="pDescription">The description.</param>
        private void HandleEmailBody(MicrosoftClass.MailItem pMailItem, EmailContentDescription pDescription)
        {
            // Any format other than HTML is written as plain text.
            pMailItem.BodyFormat = pDescription.BodyFormat == DataContracts.BodyFormat.HTML ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain;

            // handling HTML or plain text body
            if (pMailItem.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                pMailItem.HTMLBody = pDescription.Body;
            }
            else
            {
                pMailItem.Body = pDescription.Body;
            }
        }

        /// <summary>
        /// Handles the email attachements.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <param name="pDescription">The description.</param>
        private void HandleEmailAttachements(MicrosoftClass.MailItem pMailItem, EmailContentDescription pDescription)
        {
            // When the attachment list is null, no attachment page is added.
            if (pDescription.Attachements != null)
            {
                // attachment report
                string name = Properties.Resources.AttachmentListViewClick + ".htm";
                // The rendered list replaces the placeholder in the page template.
                string page = Properties.Resources.AttachmentListPage.Replace("<%%attachments%%>", AttachmentView.AttachmentView.createAttachmentViewWithAttachments(pDescription.Attachements).render());
                this.AddAttachmentToMail(pMailItem, name, page);
            }
        }

        /// <summary>
        /// Adds the attachment to the mail.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <param name="pAttachmentName">Name of the attachment.</param>
        /// <param name="pContent">Content of the attachment</param>
        private void AddAttachmentToMail(MailItem pMailItem, string pAttachmentName, string pContent)
        {
            if (pMailItem == null || pAttachmentName == null)
            {
                return;
            }

            string tempFileName = string.Empty;

            try
            {
                // A fixed name in the temp folder; the file is rewritten and removed on each call.
                tempFileName = Path.GetTempPath() + pAttachmentName;

                using (StreamWriter writeFile = new StreamWriter(tempFileName, false))
                {
                    if (!string.IsNullOrEmpty(pContent))
                    {
                        writeFile.Write(pContent);
                    }
                }

                // olByValue copies the file content into the message, which is why the temp file
                // can be deleted afterwards.
                pMailItem.Attachments.Add(tempFileName, OlAttachmentType.olByValue, Missing.Value, Missing.Value);
            }
            catch
            {
                // no need for logging in case of problem adding the attachment to the email. Other part of the code will log that.
                throw;
            }
            finally
            {
                // Deletion runs even if writing or attaching failed.
                if (!string.IsNullOrEmpty(tempFileName))
                {
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch
                    {
                        // no need for logging in case of problem deleting the attachment, this is a temp folder.
                    }
                }
            }
        }
    }
}
