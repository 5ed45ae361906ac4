using System;
using System.Collections.Generic;
using Bratatra.Framework.Core.Delegates;
using Microsoft.Office.Interop.Outlook;

namespace Bratatra.Redemption
{
    /// <summary>
    /// The add-in's store and its quarantine folder, as each Outlook version reaches them.
    /// </summary>
    public interface IMapiManager
    {
        /// <summary>
        /// Raised when the store file is created.
        /// </summary>
        event NoParamDelegate BratatraStoreCreated;

        /// <summary>
        /// Attaches the store, creating it and its quarantine folder when they are missing.
        /// </summary>
        void AttachStore();

        /// <summary>
        /// Detaches the store; its file keeps its folders and items.
        /// </summary>
        void DetachStore();

        void DeleteMessageById(string pEntryId);

        void EmptyDeletedItemsFolder();

        string GetDefaultAccountSmtpAddress();

        /// <summary>
        /// Returns the EntryID of each quarantined item by its quarantine id.
        /// </summary>
        Dictionary<string, string> GetMessagesId();

        bool IsQuarantineFolder(string pEntryID);

        /// <summary>
        /// Adds the message to the quarantine folder and returns its EntryID.
        /// </summary>
        string AddMessageToQtFolder(Message pMessage, Func<SpamCategoryType, string> pGetLocalizedString, Func<int, string> pGetLocalizedConfidenceLevel);

        string GetMessageHeader(string pEntryID, string pHeaderName);

        string GetExchangeSmtpAddress(MailItem pMailItem);
    }
}
