using System;
using System.Linq;
using System.ServiceModel;

using Microsoft.Office.Interop.Outlook;

using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Public.WCF.ClientBase;
using Bratatra.Redemption;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Utility;

using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.Authentication;


namespace Bratatra.dQ.Client.Extensions
{
    /// <summary>
    /// Extension helpers on Outlook mail items. Most methods catch their own errors, log them and
    /// return an empty or default value, so callers must treat empty or null as failure.
    /// </summary>
    internal static class MailItemExtension
    {
        #region Fields

        /// <summary>
        /// Property name of a Modus e-mail.
        /// </summary>
        private const string ReceivedTime = "ReceivedTime";
        private const string PermanentDeleteTag = "PermanentDeleteTag";

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Gets the correct sender's address for the e-mail.
        /// </summary>
        /// <param name="pMailItem">The mail item to get the sender's address from.</param>
        /// <returns>Returns the correct sender's address for the e-mail.</returns>
        public static string GetSenderAddress(this MailItem pMailItem)
        {
            try
            {
                // Modus e-mails carry the original sender in SentOnBehalfOfName, so it takes
                // precedence over the address type checks.
                if (pMailItem.IsModusEmail())
                {
                    return pMailItem.SentOnBehalfOfName;
                }
                else if (pMailItem.SenderEmailType == "SMTP")
                {
                    return pMailItem.SenderEmailAddress;
                }
                else if (pMailItem.SenderEmailType == "EX")
                {
                    return pMailItem.GetExchangeSenderAddress();
                }
            }
            catch (Exception pException)
            {
                LogManager.This.PostError(LogCategoryType.AddIn, "Cannot get the sender's address", pException);
            }
            // Reached on errors and on any sender type other than SMTP or EX.
            return string.Empty;
        }

