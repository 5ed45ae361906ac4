/*
 * Extension methods that classify an Outlook Selection. IsMail passes only a non-empty selection
 * made up entirely of MailItem objects. The mail getters and folder checks depend on it, so a
 * selection holding any non-mail item makes them return null or false.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Bratatra.dQ.Client.Extensions
{
    internal static class SelectionExtension
    {
        public static MailItem GetFirstMail(this Selection pSelection)
        {
            // Index 1 is the first item, because Outlook collections are one-based.
            return pSelection != null && pSelection.IsMail() ? pSelection[1] as MailItem : null;
        }

        public static List<MailItem> GetAllMails(this Selection pSelection)
        {
            if(pSelection == null || !pSelection.IsMail())
                return null;

            var vResult = new List<MailItem>();

            // IsMail has already checked every item, so each cast succeeds and the list holds no
            // nulls.
            foreach ( var vItem in pSelection )
            {
                vResult.Add( vItem as MailItem);
            }

            return vResult;
        }

        /// <summary>
        /// Determines if the first selected mail is in the quarantine folder
        /// </summary>
        public static bool IsQTFolderMail(this Selection pSelection)
        {
            if ( pSelection == null || !pSelection.IsMail())
                return false;

            // Only the first item's parent folder decides, so other selected mails are not
            // checked.
            var vSelectedItem = pSelection[ 1 ] as MailItem;
            return vSelectedItem != null && ((MAPIFolder)vSelectedItem.Parent).IsQuarantineFolder();
        }

        public static bool IsAnyQTFolderMail(this Selection pSelection)
        {
            if ( pSelection == null || !pSelection.IsMail())
                return false;

            var vSelectedItem = pSelection[ 1 ] as MailItem;
            // Also judged from the first item only, but it accepts any folder that IsAnyDqFolder
            // accepts.
            return vSelectedItem != null && ((MAPIFolder)vSelectedItem.Parent).IsAnyDqFolder();
        }

        public static bool IsMail(this Selection pSelection)
        {
            // An empty selection is not mail, so the callers never index into an empty collection.
            if ( pSelection == null || pSelection.Count == 0 )
                return false;

            foreach(var vItem in pSelection)
            {
                if (vItem == null || !(vItem is MailItem))
                    return false;
            }

            return true;
        }

        public static bool ContainsMultipleItems(this Selection pSelection)
        {
            return pSelection != null && pSelection.Count > 1;
        }

        public static bool IsCategoryAllowed(this Selection pSelection)
        {
            if ( pSelection == null )
                return false;

            // Unlike IsMail, this returns true for an empty selection, because the loop never
            // runs.
            foreach ( var vItem in pSelection )
            {
                if ( vItem == null || !(vItem as MailItem).IsCategoryAllowed())
                    return false;
            }

            return true;
        }

    }
}
