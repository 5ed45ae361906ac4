using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Redemption;

namespace Bratatra.dQ.Client.UI
{
    internal class MailSelection : IContextMenu, IDisposable
    {
        private UserProperties _userProperties;
        private bool _isModusMail = false;
        private SpamCategoryType _spamCategoryType = SpamCategoryType.Unknown;

        /// <summary>
        /// Return true when the Command caller is from the Context Menu,
        /// otherwise false.
        /// </summary>
        public bool FromContextMenu
        {
            get;
            private set;
        }

        /// <summary>
        /// Return selected MailItem.
        /// </summary>
        public MailItem MailItem
        {
            get;
            private set;
        }

        /// <summary>
        /// If multiple email item are selected, this property will contain
        /// a list of all this emails.
        /// </summary>
        public List<MailItem> MailItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicate if multiple emails are selected.
        /// </summary>
        public bool ContainsMultipleItems
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicate if selected email is a dQSpamCode. True or false.
        /// </summary>
        public bool IsModusMail
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicate if selected emails are a dQSpamCode. True or false.
        /// In the case of multiple emails selection.
        /// </summary>
        public bool AreModusMails
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicate if the category of the selected email is allowed.
        /// </summary>
        public bool IsCategoryAllowed
        {
            get;
            private set;
        }

        public bool AreCategoryAllowed
        {
            get;
            private set;
        }

        public MailSelection(bool pFromContextMenu = false)
        {
            FromContextMenu = pFromContextMenu;
        }

        public void Update(Selection pSelection)
        {
            // The single-item update runs first because it clears MailItems, ContainsMultipleItems
            // and both aggregate flags. The multi-item values must be written after it.
            Update(MailItem = pSelection.GetFirstMail());
            ContainsMultipleItems = pSelection.ContainsMultipleItems();

            AreModusMails = MailItem != null && MailItem.IsModusEmail();

            if (ContainsMultipleItems)
            {
                MailItems = pSelection.GetAllMails();
                // With several mails, AreModusMails and AreCategoryAllowed cover every mail, while
                // IsModusMail and IsCategoryAllowed still describe only the first. A null list
                // gives false.
                AreModusMails = MailItems != null ? MailItems.All(m => m.IsModusEmail()) : false;
                AreCategoryAllowed = MailItems != null ? MailItems.All(m => m.IsCategoryAllowed()) : false;
            }
        }

        public void Update(MailItem pMailItem)
        {
            MailItem = pMailItem;
            MailItems = null;
            ContainsMultipleItems = false;

            GetModusInformation();

            // ContainsMultipleItems was just set to false, so this depends only on the item and
            // its property.
            IsModusMail = !ContainsMultipleItems && MailItem != null && _isModusMail;
            AreModusMails = false;

            // Mails that are not dQ mails always count as allowed. MailItem is non-null whenever
            // IsModusMail is true.
            IsCategoryAllowed = !IsModusMail || MailItem.IsCategoryAllowed(_spamCategoryType);
            AreCategoryAllowed = false;
        }

        private void GetModusInformation()
        {
            _spamCategoryType = SpamCategoryType.Unknown;

            if (MailItem == null)
            {
                _userProperties = null;
                return;
            }
            _userProperties = MailItem.UserProperties;
            UserProperty lUserProperty = _userProperties["dQSpamCode"];
            // The presence of the property alone marks a dQ mail. Its value only selects the
            // category, accepted as a member name or number.
            _isModusMail = lUserProperty != null;

            if (_isModusMail)
            {
                Enum.TryParse<SpamCategoryType>(lUserProperty.Value.ToString(), out _spamCategoryType);
            }
        }

        /// <summary>
        /// Releases the COM objects held from the last update and nulls them, so calling Dispose
        /// again does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_userProperties != null)
            {
                Marshal.ReleaseComObject(_userProperties);
                _userProperties = null;
            }

            if (MailItem != null)
            {
                Marshal.ReleaseComObject(MailItem);
                MailItem = null;
            }

            if (MailItems != null)
            {
                foreach (MailItem lItem in MailItems)
                {
                    Marshal.ReleaseComObject(lItem);
                }
                MailItems = null;
            }
        }
    }
}
