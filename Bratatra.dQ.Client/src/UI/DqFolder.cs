using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Delegates;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Email;
using Bratatra.Framework.Office;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// An wrapper class for Outlook folder object. Contains specific information about the QT folder
    /// and all event handling associated with modifications to the folder and sub folders.
    /// </summary>
    internal partial class DqFolder : IDisposable
    {
        public bool _isDeleting = false;
        private Folders _folders = null;
        private MAPIFolder _folder = null;
        private string _name = null;
        private Items _unReadItems = null;

        /// <summary>
        /// Gets the UnRead item count.
        /// </summary>
        public int UnRead
        {
            get
            {
                if (_unReadItems != null)
                {
                    return _unReadItems.Count;
                }
                else
                {
                    return _folder.UnReadItemCount;
                }
            }
        }

        /// <summary>
        /// Gets whether this folder holds no items.
        /// </summary>
        public bool IsEmpty
        {
            get { return _folder.Items.Count == 0; }
        }

        public MAPIFolder OlFolder
        {
            get { return _folder; }
        }


        public bool IsDeleting
        {
            get
            {
                lock (this)
                {
                    return _isDeleting;
                }
            }

            set
            {
                lock (this)
                {
                    _isDeleting = value;
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the DqFolder class.
        /// </summary>
        /// <param name="pFolder"></param>
        public DqFolder(MAPIFolder pFolder)
        {
            _folder = pFolder;
            _folders = pFolder.Folders;
            _name = pFolder.Name;

            AttachFolderEventHandlers();
        }

        /// <summary>
        /// Releases object resources.
        /// </summary>
        public void Dispose()
        {
            DetachFolderEventHandlers();
            DetachUnReadItemsEventHandlers();
        }

        /// <summary>
        /// Attach event handlers that tell us when sub folders are renamed, deleted or added.
        /// </summary>
        private void AttachFolderEventHandlers()
        {
            ManageFolderEventHandlers(true);
        }

        /// <summary>
        /// Detach event handlers.
        /// </summary>
        private void DetachFolderEventHandlers()
        {
            ManageFolderEventHandlers(false);
           
        }

        /// <summary>
        /// If a sub folder is renamed, we do not allow it.
        /// </summary>
        /// <param name="pFolder"></param>
        private void HandleFolderChange(MAPIFolder pFolder)
        {
            try
            {
                for (int i = ClientManager.This.DqFolders.Count - 1; i >= 0; i--)
                {
                    DqFolder dqFolder = ClientManager.This.DqFolders[i];

                    try
                    {
                        if (dqFolder._folder.EntryID == pFolder.EntryID)
                        {
                            if (pFolder.Name != dqFolder._name)
                            {
                                pFolder.Name = dqFolder._name;
                            }

                            break;
                        }
                    }
                    catch
                    {
                        //
                        // MAPIFolder no longer exists.
                        //
                        dqFolder.Dispose();
                        ClientManager.This.DqFolders.Remove(dqFolder);
                    }
                }
            }
            catch(System.Exception pException)
            {
                LogManager.This.PostError(LogCategoryType.Folder, "DqFolder.HandleFolderChange", pException);
            }

            try
            {
                if (pFolder.Name == ClientManager.This.QtFolder.OlFolder.Name)
                {
                    ClientManager.This.QtFolder.UpdateUnRead(pFolder.UnReadItemCount);
                }
            }
            catch
            {
                //
                // Folder was probably renamed from under us.
                //
            }
        }


        /// <summary>
        /// If a sub folder is created from the QT folder, we delete it.
        /// </summary>
        /// <param name="pFolder"></param>
        private void HandleFolderAdd(MAPIFolder pFolder)
        {
            try
            {
                MAPIFolder parentFolder = (MAPIFolder) pFolder.Parent;

                for (int i = 1; i <= parentFolder.Folders.Count; i++)
                {
                    if (parentFolder.Folders[i].EntryID == pFolder.EntryID)
                    {
                        parentFolder.Folders.Remove(i);
                        break;
                    }
                }
            }
            catch (System.Exception pException)
            {
                LogManager.This.PostError(LogCategoryType.Folder, "DqFolder.HandleFolderAdd", pException);
            }
        }

        /// <summary>
        /// Sets the QT folder as the current outlook folder.
        /// </summary>
        public void SetAsCurrentFolder()
        {
            ClientManager.This.Application.ActiveExplorer().CurrentFolder = _folder;
        }

        /// <summary>
        /// To track QT folder's unread messages.
        /// </summary>
        public void TrackUnReadItems()
        {
            if (_unReadItems != null)
            {
                return;
            }
            
            _unReadItems = _folder.Items.Restrict("[Unread]=true");

            AttachUnReadItemsEventHandlers();
        }

        /// <summary>
        /// To be able to refresh the UnRead count on the dQ Ribbon Tab.
        /// </summary>
        private void AttachUnReadItemsEventHandlers()
        {
            ManageUnReadItemsEventHandlers(true);
        }

        /// <summary>
        /// Detach handlers for unread items.
        /// </summary>
        private void DetachUnReadItemsEventHandlers()
        {
            ManageUnReadItemsEventHandlers(false);
        }

        private void UpdateUnRead(object pItem)
        {
            UpdateUnRead();
        }

        /// <summary>
        /// For use with the dQ Ribbon Tab.
        /// </summary>
        public event IntDelegate UnReadChanged;

        /// <summary>
        /// Invokes UnReadChanged handlers.
        /// </summary>
        /// <param name="pUnReadCount"></param>
        private void UpdateUnRead(int pUnReadCount)
        {
            if (UnReadChanged != null)
            {
                UnReadChanged(pUnReadCount);
            }
        }

        private void UpdateUnRead()
        {
            if (UnReadChanged != null)
            {
                UnReadChanged(_unReadItems.Count);
            }
        }

    }
}
