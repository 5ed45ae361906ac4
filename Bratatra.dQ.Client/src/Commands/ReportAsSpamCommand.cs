/*
 * Reports selected Outlook mail as spam by attaching each message to a new mail, sending it to an
 * address chosen once in the constructor, and then moving the original to Deleted Items. DoExecute
 * chooses the single or multiple path, and both end in DoExecuteSingle. That method calls
 * SendMailAsAttachment, which builds a brand-specific body and then uses AttachMail to pick a
 * save-to-disk or direct attachment by Outlook version. For brands other than SpamReporter and the
 * cloud mode, two helpers copy chosen header lines from the reported message into the body. Each
 * message has its own try block, so a failure is logged and the remaining messages are still
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;

using Microsoft.Office.Interop.Outlook;

using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.UI;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Notify.Interface;

using Exception = System.Exception;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Resources = Bratatra.dQ.Client.Properties.Resources;

namespace Bratatra.dQ.Client.Commands
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class ReportAsSpamCommand : DqCommandBase
    {
        // --_--_--_--_--_--_--_--_--_--_--_--_--_--_--_--_--
        #region Members | Contants / Variables

        private readonly String _emailAddress;

        #endregion

        // --_--_--_--_--_--_--_--_--_--_--_--_--_--_--_--_--
        #region Methods | Constructors

        public ReportAsSpamCommand()
        {
            // Flags are OR'ed into whatever the base class already set, so its defaults stay in
            // place.
            EnableType |= EnableType.Licensed | EnableType.MultipleSelection | EnableType.OutAnyQTFolder | EnableType.PciCompliant;
            _visibleType |= VisibleType.IsNotModusMail;

            // ICON
            if (ClientManager.SettingBrand == BrandType.SpamReporter)
            {
                _icon = CommandImages.ReportSpamLarge;
            }
            else
            {
                _icon = CommandImages.ReportSpam;
            }

            // TEXT
            _labelText = Resources.CaptionReportSpam;
            _tooltip = Resources.TooltipReportSpam;

            // EMAIL ADDRESS
            _emailAddress = Branding.Resources.EmailAddressReportAsSpam;
            // The branded resource address is the default. Only the SpamReporter brand or the
            // cloud mode can override it, using the SpamReportTo app setting; a missing key or a
            // blank value keeps the default.
            if (ClientManager.SettingBrand == BrandType.SpamReporter || ClientManager.IsSpamReporterCloud)
            {
                // OpenExeConfiguration with a file path opens the config file named after that
                // path plus ".config", here the one beside this assembly.
                var configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                // A missing key gives null instead of throwing on .Value.
                var newEmailAddress = configuration.AppSettings.Settings["SpamReportTo"] == null ? null : configuration.AppSettings.Settings["SpamReportTo"].Value;
                if (!string.IsNullOrWhiteSpace(newEmailAddress))
                {
                    _emailAddress = newEmailAddress;
                }
            }
        }

        #region Overrides

        protected override bool ComputeEnabled(PciComplianceManager pPciComplianceManager)
        {
            // The chained assignment gives _isServerAllowed, Visible and the return value the same
            // flag. A null server flag counts as false, so the command is then both hidden and
            // disabled.
            return _isServerAllowed = Visible = (pPciComplianceManager.IsReportAsSpamEnabled ?? false);
        }

        #endregion

        #region Command Methods

        protected override void DoExecute(Object pObject)
        {
            try
            {
                LogManager.This.PostDebug(LogCategoryType.Command, "Send spam to bratatra");

                // There is no destination address, so we cannot send the mail
                if (string.IsNullOrEmpty(_emailAddress))
                {
                    // Nothing is sent and nothing is moved, and no error is logged beyond the
                    // debug line above.
                    return;
                }

                // A null list means the single-selection path. DoExecuteSingle returns early if
                // SelectedMailItem is also null.
                if (SelectedMailItems == null)
                {
                    DoExecuteSingle(SelectedMailItem);
                }
                else
                {
                    DoExecuteMultiple(SelectedMailItems);
                }

                // Any exception from clearing the explorer's current folder is dropped here
                // without being logged.
                if (pObject is DqExplorer)
                {
                    try
                    {
                        var explorer = pObject as DqExplorer;
                        explorer.OlExplorer.CurrentFolder = null;
                    }
                    catch
                    {
                        // we just want to avoid any exception thrown in teh UI
                    }
                }
            }
            catch (Exception err)
            {
                // Errors from the dispatch are logged and not rethrown.
                LogManager.This.PostError(LogCategoryType.Command, "Send spam to bratatra", err);
            }
        }

        private void DoExecuteSingle(MailItem pMailItem)
        {
            try
            {
                if (pMailItem == null)
                {
                    return;
                }

                LogManager.This.PostDebug(LogCategoryType.Command, "Send one spam to bratatra");

                SendMailAsAttachment(pMailItem, _emailAddress);
                // Sending comes before moving. If SendMailAsAttachment throws, the move is skipped
                // and the message stays in its folder.
                pMailItem.Move(ClientManager.This.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems));
                NotifyManager.This.Debug("Spam", "Your spam sample has been sent successfully. Thank you");
            }
            catch (Exception err)
            {
                LogManager.This.PostError(LogCategoryType.Command, "Send one spam to bratatra", err);
            }
        }

        private void DoExecuteMultiple(List<MailItem> pMailItems)
        {
            LogManager.This.PostDebug(LogCategoryType.Command, "Send all spams to bratatra");
            // Each item gets its own try block inside DoExecuteSingle, so one failure does not end
            // the loop, and null elements are skipped.
            foreach (var mail in pMailItems)
            {
                DoExecuteSingle(mail);
            }
        }

        #endregion

        /// <summary>
        /// Returns without creating a mail if the address or the source message is missing.
        /// </summary>
        private void SendMailAsAttachment(MailItem pQTMail, String pAddress)
        {
            if (string.IsNullOrEmpty(pAddress) || pQTMail == null)
            {
                return;
            }

            // Open MS Outlook to prepare a message to send as spam
            var mail = (MailItem) ClientManager.This.Application.CreateItem(OlItemType.olMailItem);
            // The SpamReporter and cloud branches append to the new item's existing Body. The last
            // branch assigns Body and so replaces whatever it held.
            if (ClientManager.SettingBrand == BrandType.SpamReporter)
            {
                // Add some debug info in the body, for debugging purpose

                mail.Body += Environment.NewLine;
                mail.Body += "Spam reported via SpamReporter " + Environment.NewLine;
                // Produces a line such as "X-CustID: 12345" from the customer id.
                mail.Body += string.Format("{0}: {1}", "X-CustID", AuthenticationManager.This.CustomerId);
                mail.Body += Environment.NewLine;
                mail.Body += "PrimaryEmailAccount: " + AuthenticationManager.This.CurrentState.Credentials.UserName;
                mail.Body += Environment.NewLine;
            }
            else if (ClientManager.IsSpamReporterCloud)
            {
                // Add some debug info in the body, for debugging purpose

                mail.Body += Environment.NewLine;
                mail.Body += "Spam reported via SpamReporterCloud " + Environment.NewLine;
                mail.Body += string.Format("{0}: {1}", "X-CustID", AuthenticationManager.This.CustomerId);
                mail.Body += Environment.NewLine;
                mail.Body += "PrimaryEmailAccount: " + AuthenticationManager.This.CurrentState.Credentials.UserName;
                mail.Body += Environment.NewLine;
            }
            else
            {
                // Add some debug info in the body, for debugging purpose
                mail.Body = "Spam reported via dQ client" + Environment.NewLine;
                mail.Body += string.Format("{0}: {1}", "X-CustID", AuthenticationManager.This.CustomerId);
                mail.Body += Environment.NewLine;

                // Extract the X-Modus headers
                var schemasMicrosoftComMapiProptag00 = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";
                // The property read here is cast to string and treated as the message's raw header
                // block. A null or blank value makes both extract helpers return an empty string.
                var internetAccess = pQTMail.PropertyAccessor;
                var headerString = (string) internetAccess.GetProperty(schemasMicrosoftComMapiProptag00);
                mail.Body += ExtractSpamVersionHeader(headerString);
                mail.Body += Environment.NewLine;
                mail.Body += ExtractSCAV2Header(headerString);
            }

            // Set the subject
            mail.Subject = pQTMail.Subject;

            // Add the destination address
            mail.To = pAddress;

            // Add the spam message as an attachment
            AttachMail(mail, pQTMail);
            // The mail is sent only after AttachMail returns, so the 2010 path has either attached
            // the saved file or fallen back to a direct attach.
            mail.Send();
        }

        private void AttachMail(_MailItem pSendMail, MailItem pQTMail)
        {
            // Outlook 2010 and later first save the message to disk; older versions attach the
            // item directly.
            if (ClientManager.This.IsOutlook2010AndUp)
            {
                Attach2010Mail(pSendMail, pQTMail);
                return;
            }
            Attach2007Mail(pSendMail, pQTMail);
        }

        private void Attach2007Mail(_MailItem pSendMail, MailItem pQTMail)
        {
            // Passing the MailItem itself attaches it as an item. Missing.Value leaves type,
            // position and display name at their defaults.
            pSendMail.Attachments.Add(pQTMail, Missing.Value, Missing.Value, Missing.Value);
        }

        private void Attach2010Mail(_MailItem pSendMail, MailItem pQTMail)
        {
            // Every call uses the same fixed file name under StoragePath, so any leftover from an
            // earlier run is deleted first.
            var temporary = Path.Combine(ClientManager.This.StoragePath, "Attachment");

            if (File.Exists(temporary))
            {
                File.Delete(temporary);
            }

            try
            {
                // If either the save or the Add throws, the error is logged and the direct attach
                // is used instead.
                pQTMail.SaveAs(temporary, Missing.Value);
                pSendMail.Attachments.Add(temporary, Missing.Value, Missing.Value, Missing.Value);
            }
            catch (Exception err)
            {
                LogManager.This.PostError(LogCategoryType.Command, "Issue saving the message to disk when reporting as spam, will try the old way.", err);
                Attach2007Mail(pSendMail, pQTMail);
            }

            // Delete the attachment
            if (File.Exists(temporary))
            {
                // The temporary file is removed after the Add, whether the save path succeeded or
                // fell back.
                File.Delete(temporary);
            }
        }

        //Example: X-Modus-Spam-Version: 7.2.0.4021726
        private string ExtractSpamVersionHeader(string pInput)
        {
            // Collects every line that contains the name anywhere, case-insensitively, each
            // followed by a newline. For example, "A: 1\r\nX-Modus-Spam-Version: 7.2\r\n" yields
            // "X-Modus-Spam-Version: 7.2" plus a newline.
            string retVal = string.Empty;
            if (string.IsNullOrWhiteSpace(pInput))
            {
                return retVal;
            }
            var lines = pInput.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines == null || lines.Length == 0)
            {
                return retVal;
            }
            foreach (var line in lines)
            {
                if (line.ToLower().Contains("x-modus-spam-version"))
                {
                    retVal += line + Environment.NewLine;
                }
            }
            return retVal;
        }

        //Example: X-SCAV2: AF-GAV-1.0.0.3027/11-10-2013
        private string ExtractSCAV2Header(string pInput)
        {
            string retVal = string.Empty;
            if (string.IsNullOrWhiteSpace(pInput))
            {
                return retVal;
            }
            var lines = pInput.Split(new string[] { "\n", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (lines == null || lines.Length == 0)
            {
                return retVal;
            }

            // Keeps a single header value and joins its folded continuation lines. For example,
            // "X-SCAV2: AF-GAV-1.0", " .3027/11", "Subject: x" yields "X-SCAV2:
            // AF-GAV-1.0.3027/11", because Trim drops the leading space before joining.
            bool foundHeader = false;
            foreach (var line in lines)
            {
                // The split already removed empty entries, so only whitespace-only lines can end
                // the block here.
                if (foundHeader && string.IsNullOrWhiteSpace(line))
                {
                    //found the empty line at the end of the headers.
                    break;
                }
                if (line.ToLower().Contains("x-scav2"))
                {
                    foundHeader = true;
                    // An X-SCAV2 line that directly follows the current one restarts the value
                    // instead of appending to it.
                    retVal = line.Trim();
                }
                else if (foundHeader && line.StartsWith(" "))
                {
                    retVal += line.Trim();
                }
                else if (foundHeader)
                {
                    //found a header on the next line, stop concatenating headers lines.
                    break;
                }
            }
            return retVal;
        }

        #endregion
    }
}
