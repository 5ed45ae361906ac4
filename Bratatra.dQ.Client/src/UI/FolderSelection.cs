/*
 * Holds the folder a context-menu callback was raised for, with two flags computed from it, for
 * the commands to read.
 */
using Microsoft.Office.Interop.Outlook;
using Bratatra.dQ.Client.Extensions;

namespace Bratatra.dQ.Client.UI
{
    internal class FolderSelection : IContextMenu
    {
        public bool FromContextMenu
        {
            get;
            private set;
        }

        public MAPIFolder Folder
        {
            get;
            private set;
        }

        public bool IsModusFolder
        {
            get;
            private set;
        }

        public bool IsQTFolder
        {
            get;
            private set;
        }
      
        public FolderSelection(bool pFromContextMenu = false)
        {
            FromContextMenu = pFromContextMenu;
        }

        /// <summary>
        /// Both flags are recomputed on every call; a null folder sets both false without calling
        /// the extension checks.
        /// </summary>
        public void Update(MAPIFolder pFolder)
        {
            Folder = pFolder;
            IsModusFolder = Folder != null && Folder.IsAnyDqFolder();
            IsQTFolder = Folder != null && Folder.IsQuarantineFolder();
        }
    }
}
