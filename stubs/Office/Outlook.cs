// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), which can't be had here:
// only the members the add-in calls. It does the work of a mail program: stores kept in memory and
// in their store files, folders and items with EntryIDs that stay the same across runs, Outlook's
// events, and mail through a mail-drop folder of .eml files shared with the quarantine server.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using MimeKit;

namespace Microsoft.Office.Interop.Outlook
{
    #region enums

    public enum OlItemType { olMailItem = 0, olPostItem = 6 }
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderInbox = 6, olFolderJunk = 23 }
    public enum OlUserPropertyType { olText = 1, olDateTime = 5, olYesNo = 6, olInteger = 20 }
    public enum OlStoreType { olStoreUnicode = 2 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2 }
    public enum OlAttachmentType { olByValue = 1 }
    public enum OlViewType { olTableView = 0 }
    public enum OlViewSaveOption { olViewSaveOptionThisFolderEveryone = 0 }

    #endregion

    #region delegates

    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(CommandBar CommandBar, Selection Selection);
    public delegate void ApplicationEvents_11_FolderContextMenuDisplayEventHandler(CommandBar CommandBar, MAPIFolder Folder);
    public delegate void ApplicationEvents_11_StoreContextMenuDisplayEventHandler(CommandBar CommandBar, Store Store);
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();
    public delegate void FoldersEvents_FolderAddEventHandler(MAPIFolder Folder);
    public delegate void FoldersEvents_FolderChangeEventHandler(MAPIFolder Folder);

    #endregion

    #region application

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    /// <summary>
    /// The root object: the session of one user, its explorers and inspectors.
    /// </summary>
    public class Application : ApplicationEvents_11_Event
    {
        public Application(string pSmtpAddress, string pDataFolder, string pMailDropFolder)
        {
            // The version is fixed in this stub, while Outlook reports the build that is
            // installed.
            Version = "16.0.0.0";
            Session = new NameSpace(this, pSmtpAddress, pDataFolder, pMailDropFolder);
            Explorers = new Explorers(this);
            Inspectors = new Inspectors();
        }

        public string Version { get; private set; }
        public NameSpace Session { get; private set; }
        public Explorers Explorers { get; private set; }
        public Inspectors Inspectors { get; private set; }

        public event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;
        public event ApplicationEvents_11_FolderContextMenuDisplayEventHandler FolderContextMenuDisplay;
        public event ApplicationEvents_11_StoreContextMenuDisplayEventHandler StoreContextMenuDisplay;
        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        private event ApplicationEvents_11_QuitEventHandler QuitEvent;
        event ApplicationEvents_11_QuitEventHandler ApplicationEvents_11_Event.Quit { add { QuitEvent += value; } remove { QuitEvent -= value; } }

        /// <summary>
        /// Type is ignored here; Outlook supports only the "MAPI" name space.
        /// </summary>
        public NameSpace GetNamespace(string Type) { return Session; }

        public dynamic CreateItem(OlItemType ItemType)
        {
            return ItemType == OlItemType.olPostItem ? (object)new PostItem(this) : new MailItem(this);
        }

        /// <summary>
        /// This stub returns the first explorer opened, where Outlook returns the topmost one; both
        /// give null when none is open.
        /// </summary>
        public Explorer ActiveExplorer() { return Explorers.Count == 0 ? null : Explorers[1]; }

        #region raised by the host

        public void RaiseItemContextMenuDisplay(CommandBar pCommandBar, Selection pSelection) { ItemContextMenuDisplay?.Invoke(pCommandBar, pSelection); }
        public void RaiseFolderContextMenuDisplay(CommandBar pCommandBar, MAPIFolder pFolder) { FolderContextMenuDisplay?.Invoke(pCommandBar, pFolder); }
        public void RaiseStoreContextMenuDisplay(CommandBar pCommandBar, Store pStore) { StoreContextMenuDisplay?.Invoke(pCommandBar, pStore); }
        public void RaiseQuit() { QuitEvent?.Invoke(); }
        internal void RaiseNewMailEx(string pEntryIds) { NewMailEx?.Invoke(pEntryIds); }

        #endregion
    }

    /// <summary>
    /// The MAPI session: the user's mailbox store and the stores added to it.
    /// </summary>
    public class NameSpace
    {
        private readonly Application _application;
        private readonly string _mailDropFolder;
        private readonly List<Store> _stores = new List<Store>();

        internal NameSpace(Application pApplication, string pSmtpAddress, string pDataFolder, string pMailDropFolder)
        {
            _application = pApplication;
            _mailDropFolder = pMailDropFolder;
            SmtpAddress = pSmtpAddress;
            Directory.CreateDirectory(pDataFolder);
            Directory.CreateDirectory(pMailDropFolder);
            Store lMailbox = Store.Open(Path.Combine(pDataFolder, "Mailbox.store"), pSmtpAddress, this);
            foreach (string lName in new[] { "Inbox", "Junk E-mail", "Deleted Items", "Outbox", "Sent Items" })
            {
                if (lMailbox.Root.Folders.Find(lName) == null)
                    lMailbox.Root.Folders.Add(lName);
            }
            _stores.Add(lMailbox);
            Accounts = new Accounts(new Account { SmtpAddress = pSmtpAddress });
            SyncObjects = new SyncObjects(new SyncObject(this));
        }

        internal string SmtpAddress { get; private set; }
        internal Application Application { get { return _application; } }
        internal Store Mailbox { get { return _stores[0]; } }

        public object MAPIOBJECT { get { return this; } }
        public Accounts Accounts { get; private set; }
        public SyncObjects SyncObjects { get; private set; }
        public Stores Stores { get { return new Stores(_stores); } }

        public Folders Folders
        {
            get { return new Folders(null, _stores.Select(lStore => (MAPIFolder)lStore.Root).ToList()); }
        }

        /// <summary>
        /// Does nothing in this stub: the session is ready from construction, whatever profile and
        /// password are passed.
        /// </summary>
        public void Logon(object Profile, object Password, object ShowDialog, object NewSession) { }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            switch (FolderType)
            {
                case OlDefaultFolders.olFolderInbox: return Mailbox.Root.Folders.Find("Inbox");
                case OlDefaultFolders.olFolderJunk: return Mailbox.Root.Folders.Find("Junk E-mail");
                case OlDefaultFolders.olFolderDeletedItems: return Mailbox.Root.Folders.Find("Deleted Items");
                // Any other type gives the Outbox here, while Outlook returns the folder of the
                // type asked for, such as Sent Items or the calendar.
                default: return Mailbox.Root.Folders.Find("Outbox");
            }
        }

        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null)
        {
            MAPIFolder lFolder = _stores.Select(lStore => lStore.Root.FindFolder(EntryIDFolder)).FirstOrDefault(lFound => lFound != null);
            if (lFolder == null)
                throw new COMException("The folder was not found.", unchecked((int)0x8004010F));
            return lFolder;
        }

        /// <summary>
        /// EntryIDStore is ignored and every store is searched, and only mail items can be found,
        /// while Outlook also returns posts, contacts and other item kinds.
        /// </summary>
        public dynamic GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            MailItem lItem = _stores.Select(lStore => lStore.Root.FindItem(EntryIDItem)).FirstOrDefault(lFound => lFound != null);
            if (lItem == null)
                throw new COMException("The item was not found.", unchecked((int)0x8004010F));
            return lItem;
        }

        /// <summary>
        /// Opens the store kept in the file, or creates it, and adds it to the session.
        /// </summary>
        public void AddStoreEx(object Store, OlStoreType Type)
        {
            // The file here holds the folder tree serialized with BinaryFormatter, not a PST as
            // Outlook writes, and Type is ignored; adding a path that is already open does
            // nothing.
            string lPath = (string)Store;
            if (_stores.Any(lStore => lStore.FilePath == lPath))
                return;
            Store lStore2 = Interop.Outlook.Store.Open(lPath, Path.GetFileNameWithoutExtension(lPath), this);
            if (lStore2.Root.Folders.Find("Deleted Items") == null)
                lStore2.Root.Folders.Add("Deleted Items");
            _stores.Add(lStore2);
        }

        /// <summary>
        /// Detaches the store of that root folder; its file keeps its folders and items.
        /// </summary>
        public void RemoveStore(MAPIFolder Folder)
        {
            Store lStore = _stores.FirstOrDefault(lFound => lFound.Root == Folder);
            if (lStore == null || lStore == Mailbox)
                throw new COMException("The store can't be removed.");
            lStore.Save();
            _stores.Remove(lStore);
        }

        /// <summary>
        /// Saves every store in its file.
        /// </summary>
        public void SaveStores()
        {
            _stores.ForEach(lStore => lStore.Save());
        }

        public Recipient CreateRecipient(string RecipientName) { return new Recipient(RecipientName); }

        /// <summary>
        /// Imports the mails of the mail drop addressed to the user into the Inbox.
        /// </summary>
        public void SendAndReceive(bool showProgressDialog)
        {
            // Only receives, and only from the mail drop rather than from an account, and
            // showProgressDialog is ignored, while Outlook sends and receives through every
            // account. Files addressed to others stay in the drop, and each imported file is
            // deleted.
            List<string> lEntryIds = new List<string>();
            MAPIFolder lInbox = GetDefaultFolder(OlDefaultFolders.olFolderInbox);
            foreach (string lFile in Directory.GetFiles(_mailDropFolder, "*.eml").OrderBy(lName => lName))
            {
                MimeMessage lMessage;
                try
                {
                    lMessage = MimeMessage.Load(lFile);
                }
                catch (IOException)
                {
                    continue;
                }
                if (!lMessage.To.Mailboxes.Any(lTo => string.Equals(lTo.Address, SmtpAddress, StringComparison.OrdinalIgnoreCase)))
                    continue;

                MailItem lItem = MailItem.FromMime(_application, lMessage, File.ReadAllText(lFile));
                File.Delete(lFile);
                lInbox.AddItem(lItem);
                lEntryIds.Add(lItem.EntryID);
            }
            if (lEntryIds.Count > 0)
                _application.RaiseNewMailEx(string.Join(",", lEntryIds));
        }

        internal void Drop(MimeMessage pMessage)
        {
            pMessage.WriteTo(Path.Combine(_mailDropFolder, string.Format("{0:yyyyMMddHHmmssfff}-{1}.eml", DateTime.UtcNow, Guid.NewGuid().ToString("N"))));
        }
    }

    public class SyncObjects
    {
        private readonly SyncObject _syncObject;
        internal SyncObjects(SyncObject pSyncObject) { _syncObject = pSyncObject; }
        /// <summary>
        /// Count is always 1 and any index returns the same object here, while Outlook has one sync
        /// object per send/receive group and throws for an index out of range.
        /// </summary>
        public int Count { get { return 1; } }
        public SyncObject this[object Index] { get { return _syncObject; } }
    }

    public class SyncObject
    {
        private readonly NameSpace _session;
        internal SyncObject(NameSpace pSession) { _session = pSession; }
        /// <summary>
        /// Start runs the import at once and raises no SyncStart or SyncEnd, while Outlook
        /// synchronizes in the background and raises those events.
        /// </summary>
        public void Start() { _session.SendAndReceive(false); }
    }

    public class Accounts
    {
        private readonly Account[] _accounts;
        internal Accounts(params Account[] pAccounts) { _accounts = pAccounts; }
        public int Count { get { return _accounts.Length; } }
        public Account this[object Index] { get { return _accounts[(int)Index - 1]; } }
    }

    public class Account
    {
        public string SmtpAddress { get; internal set; }
    }

    public class Recipient
    {
        internal Recipient(string pName) { AddressEntry = new AddressEntry(pName); }
        public AddressEntry AddressEntry { get; private set; }
    }

    public class AddressEntry
    {
        private readonly string _address;
        internal AddressEntry(string pAddress) { _address = pAddress; }

        /// <summary>
        /// There is no Exchange server here: like Outlook for an SMTP address, there is no user.
        /// </summary>
        public ExchangeUser GetExchangeUser() { return _address.Contains("@") ? null : new ExchangeUser { PrimarySmtpAddress = _address }; }
    }

    public class ExchangeUser
    {
        public string PrimarySmtpAddress { get; internal set; }
    }

    #endregion

    #region stores and folders

    /// <summary>
    /// A store: a root folder and everything under it, kept in its file.
    /// </summary>
    public class Store
    {
        private Store() { }

        public string StoreID { get; private set; }
        public string FilePath { get; private set; }
        public string DisplayName { get { return Root.Name; } }
        public PropertyAccessor PropertyAccessor { get; private set; }
        internal Folder Root { get; private set; }

        public MAPIFolder GetRootFolder() { return Root; }

        internal static Store Open(string pPath, string pName, NameSpace pSession)
        {
            Store lStore = new Store { FilePath = pPath, PropertyAccessor = new PropertyAccessor() };
            if (File.Exists(pPath))
            {
                using (FileStream lFile = File.OpenRead(pPath))
                    lStore.Root = (Folder)new BinaryFormatter().Deserialize(lFile);
            }
            else
                lStore.Root = new Folder(pName);
            lStore.StoreID = lStore.Root.EntryID;
            lStore.Root.Attach(lStore, pSession, null);
            lStore.Root.Folders.Added += lFolder =>
            {
                if (lFolder.Name == "Deleted Items")
                    lStore.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x35E30102", PropertyAccessor.StringToBinary(lFolder.EntryID));
            };
            MAPIFolder lDeleted = lStore.Root.Folders.Find("Deleted Items");
            if (lDeleted != null)
                lStore.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x35E30102", PropertyAccessor.StringToBinary(lDeleted.EntryID));
            lStore.Save();
            return lStore;
        }

        internal void Save()
        {
            using (FileStream lFile = File.Create(FilePath))
                new BinaryFormatter().Serialize(lFile, Root);
        }
    }

    public class Stores : IEnumerable
    {
        private readonly List<Store> _stores;
        internal Stores(List<Store> pStores) { _stores = pStores.ToList(); }
        public int Count { get { return _stores.Count; } }
        public Store this[object Index] { get { return _stores[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return _stores.GetEnumerator(); }
    }

    /// <summary>
    /// A folder of a store, with its sub-folders, items and views.
    /// </summary>
    [Serializable]
    public class MAPIFolder
    {
        private readonly List<MailItem> _items = new List<MailItem>();
        [NonSerialized] private List<Items> _views;
        [NonSerialized] private Store _store;
        [NonSerialized] private NameSpace _session;
        private string _name;

        internal MAPIFolder(string pName)
        {
            _name = pName;
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Folders = new Folders(this, new List<MAPIFolder>());
            PropertyAccessor = new PropertyAccessor();
            Views = new Views();
        }

        public string EntryID { get; private set; }
        public Folders Folders { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public Views Views { get; private set; }
        public Store Store { get { return _store; } }
        internal NameSpace Session { get { return _session; } }
        internal MAPIFolder ParentFolder { get; private set; }
        internal object CustomIcon { get; private set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                if (ParentFolder != null)
                    ParentFolder.Folders.RaiseFolderChange(this);
            }
        }

        /// <summary>
        /// The parent folder, or the session for a store's root.
        /// </summary>
        public object Parent { get { return ParentFolder ?? (object)_session; } }

        /// <summary>
        /// Returns a new view on each read, as Outlook does. Here, though, subscribing an event
        /// registers the view with its folder, which keeps the view and its events alive after the
        /// caller drops it, while Outlook stops raising events for an Items object that is no
        /// longer referenced.
        /// </summary>
        public Items Items { get { return new Items(this, null); } }

        public int UnReadItemCount { get { return _items.Count(lItem => lItem.UnRead); } }

        /// <summary>
        /// Filter and TableContents are ignored, so every item in the folder becomes a row.
        /// </summary>
        public Table GetTable(object Filter = null, object TableContents = null) { return new Table(_items.ToList()); }

        public void SetCustomIcon(stdole.StdPicture Picture) { CustomIcon = Picture; }

        internal IEnumerable<MailItem> AllItems { get { return _items; } }

        internal List<Items> ItemsViews { get { return _views ?? (_views = new List<Items>()); } }

        internal void Attach(Store pStore, NameSpace pSession, MAPIFolder pParent)
        {
            _store = pStore;
            _session = pSession;
            ParentFolder = pParent;
            Folders.Attach(this);
            foreach (MailItem lItem in _items)
                lItem.Attach(this, pSession.Application);
            foreach (MAPIFolder lFolder in Folders)
                lFolder.Attach(pStore, pSession, this);
        }

        internal void AddItem(MailItem pItem)
        {
            pItem.Attach(this, _session.Application);
            _items.Add(pItem);
            foreach (Items lView in ItemsViews.ToList())
                lView.RaiseAdd(pItem);
        }

        internal void RemoveItem(MailItem pItem)
        {
            if (!_items.Remove(pItem))
                return;
            foreach (Items lView in ItemsViews.ToList())
                lView.RaiseRemove(pItem);
        }

        internal void ChangeItem(MailItem pItem)
        {
            foreach (Items lView in ItemsViews.ToList())
                lView.RaiseChange(pItem);
        }

        internal MAPIFolder FindFolder(string pEntryId)
        {
            return EntryID == pEntryId ? this : Folders.Select(lFolder => lFolder.FindFolder(pEntryId)).FirstOrDefault(lFound => lFound != null);
        }

        internal MailItem FindItem(string pEntryId)
        {
            return _items.FirstOrDefault(lItem => lItem.EntryID == pEntryId)
                ?? Folders.Select(lFolder => lFolder.FindItem(pEntryId)).FirstOrDefault(lFound => lFound != null);
        }
    }

    [Serializable]
    public class Folder : MAPIFolder
    {
        internal Folder(string pName) : base(pName) { }
    }

    [Serializable]
    public class Folders : IEnumerable<MAPIFolder>
    {
        private readonly List<MAPIFolder> _folders;
        [NonSerialized] private MAPIFolder _owner;
        [field: NonSerialized] public event FoldersEvents_FolderAddEventHandler FolderAdd;
        [field: NonSerialized] public event FoldersEvents_FolderChangeEventHandler FolderChange;
        [field: NonSerialized] internal event Action<MAPIFolder> Added;

        internal Folders(MAPIFolder pOwner, List<MAPIFolder> pFolders)
        {
            _owner = pOwner;
            _folders = pFolders;
        }

        internal void Attach(MAPIFolder pOwner) { _owner = pOwner; }

        public int Count { get { return _folders.Count; } }

        public MAPIFolder this[object Index]
        {
            // A name that matches no folder gives null here, unlike Outlook, which throws.
            get { return Index is string ? Find((string)Index) : _folders[(int)Index - 1]; }
        }

        public MAPIFolder Add(string Name, object Type = null)
        {
            // A duplicate name is added here as a second folder, while Outlook throws when a
            // folder of that name already exists.
            Folder lFolder = new Folder(Name);
            _folders.Add(lFolder);
            if (_owner != null && _owner.Session != null)
                lFolder.Attach(_owner.Store, _owner.Session, _owner);
            Added?.Invoke(lFolder);
            FolderAdd?.Invoke(lFolder);
            return lFolder;
        }

        public void Remove(int Index) { _folders.RemoveAt(Index - 1); }

        internal MAPIFolder Find(string pName) { return _folders.FirstOrDefault(lFolder => lFolder.Name == pName); }

        internal void RaiseFolderChange(MAPIFolder pFolder) { FolderChange?.Invoke(pFolder); }

        public IEnumerator<MAPIFolder> GetEnumerator() { return _folders.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// The items of a folder, or those a Restrict filter lets through; a live view that raises
    /// the folder's item events.
    /// </summary>
    public class Items : IEnumerable
    {
        private readonly MAPIFolder _folder;
        private readonly Func<MailItem, bool> _filter;
        private ItemsEvents_ItemAddEventHandler _itemAdd;
        private ItemsEvents_ItemChangeEventHandler _itemChange;
        private ItemsEvents_ItemRemoveEventHandler _itemRemove;
        private readonly HashSet<MailItem> _matching = new HashSet<MailItem>();

        internal Items(MAPIFolder pFolder, Func<MailItem, bool> pFilter)
        {
            _folder = pFolder;
            _filter = pFilter ?? (lItem => true);
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd { add { Watch(); _itemAdd += value; } remove { _itemAdd -= value; } }
        public event ItemsEvents_ItemChangeEventHandler ItemChange { add { Watch(); _itemChange += value; } remove { _itemChange -= value; } }
        public event ItemsEvents_ItemRemoveEventHandler ItemRemove { add { Watch(); _itemRemove += value; } remove { _itemRemove -= value; } }

        private List<MailItem> Current { get { return _folder.AllItems.Where(_filter).ToList(); } }

        public int Count { get { return Current.Count; } }

        public dynamic this[object Index] { get { return Current[(int)Index - 1]; } }

        /// <summary>
        /// Keeps the items that match a filter of the form [Property]=value (true, false, a number
        /// or a quoted text), several joined by AND.
        /// </summary>
        public Items Restrict(string Filter)
        {
            List<Func<MailItem, bool>> lConditions = new List<Func<MailItem, bool>>();
            // Only [Property]=value terms are read, and OR, NOT, <, > and anything else between
            // them are skipped, so "[A]=1 OR [B]=2" keeps only items with both. Values are
            // compared as case-insensitive text, while Outlook's Jet and DASL filters support all
            // of these.
            foreach (Match lMatch in Regex.Matches(Filter, @"\[(\w+)\]\s*=\s*('(?:[^']|'')*'|\S+)"))
            {
                string lProperty = lMatch.Groups[1].Value;
                string lValue = lMatch.Groups[2].Value;
                lValue = lValue.StartsWith("'") ? lValue.Substring(1, lValue.Length - 2).Replace("''", "'") : lValue;
                lConditions.Add(lItem => string.Equals(Convert.ToString(typeof(MailItem).GetProperty(lProperty, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).GetValue(lItem, null)), lValue, StringComparison.OrdinalIgnoreCase));
            }
            Func<MailItem, bool> lFilter = _filter;
            return new Items(_folder, lItem => lFilter(lItem) && lConditions.All(lCondition => lCondition(lItem)));
        }

        private void Watch()
        {
            if (_folder.ItemsViews.Contains(this))
                return;
            _matching.UnionWith(Current);
            _folder.ItemsViews.Add(this);
        }

        internal void RaiseAdd(MailItem pItem)
        {
            if (_filter(pItem) && _matching.Add(pItem))
                _itemAdd?.Invoke(pItem);
        }

        internal void RaiseChange(MailItem pItem)
        {
            bool lMatches = _filter(pItem);
            if (lMatches && _matching.Add(pItem))
                _itemAdd?.Invoke(pItem);
            else if (lMatches)
                _itemChange?.Invoke(pItem);
            else if (_matching.Remove(pItem))
                _itemRemove?.Invoke();
        }

        internal void RaiseRemove(MailItem pItem)
        {
            if (_matching.Remove(pItem))
                _itemRemove?.Invoke();
        }

        public IEnumerator GetEnumerator() { return Current.GetEnumerator(); }
    }

    /// <summary>
    /// The rows of a folder's items, with the columns asked for: EntryID, an item property, or a
    /// user property by its schema name.
    /// </summary>
    public class Table
    {
        private readonly List<MailItem> _items;
        /// <summary>
        /// The columns start empty here, while an Outlook table starts with default columns such as
        /// EntryID and Subject.
        /// </summary>
        internal Table(List<MailItem> pItems) { _items = pItems; Columns = new Columns(); }

        public Columns Columns { get; private set; }
        public int GetRowCount() { return _items.Count; }

        public object GetArray(int MaxRows)
        {
            // Always reads from the first row: with 250 items and MaxRows 100, every call gives
            // the same first 100 rows, while Outlook's table moves its current row on, so the next
            // call returns rows 101 to 200.
            int lRows = Math.Min(MaxRows, _items.Count);
            object[,] lArray = new object[lRows, Columns.Names.Count];
            for (int i = 0; i < lRows; i++)
                for (int j = 0; j < Columns.Names.Count; j++)
                    lArray[i, j] = _items[i].GetColumn(Columns.Names[j]);
            return lArray;
        }
    }

    public class Columns
    {
        internal readonly List<string> Names = new List<string>();
        public void RemoveAll() { Names.Clear(); }
        public object Add(string Name) { Names.Add(Name); return Name; }
    }

    [Serializable]
    public class View
    {
        public string Name { get; internal set; }
        public string XML { get; set; }
        internal string DefaultXML { get; set; }
        internal bool Applied { get; private set; }
        public void Reset() { XML = DefaultXML; }
        public void Apply() { Applied = true; }
    }

    [Serializable]
    public class Views : IEnumerable
    {
        private readonly List<View> _views = new List<View>();

        public View Add(string Name, OlViewType ViewType, OlViewSaveOption SaveOption)
        {
            // Outlook's table view: its columns, its sort order and its arrangement.
            string lXml = "<?xml version=\"1.0\"?><view type=\"table\"><viewname>" + Name + "</viewname><viewstyle>table-layout:fixed</viewstyle>"
                + "<column><heading>From</heading><prop>urn:schemas:httpmail:fromname</prop><type>string</type><width>120</width></column>"
                + "<column><heading>Subject</heading><prop>urn:schemas:httpmail:subject</prop><type>string</type><width>300</width></column>"
                + "<column><heading>Received</heading><prop>urn:schemas:httpmail:datereceived</prop><type>datetime</type><width>120</width></column>"
                + "<column><heading>Size</heading><prop>http://schemas.microsoft.com/mapi/id/{00020328-0000-0000-C000-000000000046}/8ff00003</prop><type>i4</type><width>60</width></column>"
                + "<orderby><order><heading>Received</heading><prop>urn:schemas:httpmail:datereceived</prop><type>datetime</type><sort>desc</sort></order></orderby>"
                + "<arrangement><autogroup>1</autogroup><collapsed>0</collapsed></arrangement></view>";
            View lView = new View { Name = Name, XML = lXml, DefaultXML = lXml };
            _views.Add(lView);
            return lView;
        }

        public int Count { get { return _views.Count; } }
        public IEnumerator GetEnumerator() { return _views.ToList().GetEnumerator(); }
    }

    #endregion

    #region items

    /// <summary>
    /// Named properties by their schema name; a property that is not set throws as MAPI does.
    /// </summary>
    [Serializable]
    public class PropertyAccessor
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            object lValue;
            if (!_properties.TryGetValue(SchemaName, out lValue))
                throw new COMException("The property is not set.", unchecked((int)0x8004010F));
            return lValue;
        }

        public void SetProperty(string SchemaName, object Value) { _properties[SchemaName] = Value; }

        public string BinaryToString(object Value)
        {
            return string.Concat(((byte[])Value).Select(lByte => lByte.ToString("X2")));
        }

        internal static byte[] StringToBinary(string pHex)
        {
            return Enumerable.Range(0, pHex.Length / 2).Select(i => Convert.ToByte(pHex.Substring(i * 2, 2), 16)).ToArray();
        }
    }

    [Serializable]
    public class UserProperty
    {
        public string Name { get; internal set; }
        public OlUserPropertyType Type { get; internal set; }
        public dynamic Value { get; set; }
    }

    [Serializable]
    public class UserProperties : IEnumerable
    {
        private readonly List<UserProperty> _properties = new List<UserProperty>();

        public int Count { get { return _properties.Count; } }

        public UserProperty this[object Index]
        {
            get { return Index is string ? _properties.FirstOrDefault(lProperty => lProperty.Name == (string)Index) : _properties[(int)Index - 1]; }
        }

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty lProperty = this[Name];
            if (lProperty == null)
                _properties.Add(lProperty = new UserProperty { Name = Name, Type = Type });
            return lProperty;
        }

        public IEnumerator GetEnumerator() { return _properties.GetEnumerator(); }
    }

    [Serializable]
    public class FormDescription
    {
        public string Icon { get; set; }
        public string MiniIcon { get; set; }
    }

    [Serializable]
    public class Attachment
    {
        public string FileName { get; internal set; }
        public string DisplayName { get; internal set; }
        public byte[] Content { get; internal set; }
    }

    [Serializable]
    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> _attachments = new List<Attachment>();

        public int Count { get { return _attachments.Count; } }

        public Attachment this[object Index] { get { return _attachments[(int)Index - 1]; } }

        /// <summary>
        /// Attaches a file by its path, or a mail item as a message.
        /// </summary>
        public object Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            Attachment lAttachment;
            _MailItem lMailItem = Source as _MailItem;
            if (lMailItem != null)
            {
                using (MemoryStream lStream = new MemoryStream())
                {
                    lMailItem.ToMime().WriteTo(lStream);
                    // A mail item is attached here as an .eml of its MIME form, named from its
                    // subject, while Outlook embeds the item itself; Type and Position are
                    // ignored.
                    lAttachment = new Attachment { FileName = (lMailItem.Subject ?? "message") + ".eml", Content = lStream.ToArray() };
                }
            }
            else
            {
                string lPath = (string)Source;
                lAttachment = new Attachment { FileName = Path.GetFileName(lPath), Content = File.ReadAllBytes(lPath) };
            }
            lAttachment.DisplayName = DisplayName as string ?? lAttachment.FileName;
            _attachments.Add(lAttachment);
            return lAttachment;
        }

        public IEnumerator GetEnumerator() { return _attachments.GetEnumerator(); }
    }

    /// <summary>
    /// A mail: what the add-in reads and writes of it, kept in its folder's store.
    /// </summary>
    [Serializable]
    public class _MailItem
    {
        [NonSerialized] private Application _application;
        [NonSerialized] private MAPIFolder _folder;
        private bool _unRead;

        internal _MailItem(Application pApplication)
        {
            _application = pApplication;
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant() + "00";
            Attachments = new Attachments();
            UserProperties = new UserProperties();
            PropertyAccessor = new PropertyAccessor();
            FormDescription = new FormDescription();
            ReceivedTime = DateTime.Now;
            SenderEmailType = "SMTP";
            BodyFormat = OlBodyFormat.olFormatPlain;
        }

        public string EntryID { get; private set; }
        public Attachments Attachments { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public FormDescription FormDescription { get; private set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; }
        public string To { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; }
        public string SentOnBehalfOfName { get; set; }
        public DateTime ReceivedTime { get; set; }
        public string MessageClass { get; set; }

        public bool UnRead
        {
            get { return _unRead; }
            set
            {
                _unRead = value;
                if (_folder != null)
                    _folder.ChangeItem((MailItem)this);
            }
        }

        public dynamic Parent { get { return _folder; } }

        internal MAPIFolder Folder { get { return _folder; } }

        internal void Attach(MAPIFolder pFolder, Application pApplication)
        {
            _folder = pFolder;
            _application = pApplication;
        }

        public void Save()
        {
            // Save here only raises the folder's change events, and the item reaches the store
            // file only when the store is saved, while Outlook's Save writes the item to its
            // store.
            if (_folder != null)
                _folder.ChangeItem((MailItem)this);
        }

        /// <summary>
        /// Moves the item to Deleted Items of its store, or removes it when it is there already.
        /// </summary>
        public void Delete()
        {
            if (_folder == null)
                return;
            MAPIFolder lDeleted = _folder.Store.Root.Folders.Find("Deleted Items");
            MAPIFolder lFrom = _folder;
            lFrom.RemoveItem((MailItem)this);
            if (lDeleted != null && lDeleted != lFrom)
                lDeleted.AddItem((MailItem)this);
            else
                _folder = null;
        }

        public object Move(MAPIFolder DestFldr)
        {
            if (_folder != null)
                _folder.RemoveItem((MailItem)this);
            // The same object is returned and keeps its EntryID, while Outlook returns the moved
            // item, whose EntryID changes when it moves to another store.
            DestFldr.AddItem((MailItem)this);
            return this;
        }

        /// <summary>
        /// Writes the item to the mail drop, as an .eml with its attachments.
        /// </summary>
        public void Send()
        {
            // The message goes straight to the mail drop and the item leaves its folder, with no
            // copy in Sent Items, while Outlook queues it in the Outbox and by default keeps a
            // sent copy.
            _application.Session.Drop(ToMime());
            if (_folder != null)
                _folder.RemoveItem((MailItem)this);
        }

        public void SaveAs(string Path, object Type = null)
        {
            // Always writes MIME, whatever Type or file extension is given, while Outlook's
            // default format is .msg.
            ToMime().WriteTo(Path);
        }

        internal MimeMessage ToMime()
        {
            MimeMessage lMessage = new MimeMessage();
            lMessage.From.Add(MailboxAddress.Parse(SenderEmailAddress ?? _application.Session.SmtpAddress));
            foreach (string lTo in (To ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                lMessage.To.Add(MailboxAddress.Parse(lTo.Trim()));
            lMessage.Subject = Subject ?? string.Empty;
            lMessage.Date = ReceivedTime;
            BodyBuilder lBody = new BodyBuilder { TextBody = Body ?? string.Empty, HtmlBody = BodyFormat == OlBodyFormat.olFormatHTML ? HTMLBody : null };
            foreach (Attachment lAttachment in Attachments)
                lBody.Attachments.Add(lAttachment.FileName, lAttachment.Content);
            lMessage.Body = lBody.ToMessageBody();
            return lMessage;
        }

        internal object GetColumn(string pName)
        {
            if (pName == "EntryID")
                return EntryID;
            // Any other column is read as the user property named by the text after the last '/':
            // a name ending in "/Score" reads Score, and "Subject", having no '/', reads a user
            // property called Subject, so built-in properties give null here.
            UserProperty lProperty = UserProperties[pName.Substring(pName.LastIndexOf('/') + 1)];
            return lProperty == null || lProperty.Value == null ? null : Convert.ToString(lProperty.Value);
        }
    }

    [Serializable]
    public class MailItem : _MailItem
    {
        internal MailItem(Application pApplication) : base(pApplication) { }

        internal static MailItem FromMime(Application pApplication, MimeMessage pMessage, string pRaw)
        {
            MailItem lItem = new MailItem(pApplication)
            {
                Subject = pMessage.Subject,
                Body = pMessage.TextBody ?? string.Empty,
                HTMLBody = pMessage.HtmlBody,
                BodyFormat = pMessage.HtmlBody != null ? OlBodyFormat.olFormatHTML : OlBodyFormat.olFormatPlain,
                To = string.Join("; ", pMessage.To.Mailboxes.Select(lTo => lTo.Address)),
                SenderEmailAddress = pMessage.From.Mailboxes.Select(lFrom => lFrom.Address).FirstOrDefault(),
                ReceivedTime = DateTime.Now
            };
            lItem.SentOnBehalfOfName = lItem.SenderEmailAddress;
            lItem.UnRead = true;
            int lEnd = pRaw.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (lEnd < 0)
                lEnd = pRaw.IndexOf("\n\n", StringComparison.Ordinal);
            lItem.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x007D001E", lEnd < 0 ? pRaw : pRaw.Substring(0, lEnd));
            foreach (MimePart lPart in pMessage.Attachments.OfType<MimePart>())
            {
                using (MemoryStream lStream = new MemoryStream())
                {
                    lPart.Content.DecodeTo(lStream);
                    string lFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), lPart.FileName ?? "attachment");
                    Directory.CreateDirectory(Path.GetDirectoryName(lFile));
                    File.WriteAllBytes(lFile, lStream.ToArray());
                    lItem.Attachments.Add(lFile);
                }
            }
            return lItem;
        }
    }

    /// <summary>
    /// A post; moved into a folder it becomes a mail item there.
    /// </summary>
    public class PostItem
    {
        private readonly Application _application;
        internal PostItem(Application pApplication) { _application = pApplication; }

        public string MessageClass { get; set; }

        public dynamic Move(MAPIFolder DestFldr)
        {
            MailItem lItem = new MailItem(_application) { MessageClass = MessageClass };
            DestFldr.AddItem(lItem);
            return lItem;
        }
    }

    #endregion

    #region windows

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    /// <summary>
    /// A main window: its folder, its selection and its command bars.
    /// </summary>
    public class Explorer : ExplorerEvents_10_Event
    {
        private MAPIFolder _currentFolder;
        private readonly Application _application;

        internal Explorer(Application pApplication, MAPIFolder pFolder)
        {
            _application = pApplication;
            _currentFolder = pFolder;
            Selection = new Selection(new List<object>());
            CommandBars = new CommandBars();
        }

        public CommandBars CommandBars { get; private set; }
        public Selection Selection { get; private set; }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        private event ExplorerEvents_10_CloseEventHandler CloseEvent;
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add { CloseEvent += value; } remove { CloseEvent -= value; } }

        /// <summary>
        /// Switching the folder clears the selection and raises FolderSwitch; null keeps the folder.
        /// </summary>
        public MAPIFolder CurrentFolder
        {
            get { return _currentFolder; }
            set
            {
                if (value == null)
                    return;
                _currentFolder = value;
                FolderSwitch?.Invoke();
                Select(new object[0]);
            }
        }

        /// <summary>
        /// Selects the items, as the user would, and raises SelectionChange.
        /// </summary>
        public void Select(IEnumerable<object> pItems)
        {
            Selection = new Selection(pItems.ToList());
            SelectionChange?.Invoke();
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        public void Close()
        {
            CloseEvent?.Invoke();
            _application.Explorers.Remove(this);
        }
    }

    public class Explorers : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Explorer> _explorers = new List<Explorer>();
        internal Explorers(Application pApplication) { _application = pApplication; }

        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        public int Count { get { return _explorers.Count; } }
        public Explorer this[object Index] { get { return _explorers[(int)Index - 1]; } }

        public Explorer Add(object Folder, object DisplayMode = null)
        {
            Explorer lExplorer = new Explorer(_application, (MAPIFolder)Folder);
            _explorers.Add(lExplorer);
            NewExplorer?.Invoke(lExplorer);
            return lExplorer;
        }

        internal void Remove(Explorer pExplorer) { _explorers.Remove(pExplorer); }

        public IEnumerator GetEnumerator() { return _explorers.ToList().GetEnumerator(); }
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    /// <summary>
    /// A window showing one item.
    /// </summary>
    public class Inspector : InspectorEvents_10_Event
    {
        private readonly Inspectors _inspectors;

        internal Inspector(Inspectors pInspectors, object pItem)
        {
            _inspectors = pInspectors;
            CurrentItem = pItem;
            CommandBars = new CommandBars();
        }

        public dynamic CurrentItem { get; private set; }
        public CommandBars CommandBars { get; private set; }

        private event InspectorEvents_10_CloseEventHandler CloseEvent;
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add { CloseEvent += value; } remove { CloseEvent -= value; } }

        public void Close()
        {
            CloseEvent?.Invoke();
            _inspectors.Remove(this);
        }
    }

    public class Inspectors : IEnumerable
    {
        private readonly List<Inspector> _inspectors = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public int Count { get { return _inspectors.Count; } }
        public Inspector this[object Index] { get { return _inspectors[(int)Index - 1]; } }

        public Inspector Add(object Item)
        {
            Inspector lInspector = new Inspector(this, Item);
            _inspectors.Add(lInspector);
            NewInspector?.Invoke(lInspector);
            return lInspector;
        }

        internal void Remove(Inspector pInspector) { _inspectors.Remove(pInspector); }

        public IEnumerator GetEnumerator() { return _inspectors.ToList().GetEnumerator(); }
    }

    public class Selection : IEnumerable
    {
        private readonly List<object> _items;
        internal Selection(List<object> pItems) { _items = pItems; }
        public int Count { get { return _items.Count; } }
        public object this[object Index] { get { return _items[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    #endregion
}

namespace Redemption
{
    /// <summary>
    /// The third-party MAPI library's namespace, which one file of the add-in names.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
