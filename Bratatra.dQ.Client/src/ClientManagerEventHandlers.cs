/*
 * Hooks the add-in onto Outlook. Explorer and inspector windows that are already open are wrapped
 * by the Initialize methods, and ManageEventHandlers covers windows opened later, plus the context
 * menu and quit events. ManageNewEmailEventHandler separately watches new mail through NewMailEx
 * and through item additions to Inbox and Junk E-mail. Each detach branch removes exactly the
 * handlers its attach branch added.
 */
using Microsoft.Office.Interop.Outlook;

namespace Bratatra.dQ.Client
{
  /// <summary>
  /// Wraps Outlook's windows and hooks the add-in up to Outlook's events.
  /// </summary>
  internal partial class ClientManager
  {
    private void InitializeExplorers()
    {
      foreach (Explorer lExplorer in Application.Explorers)
      {
        CreateDqExplorer(lExplorer);
      }
    }

    private void InitializeInspectors()
    {
      foreach (Inspector lInspector in Application.Inspectors)
      {
        CreateDqInspector(lInspector);
      }
    }

    private void ManageEventHandlers(bool pIsAttached)
    {
      if (pIsAttached)
      {
        // The Explorers and Inspectors collections are kept in fields so their event subscriptions
        // stay alive and can be removed later from the same object.
        _explorers = Application.Explorers;
        _explorers.NewExplorer += CreateDqExplorer;
        _inspectors = Application.Inspectors;
        _inspectors.NewInspector += CreateDqInspector;
        Application.ItemContextMenuDisplay += HandleItemContextMenuDisplay;
        Application.FolderContextMenuDisplay += HandleFolderContextMenuDisplay;
        Application.StoreContextMenuDisplay += HandleStoreContextMenuDisplay;
        ((ApplicationEvents_11_Event)Application).Quit += Quit;
      }
      else
      {
        // These null checks let a detach run even when no attach came before; the
        // Application-level removals need no such guard.
        if (_explorers != null)
        {
          _explorers.NewExplorer -= CreateDqExplorer;
        }
        if (_inspectors != null)
        {
          _inspectors.NewInspector -= CreateDqInspector;
        }
        Application.ItemContextMenuDisplay -= HandleItemContextMenuDisplay;
        Application.FolderContextMenuDisplay -= HandleFolderContextMenuDisplay;
        Application.StoreContextMenuDisplay -= HandleStoreContextMenuDisplay;
        ((ApplicationEvents_11_Event)Application).Quit -= Quit;
        _explorers = null;
        _inspectors = null;
      }
    }

    private void ManageNewEmailEventHandler(bool pIsAttached)
    {
      // This guard makes repeated calls harmless: a second detach would otherwise dereference the
      // Items fields that the first detach set to null.
      if (pIsAttached == _isNewMailAttached)
      {
        return;
      }

      if (pIsAttached)
      {
        Application.NewMailEx += HandleNewMailReceived;
        // The Items are kept in fields so their events stay alive.
        _inboxFolder = Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
        _inboxFolderItems = _inboxFolder.Items;
        _inboxFolderItems.ItemAdd += HandleInboxAdd;
        // The verification mail may be filtered into Junk E-mail, where NewMailEx is not raised.
        _junkFolder = Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderJunk);
        _junkFolderItems = _junkFolder.Items;
        _junkFolderItems.ItemAdd += HandleJunkAdd;
      }
      else
      {
        Application.NewMailEx -= HandleNewMailReceived;
        _inboxFolderItems.ItemAdd -= HandleInboxAdd;
        _junkFolderItems.ItemAdd -= HandleJunkAdd;
        _inboxFolderItems = null;
        _junkFolderItems = null;
        _inboxFolder = null;
        _junkFolder = null;
      }
      // The flag is recorded only after every step of the branch has run.
      _isNewMailAttached = pIsAttached;
    }
  }
}
