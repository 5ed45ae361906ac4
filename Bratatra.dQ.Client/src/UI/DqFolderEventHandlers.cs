/*
 * Adds or removes the folder's handlers on two Outlook collections. Folder renames and additions
 * go to their own handlers, while item adds, changes and removals on the unread-items collection
 * all go to UpdateUnRead. Each method returns early when its collection is null, so it can run
 * before that collection is set.
 */
namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Hooks the folder up to Outlook's folder and item events.
    /// </summary>
    internal partial class DqFolder
    {
        private void ManageFolderEventHandlers(bool pIsAttached)
        {
            if (_folders == null)
            {
                return;
            }

            if (pIsAttached)
            {
                _folders.FolderChange += HandleFolderChange;
                _folders.FolderAdd += HandleFolderAdd;
            }
            else
            {
                _folders.FolderChange -= HandleFolderChange;
                _folders.FolderAdd -= HandleFolderAdd;
            }
        }

        private void ManageUnReadItemsEventHandlers(bool pIsAttached)
        {
            if (_unReadItems == null)
            {
                return;
            }

            if (pIsAttached)
            {
                _unReadItems.ItemAdd += UpdateUnRead;
                _unReadItems.ItemChange += UpdateUnRead;
                _unReadItems.ItemRemove += UpdateUnRead;
            }
            else
            {
                _unReadItems.ItemAdd -= UpdateUnRead;
                _unReadItems.ItemChange -= UpdateUnRead;
                _unReadItems.ItemRemove -= UpdateUnRead;
            }
        }
    }
}
