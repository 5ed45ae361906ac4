/*
 * Connects Outlook to a PST-backed store, keeps a quarantine folder inside it, and writes
 * quarantined messages into that folder as mail items with user properties. AttachStore must run
 * first: it sets the static _store and _qtFolder, which DeletedItemsFolder, DeleteMessageById,
 * AddMessageToQtFolder and DetachStore read. Because those two fields are static, every instance
 * shares one store and folder. GetMessagesId reads through ClientManager.This.QtFolder rather than
 * _qtFolder, and deletes rows it cannot key as it goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Email.Parser;
using Bratatra.Redemption;
using Bratatra.dQ.Client.Extensions;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace Bratatra.dQ.Client
{
    internal class Mapi2007 : IMapiManager, IDisposable
    {
        /// <summary>
        /// Starting the event with an empty handler lets CreateBratatraStore raise it without a
        /// null check when nobody has subscribed.
        /// </summary>
        public event Bratatra.Framework.Core.Delegates.NoParamDelegate BratatraStoreCreated = () => { return; };

        private Microsoft.Office.Interop.Outlook.MAPIFolder _deletedItemsFolder;
        private readonly NameSpace _session;
        private readonly string PathIcon;
        private readonly string PathMiniIcon;
        /// <summary>
        /// Static, so a second instance sees the store attached by the first; set only by
        /// AttachStore.
        /// </summary>
        private static Store _store;
        private static MAPIFolder _qtFolder;

        public MAPIFolder DeletedItemsFolder
        {
            // Resolved once and then cached: the store's deleted-items entry ID is read as binary,
            // turned into a hex string, and opened in this store. AttachStore must have run, or
            // _qtFolder and _store are null.
            get
            {
                if (_deletedItemsFolder == null)
                {
                    string entryId = _qtFolder.PropertyAccessor.BinaryToString(_store.PropertyAccessor.GetProperty(Bratatra.Redemption.MAPIConst.TagNameDeletedItemsEntryID));
                    _deletedItemsFolder = _session.GetFolderFromID(entryId, _store.StoreID);
                }
                return _deletedItemsFolder;
            }
        }

        /// <summary>
        /// The session is captured once; both icon files are expected next to the executing
        /// assembly.
        /// </summary>
        public Mapi2007()
        {
            _session = ClientManager.This.Application.Session;

            var curExePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            PathIcon = System.IO.Path.Combine(curExePath, "IPML.ICO");
            PathMiniIcon = System.IO.Path.Combine(curExePath, "IPMS.ICO");
        }

        /// <summary>
        /// The store is resolved before the folder because GetQTFolder and CreateQTFolder both read
        /// _store.
        /// </summary>
        public void AttachStore()
        {
            _store = GetBratatraStore();
            if (_store == null)
            {
                _store = CreateBratatraStore();
            }

            _qtFolder = GetQTFolder();
            if (_qtFolder == null)
            {
                _qtFolder = CreateQTFolder();
            }
        }

        /// <summary>
        /// Failures are logged and not thrown; an item that is not a MailItem fails the as-cast and
        /// is left alone.
        /// </summary>
        public void DeleteMessageById(string pEntryId)
        {
            try
            {
                var mailItem = _session.GetItemFromID(pEntryId, _store.StoreID) as MailItem;
                mailItem?.Delete();
            }
            catch (Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.Mapi, "Cannot delete message", ex);
            }
        }

        /// <summary>
        /// Empty is called only when the folder exists and holds at least one item.
        /// </summary>
        public void EmptyDeletedItemsFolder()
        {
            if (this.DeletedItemsFolder == null || this.DeletedItemsFolder.Items.Count <= 0)
            {
                return;
            }

            this.DeletedItemsFolder.Empty();
        }

        public void DetachStore()
        {
            if (_store != null)
            {
                _session.RemoveStore(_store.GetRootFolder());
            }
        }

        /// <summary>
        /// Outlook collections start at 1, so this is the first account's address, or an empty
        /// string when there are no accounts.
        /// </summary>
        public string GetDefaultAccountSmtpAddress()
        {
            var currentSession = ClientManager.This.Application.Session;
            return currentSession.Accounts.Count <= 0 ? string.Empty : currentSession.Accounts[1].SmtpAddress;
        }

        /// <summary>
        /// Builds a map from ModusId to EntryID for the quarantine folder. For rows (A,"m1"),
        /// (B,""), (C,"m1") the result is {m1: A}: B is deleted because it has no ModusId, and C is
        /// only logged as a duplicate, so the first entry ID wins.
        /// </summary>
        public Dictionary<string, string> GetMessagesId()
        {
            var entryIdColumn = "EntryID";
            var modusIdColumn = Bratatra.Redemption.MAPIConst.AddPropertyModusIdName;
            var table = ClientManager.This.QtFolder.OlFolder.GetTable();
            // The default columns are cleared so that column 0 is EntryID and column 1 is ModusId,
            // the indexes used in the loop.
            table.Columns.RemoveAll();
            table.Columns.Add(entryIdColumn);
            table.Columns.Add(modusIdColumn);
            int count = table.GetRowCount();

            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (count == 0)
            {
                return dict;
            }
            // GetArray returns a two-dimensional array indexed by row and column.
            dynamic rows = table.GetArray(count);
            for (int i = 0; i < count; i++)
            {
                string entryId = rows.GetValue(i, 0);
                string modusId = rows.GetValue(i, 1);

                if (string.IsNullOrWhiteSpace(modusId))
                {
                    if (!string.IsNullOrWhiteSpace(entryId))
                        this.DeleteMessageById(entryId);
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(entryId))
                {
                    if (dict.ContainsKey(modusId))
                    {
                        LogManager.This.PostDebug(LogCategoryType.Mapi, string.Format("ModusId: {0} already exists", modusId));
                    }
                    else
                    {
                        dict.Add(modusId, entryId);
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// A PostItem created with message class IPM.Note is moved into the quarantine folder, and
        /// the move returns it as a MailItem. The returned EntryID, after Save, is what
        /// DeleteMessageById accepts.
        /// </summary>
        public string AddMessageToQtFolder(Message pMessage, System.Func<SpamCategoryType, string> GetLocalizedString, System.Func<int, string> GetLocalizedConfidenceLevel)
        {
            PostItem post = ClientManager.This.Application.CreateItem(OlItemType.olPostItem);
            post.MessageClass = "IPM.Note";

            // When the folder is empty, a placeholder item is saved, held for half a second and
            // deleted before the real message is added from a new PostItem.
            if (_qtFolder.Items.Count == 0)
            {
                MailItem firstItem = post.Move(_qtFolder);
                firstItem.Subject = "First quarantine item, please ignore";
                firstItem.SentOnBehalfOfName = "PleaseIgnore";
                firstItem.To = "PleaseIgnore";
                firstItem.UnRead = false;
                firstItem.Body = "This message will is automatically created the first time you check your quarantine, please ignore.";

                firstItem.Save();
                System.Threading.Thread.Sleep(500);
                firstItem.Delete();

                // The post was moved as the placeholder, so the real message takes a new one.
                post = ClientManager.This.Application.CreateItem(OlItemType.olPostItem);
                post.MessageClass = "IPM.Note";
            }

            // The new item exists in the folder from this point; the properties below are kept
            // only once Save runs.
            MailItem item = post.Move(_qtFolder);

            // ModusId is not added to the folder's fields, while Type and Probability are, so
            // those two can be shown as columns.
            item.UserProperties.Add("ModusId", OlUserPropertyType.olText, false).Value = pMessage.MessageId;
            // The category number is turned into a localized label here and also stored as a raw
            // integer in dQSpamCode below.
            item.UserProperties.Add("Type", OlUserPropertyType.olText, true, OlUserPropertyType.olText).Value = TranslateSpamTypeToHumanReadable(pMessage.Category, GetLocalizedString);
            item.UserProperties.Add("Probability", OlUserPropertyType.olText, true, OlUserPropertyType.olText).Value = GetLocalizedConfidenceLevel(pMessage.ConfidenceLevel);
            // New items start with IsBodyRetrieved set to false.
            item.UserProperties.Add("IsBodyRetrieved", OlUserPropertyType.olYesNo, false).Value = false;
            item.UserProperties.Add("dQSpamCode", OlUserPropertyType.olInteger).Value = pMessage.Category;

            item.Subject = pMessage.Subject;
            item.SentOnBehalfOfName = pMessage.From;
            item.To = pMessage.To;
            item.UnRead = true;
            item.Body = pMessage.Body;
            // The received time is converted to local time before it is stored.
            item.UserProperties.Add("ModusReceivedTime", OlUserPropertyType.olDateTime, false).Value = pMessage.ReceivedTime.ToLocalTime();

            // The icon index is set to -1, and the form description icons point at the files found
            // in the constructor.
            item.PropertyAccessor.SetProperty(Bratatra.Redemption.MAPIConst.TagNameIconIndex, -1);
            item.FormDescription.Icon = PathIcon;
            item.FormDescription.MiniIcon = PathMiniIcon;

            item.Save();

            return item.EntryID;
        }

        /// <summary>
        /// The item is looked up by entry ID alone, with no store ID, and its raw header block is
        /// searched for the first header with the given name. On any COMException the header text
        /// stays empty; one specific error code is not logged. Other exceptions are passed to the
        /// caller.
        /// </summary>
        public string GetMessageHeader(string pEntryID, string pHeaderName)
        {
            string headerString = string.Empty;

            try
            {
                headerString = (string)_session.GetItemFromID(pEntryID).PropertyAccessor.GetProperty(Bratatra.Redemption.MAPIConst.TagNameHeaders);
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode != -2147221233)
                    LogManager.This.PostError(LogCategoryType.Mapi, "GetMessageHeaderFromMailEntryID", ex);
            }

            return HeaderFields.GetFirst(pHeaderName, headerString);
        }

        public bool IsQuarantineFolder(string pEntryID)
        {
            return _session.GetFolderFromID(pEntryID).IsQuarantine2007Folder();
        }

        /// <summary>
        /// The sender address is resolved to an Exchange user to get the primary SMTP address;
        /// there are no null checks on the way.
        /// </summary>
        public string GetExchangeSmtpAddress(MailItem pMailItem)
        {
            return this._session.CreateRecipient(pMailItem.SenderEmailAddress).AddressEntry.GetExchangeUser().PrimarySmtpAddress;
        }

        /// <summary>
        /// Stores are walked from index 1. The first store that passes IsModusStore has its root
        /// folder renamed to the configured store name and is returned. An error on one store is
        /// logged and the loop moves on; null means no match.
        /// </summary>
        private Store GetBratatraStore()
        {
            for (var iMail = 1; iMail <= _session.Stores.Count; iMail++)
            {
                try
                {
                    var oMail = _session.Stores[iMail];
                    if (oMail.IsModusStore())
                    {
                        oMail.GetRootFolder().Name = ClientManager.This.StoreName;
                        return oMail;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.This.PostError(LogCategoryType.Mapi, "GetBratatraStore", ex);
                    continue;
                }
            }
            return null;
        }

        private Store CreateBratatraStore()
        {
            // The file check runs before AddStoreEx, because that call creates the file.
            // BratatraStoreCreated fires only for a brand new file, not when an existing file is
            // attached.
            bool isNewFile = !File.Exists(ClientManager.This.PstFilePath);
            // olStoreUnicode asks Outlook for a Unicode-format PST at the configured path.
            _session.AddStoreEx(ClientManager.This.PstFilePath, OlStoreType.olStoreUnicode);

            if (isNewFile)
                BratatraStoreCreated();

            // If the added store is not recognized as the Bratatra store, this returns null and
            // _store stays null.
            return GetBratatraStore();
        }

        /// <summary>
        /// Only the direct subfolders of the root are searched, and the first one that matches is
        /// returned, or null.
        /// </summary>
        private MAPIFolder GetQTFolder()
        {
            return _store.GetRootFolder().Folders.Cast<MAPIFolder>().FirstOrDefault(pFolder => pFolder.IsQuarantineFolder());
        }

        /// <summary>
        /// The folder is named after the product and flagged with SetQTFlag; GetQTFolder picks
        /// folders through IsQuarantineFolder.
        /// </summary>
        private MAPIFolder CreateQTFolder()
        {
            var oRootFolder = _store.GetRootFolder();
            var folder = oRootFolder.Folders.Add(Branding.Resources.ProductName);
            folder.SetQTFlag();

            return folder;
        }

        /// <summary>
        /// The number is converted before the delegate is checked, so a null delegate still parses
        /// the category and then yields an empty string.
        /// </summary>
        private string TranslateSpamTypeToHumanReadable(int pSpamCategory, System.Func<SpamCategoryType, string> GetLocalizedString)
        {
            SpamCategoryType quarantineType = GetQuarantineTypeEnumValueFromIntegerValue(pSpamCategory);

            return GetLocalizedString == null ? string.Empty : GetLocalizedString(quarantineType);
        }

        private SpamCategoryType GetQuarantineTypeEnumValueFromIntegerValue(int pSpamCategory)
        {
            // Parsing the number as a string accepts any integer, even one with no named member: 3
            // gives (SpamCategoryType)3.
            var quarantineType = (SpamCategoryType)Enum.Parse(typeof(SpamCategoryType), pSpamCategory.ToString());

            return quarantineType;
        }

        private void DeleteGivenSearchKey(MAPIFolder pFolder, string pSearchKey)
        {
            // The first item in the default Outbox is deleted; Items is 1-based.
            MAPIFolder outbox = ClientManager.This.Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);

            outbox.Items[1].Delete();
        }

        /// <summary>
        /// Nothing is released here; the static store and folder references stay set.
        /// </summary>
        public void Dispose()
        {
        }
    }

}
