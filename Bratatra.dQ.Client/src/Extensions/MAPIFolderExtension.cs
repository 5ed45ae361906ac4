using System;
using Microsoft.Office.Interop.Outlook;
using Bratatra.Redemption;

namespace Bratatra.dQ.Client.Extensions
{
    /// <summary>
    /// The add-in's view of Outlook folders: its quarantine folder and its store.
    /// </summary>
    internal static class MAPIFolderExtension
    {
        /// <summary>
        /// The named property that marks the quarantine folder.
        /// </summary>
        private const string QuarantineFlagName = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/dQQuarantineFolder";

        public static bool IsQuarantineFolder(this MAPIFolder pFolder)
        {
            return pFolder != null && ClientManager.This.MapiProxy.IsQuarantineFolder(pFolder);
        }

        public static bool IsQuarantine2007Folder(this MAPIFolder pFolder)
        {
            try
            {
                return true.Equals(pFolder.PropertyAccessor.GetProperty(QuarantineFlagName));
            }
            catch (System.Exception)
            {
                // The flag is not set.
                return false;
            }
        }

        public static void SetQTFlag(this MAPIFolder pFolder)
        {
            pFolder.PropertyAccessor.SetProperty(QuarantineFlagName, true);
        }

        public static bool IsAnyDqFolder(this MAPIFolder pFolder)
        {
            return pFolder != null && pFolder.Store != null && pFolder.Store.IsModusStore();
        }

        /// <summary>
        /// Deletes every item of the folder, for good.
        /// </summary>
        public static void Empty(this MAPIFolder pFolder)
        {
            Items lItems = pFolder.Items;
            for (int i = lItems.Count; i > 0; i--)
            {
                lItems[i].Delete();
            }
        }

        /// <summary>
        /// Deletes the item of the folder with that search key and received time.
        /// </summary>
        public static void DeleteGivenSearchKeyAndReceivedTime(this MAPIFolder pFolder, DateTime pReceivedTime, string pSearchKey)
        {
            Items lItems = pFolder.Items;
            for (int i = lItems.Count; i > 0; i--)
            {
                MailItem lMailItem = lItems[i] as MailItem;
                if (lMailItem != null && lMailItem.ReceivedTime == pReceivedTime && lMailItem.GetSearchKey() == pSearchKey)
                {
                    lMailItem.Delete();
                }
            }
        }
    }
}