        /// <summary>
        /// Gets Exchange sender's address.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <returns>Exchange sender's address.</returns>
        private static string GetExchangeSenderAddress(this MailItem pMailItem)
        {
            try
            {
                // Office 2003 lacks GetExchangeUser, so the MAPI proxy resolves the address there.
                if (ClientManager.This.Version == VersionType.Outlook2003)
                {
                    return ClientManager.This.MapiProxy.GetExchangeSmtpAddress(pMailItem);
                }
                else
                {
                    // GetExchangeUser returns null for non-Exchange entries; the resulting
                    // exception is caught and yields an empty string.
                    var result = ClientManager.This.Application.GetNamespace("MAPI")
                        .CreateRecipient(pMailItem.SenderEmailAddress).
                        AddressEntry.GetExchangeUser().PrimarySmtpAddress;
                    return result;
                }
            }
            catch (Exception pException)
            {
                LogManager.This.PostError(LogCategoryType.AddIn, "Cannot get the sender's address", pException);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the unique Modus Id for the e-mail.
        /// </summary>
        /// <param name="pMailItem">The mail item of the e-mail..</param>
        /// <returns>Returns the Modus Id.</returns>
        public static string GetModusId(this MailItem pMailItem)
        {
            try
            {
                // A missing property or null value throws and is swallowed, giving an empty
                // string.
                return pMailItem.UserProperties["ModusId"].Value.ToString();
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Determines if the give mail item is for the dQ.
        /// </summary>
        /// <param name="pMailItem">The mail item to check.</param>
        /// <returns>Returns true if the mail item is for the dQ; returns false otherwise.</returns>
        public static bool IsModusEmail(this MailItem pMailItem)
        {
            try
            {
                // Presence of the dQSpamCode user property alone marks the e-mail; its value is
                // not checked here.
                var lItem = pMailItem.UserProperties["dQSpamCode"];
                return lItem != null;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Determines if the body of the e-mail has already been retrieve.
        /// </summary>
        /// <param name="pMailItem">The mail item to check.</param>
        /// <returns>Returns true if the body has been retrieved; returns false otherwise.</returns>
        public static bool IsBodyRetrieved(this MailItem pMailItem)
        {
            // Assumes the property exists on the item; a missing one throws to the caller, unlike
            // the other getters.
            return pMailItem.UserProperties["IsBodyRetrieved"].Value;
        }

        /// <summary>
        /// Sets the IsBodyRetrieved flag to true for the e-mail.
        /// </summary>
        /// <param name="pMailItem">The mail item to set.</param>
        public static void SetBodyRetrieved(this MailItem pMailItem)
        {
            // Also throws if the property was never added to the item.
            pMailItem.UserProperties["IsBodyRetrieved"].Value = true;
        }

        /// <summary>
        /// Determines if the e-mail belongs to a category we don't allow the user to release.
        /// </summary>
        /// <param name="pMailItem">The mail item to check.</param>
        /// <returns>Returns false if he can't release; returns true otherwise.</returns>
        public static bool IsCategoryAllowed(this MailItem pMailItem)
        {
            // CleanPass, AdvancedEmailFiltering, BouncedEmails and ForbiddenMails are never
            // releasable. Phishing and AttachmentError ask the server, and any other category,
            // including None, is allowed.
            switch (pMailItem.GetCategory())
            {
                case SpamCategoryType.CleanPass:
                case SpamCategoryType.AdvancedEmailFiltering:
                case SpamCategoryType.BouncedEmails:
                case SpamCategoryType.ForbiddenMails:
                    return false;
                case SpamCategoryType.Phishing:
                    return pMailItem.CanReleasePhishing();
                case SpamCategoryType.AttachmentError:
                    return pMailItem.CanReleaseForbiddenAttachment();
                default:
                    return true;
            }
        }

        /// <summary>
        /// Determines if the pSpamCategory belongs to a category we don't allow the user to release.
        /// </summary>
        /// <param name="pMailItem">The mail item to check.</param>
        /// <returns>Returns false if he can't release; returns true otherwise.</returns>
        public static bool IsCategoryAllowed(this MailItem pMailItem, SpamCategoryType pSpamCategoryType)
        {
            // Same rules as the overload above, but for a given category instead of the one stored
            // on the item. The two switches must be kept in step.
            switch (pSpamCategoryType)
            {
                case SpamCategoryType.CleanPass:
                case SpamCategoryType.AdvancedEmailFiltering:
                case SpamCategoryType.BouncedEmails:
                case SpamCategoryType.ForbiddenMails:
                    return false;
                case SpamCategoryType.Phishing:
                    return pMailItem.CanReleasePhishing();
                case SpamCategoryType.AttachmentError:
                    return pMailItem.CanReleaseForbiddenAttachment();
                default:
                    return true;
            }
        }

        /// <summary>
        /// Gets the category of the dQSpamCode field of the mail item.
        /// </summary>
        /// <param name="pMailItem">The mail item that contains a dQSpamCode property.</param>
        /// <returns>Returns the spam category type.</returns>
        private static SpamCategoryType GetCategory(this MailItem pMailItem)
        {
            var lItem = pMailItem.UserProperties["dQSpamCode"];
            if (lItem == null)
            {
                return SpamCategoryType.None;
            }

            SpamCategoryType lResult;
            // A value that does not parse as a category name or number maps to None, which
            // IsCategoryAllowed treats as releasable.
            if (!Enum.TryParse<SpamCategoryType>(lItem.Value.ToString(), out lResult))
            {
                return SpamCategoryType.None;
            }
            return lResult;
        }

        /// <summary>
        /// Send WCF to check with the server if the user can release the received phishing e-mail.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <returns>Returns true if he can release the e-mail; returns false otherwise.</returns>
        private static bool CanReleasePhishing(this MailItem pMailItem)
        {
            dQClientBase<IModusQuarantine> lClient = new dQClientBase<IModusQuarantine>();
            // The handlers rethrow, so a server or link failure escapes this method and the
            // IsCategoryAllowed caller instead of yielding false. Link errors are wrapped in
            // CommunicationException with only their text kept.
            lClient.OnAnyException += pException => { throw pException; };
            lClient.OnFaultException += pException => { throw pException; };
            lClient.OnLinkException += pException => { throw new CommunicationException(pException.ToString()); };

            // The check uses the current signed-in credentials only; the mail item itself is not
            // sent, so the answer is per user, not per message.
            return lClient.sendRequest(
                pClient => pClient.CanReleasePhishing(AuthenticationManager.This.CurrentState.Credentials.Token, AuthenticationManager.This.CurrentState.Credentials.UserName));
        }

        /// <summary>
        /// Send WCF to check with the server if the user can release this foridden attachment.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        /// <returns>Returns true if he can release the attachment; returns false otherwise.</returns>
        private static bool CanReleaseForbiddenAttachment(this MailItem pMailItem)
        {
            dQClientBase<IModusQuarantine> lClient = new dQClientBase<IModusQuarantine>();
            lClient.OnAnyException += pException => { throw pException; };
            lClient.OnFaultException += pException => { throw pException; };
            lClient.OnLinkException += pException => { throw new CommunicationException(pException.ToString()); };

            return lClient.sendRequest(
                pClient => pClient.CanReleaseForbiddenAttachment(AuthenticationManager.This.CurrentState.Credentials.Token, AuthenticationManager.This.CurrentState.Credentials.UserName));
        }

		public static bool IsPotentialAuthenticationEmail(this MailItem pMailItem)
		{
			if (pMailItem.Subject == null)
			{
				return false;
			}

			// The match is case-sensitive and may occur anywhere in the subject.
			return pMailItem.Subject.Contains("Authentication email");
		}

        public static Tuple<string, string> GetTokenInHeaders(this MailItem pMailItem)
        {
            try
            {
                var lToken = ClientManager.This.MapiProxy.GetMessageHeader(pMailItem.EntryID, "X-dQ-Token");
                // A missing token header means no sign-in data, so null is returned before the
                // authenticator is read. The authenticator itself may still be null in the
                // returned tuple.
                if (lToken == null)
                {
                    return null;
                }
                var lAuthenticator = ClientManager.This.MapiProxy.GetMessageHeader(pMailItem.EntryID, "X-dQ-Authenticator");

                return new Tuple<string, string>(lToken, lAuthenticator);
            }
            catch (Exception pException)
            {
                LogManager.This.PostError(LogCategoryType.Mapi, "Cannot Get Token", pException);
                return null;
            }
        }

	    public static Tuple<string, string> GetBodyToken(this MailItem pMailItem)
	    {
	        try
	        {
	            var lBody = pMailItem.HTMLBody;
	            var lTokenIndex = lBody.IndexOf("X-dQ-Token");
	            if (lTokenIndex == -1)
	            {
	                return null;
	            }

	            // Skips the header name plus two characters, e.g. ": " in "X-dQ-Token: abc<"; a
	            // token at index 100 starts reading at 112 and ends at the next '<'. If no '<'
	            // follows, the length goes negative and Substring throws, which is caught and
	            // logged and returns null.
	            var lStartIndex = lTokenIndex + "X-dQ-Token".Length + 2;
	            var lToken = lBody.Substring(lStartIndex, lBody.IndexOf('<', lStartIndex) - lStartIndex);

	            // The authenticator is searched from the start of the body, not after the token; a
	            // body without it has no token pair.
	            var lAuthenticatorIndex = lBody.IndexOf("X-dQ-Authenticator");
	            if (lAuthenticatorIndex == -1)
	            {
	                return null;
	            }
	            lStartIndex = lAuthenticatorIndex + "X-dQ-Authenticator".Length + 2;
	            var lAuthenticator =
	                lBody.Substring(lStartIndex, lBody.IndexOf('<', lStartIndex) - lStartIndex);

	            return new Tuple<string, string>(lToken, lAuthenticator);
	        }
	        catch (Exception pException)
	        {
	            LogManager.This.PostError(LogCategoryType.Mapi, "Cannot Get Body Token", pException);
	            return null;
	        }
	    }

        /// <summary>
        /// Permanntely Delete a Mail from the deleted items folder.
        /// </summary>
        /// <param name="pMailItem"></param>
        public static void PermanentlyDelete(this MailItem pMailItem)
        {
            if (ClientManager.This.Version == VersionType.Outlook2003)
            {
                pMailItem.PermanentlyDelete2003();
                return;
            }
            try
            {
                var lSourceFolder = pMailItem.Parent as MAPIFolder;
                // The search key and received time must be read before Delete, because the item is
                // no longer usable afterwards. They are what the second-chance delete uses to find
                // the copy in Deleted Items.
                var lKey = pMailItem.GetSearchKey();
                var lReceived = pMailItem.ReceivedTime;
                // Delete moves the item to Deleted Items, so a second pass is needed to remove
                // that copy permanently.
                pMailItem.Delete();
                SecondChancePermanentDelete(lSourceFolder, lReceived, lKey);
            }
            catch (Exception pException)
            {
                // Failures are logged only at debug level, and the item may already be in Deleted
                // Items at this point.
                LogManager.This.PostDebug(LogCategoryType.AddIn, "Cannot permanently delete the email", pException);
            }
        }

        /// <summary>
        /// Permanently deletes the associate email in the Deleted Items folder.
        /// </summary>
        private static void PermanentlyDelete2003(this MailItem pMailItem)
        {
            try
            {
                var lSubject = pMailItem.Subject;
                var lReceived = pMailItem.ReceivedTime;
                pMailItem.Delete();

                // look in the deleted items folder
                var lDeletedItems =
                    ClientManager.This.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems) as
                    MAPIFolder;

                // Single quotes are doubled so a subject containing an apostrophe does not break
                // the Restrict filter. A null subject matches items with an empty subject.
                var lItems = lDeletedItems.Items.Restrict(string.Format("[Subject]='{0}'", (lSubject ?? string.Empty).Replace("'", "''"))) as Items;
                if (lItems == null || lItems.Count == 0)
                {
                    return;
                }

                // Items are deleted from the last index down, because deleting shifts later items
                // and the collection is 1-based. Only the item with the deleted one's received
                // time is removed, not other mails with the same subject.
                for (var i = lItems.Count; i > 0; i--)
                {
                    var lItem = lItems[i] as MailItem;
                    if (lItem != null && lItem.ReceivedTime == lReceived)
                    {
                        lItem.Delete();
                    }
                }
            }
            catch (Exception pException)
            {
                LogManager.This.PostDebug(LogCategoryType.AddIn, "Cannot permanently delete the email", pException);
            }
        }

        /// <summary>
        /// Gets the search key of the mail item.
        /// </summary>
        /// <param name="pMailItem">The mail item.</param>
        public static string GetSearchKey(this MailItem pMailItem)
        {
            if (ClientManager.This.Version == VersionType.Outlook2003)
            {
                // Office 2003 has no PropertyAccessor, so an empty key is returned there.
                // Elsewhere a failed read returns null, not empty.
                return string.Empty;
            }

            string lSearchKey = null;
            try
            {
                lSearchKey = pMailItem.PropertyAccessor.BinaryToString(
                    pMailItem.PropertyAccessor.GetProperty(MAPIConst.TagNameSearchKey));
            }
            catch { } //searchkey not found ... we do not care for error handeling here .. its caught along the way and logged.
            return lSearchKey;
        }

        /// <summary>
        /// Permanently deletes the associate email in the Deleted Items folder.
        /// </summary>
        private static void SecondChancePermanentDelete(MAPIFolder pMailFolder, DateTime pReceivedTime, string pSearchKey)
        {
            // For Office 2003 the subject-based path is used instead, and without a source folder
            // there is nothing to match against.
            if (pMailFolder == null || ClientManager.This.Version == VersionType.Outlook2003)
            {
                return;
            }

            try
            {
                ClientManager.This.MapiProxy.DeletedItemsFolder.DeleteGivenSearchKeyAndReceivedTime(pReceivedTime, pSearchKey);
            }
            catch (Exception pException)
            {
                LogManager.This.PostDebug(LogCategoryType.AddIn, "Cannot permanently delete the email (second chance)", pException);
            }
        }

        #endregion

        #endregion
    }
}
