// Stand-in for Outlook as the host of its COM add-ins: finds the add-ins registered for a user in
// the registry, loads them, raises Outlook's events, shows the ribbons and menus by calling the
// add-in's callbacks, and runs typed commands on one UI thread with a Dispatcher, as Outlook's UI
// thread is. The object model it hands the add-in is the stand-in in stubs/Office.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Exception = System.Exception;

namespace OutlookHost
{
    /// <summary>
    /// A ribbon control as the add-in sees it in a callback.
    /// </summary>
    public class RibbonControl : IRibbonControl
    {
        public string Id { get; set; }
        public object Context { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// The ribbon's side the add-in calls: it records what was invalidated.
    /// </summary>
    public class RibbonUI : IRibbonUI
    {
        /// <summary>
        /// Invalidating only records the id here and calls nothing back; in Office it makes the
        /// control's get callbacks run again at its next display, while Show here calls every
        /// callback on each display, invalidated or not.
        /// </summary>
        public readonly List<string> Invalidated = new List<string>();
        public void Invalidate() { Invalidated.Add("*"); }
        public void InvalidateControl(string ControlID) { Invalidated.Add(ControlID); }
        public void InvalidateControlMso(string ControlID) { Invalidated.Add(ControlID); }
    }

    /// <summary>
    /// The host: one user's Outlook with the add-ins registered for that user.
    /// </summary>
    public class Host
    {
        public const string OutlookProgId = "Outlook.Application";
        private const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins";

        private readonly TextWriter _out;
        private readonly List<object> _addIns = new List<object>();
        private readonly Dictionary<object, Dictionary<string, XElement>> _customUI = new Dictionary<object, Dictionary<string, XElement>>();
        private Inspector _inspector;

        public Application Application { get; private set; }
        public Explorer Explorer { get; private set; }
        public RibbonUI RibbonUI { get; private set; }
        public IEnumerable<object> AddIns { get { return _addIns; } }

        public Host(TextWriter pOut)
        {
            _out = pOut;
            RibbonUI = new RibbonUI();
        }

        /// <summary>
        /// Registers Outlook's ProgId and the user's profile key, as installing Outlook and
        /// logging the user on do.
        /// </summary>
        public static void Install(string pUserSid)
        {
            using (RegistryKey lKey = Registry.ClassesRoot.CreateSubKey(OutlookProgId + @"\CLSID"))
                lKey.SetValue(string.Empty, "{0006F03A-0000-0000-C000-000000000046}");
            using (Registry.Users.CreateSubKey(pUserSid + @"\Software\Microsoft\Office\Outlook"))
            {
            }
            // The installed language and the user's language: English (1033).
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Office\16.0\Common\LanguageResources", "SKULanguage", 1033, RegistryValueKind.DWord);
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\16.0\Common\LanguageResources", "UILanguage", 1033, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Starts Outlook for the user and loads the add-ins registered for the user.
        /// </summary>
        public void Start(string pSmtpAddress, string pUserSid, string pMailDrop, string pDataFolder)
        {
            using (RegistryKey lKey = Registry.ClassesRoot.CreateSubKey(OutlookProgId + @"\CLSID"))
                lKey.SetValue(string.Empty, "{0006F03A-0000-0000-C000-000000000046}");
            Application = new Application(pSmtpAddress, pDataFolder, pMailDrop);
            Explorer = Application.Explorers.Add(Application.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));

            foreach (object lAddIn in LoadAddIns(pUserSid))
            {
                try
                {
                    // OnConnection gets null as its AddInInst argument in this stub, whereas
                    // Outlook passes the add-in's own COMAddIn object, so an add-in that reads
                    // that argument finds nothing here.
                    Array lCustom = new object[0];
                    ((IDTExtensibility2)lAddIn).OnConnection(Application, ext_ConnectMode.ext_cm_Startup, null, ref lCustom);
                    ((IDTExtensibility2)lAddIn).OnStartupComplete(ref lCustom);
                    _addIns.Add(lAddIn);
                    _customUI[lAddIn] = new Dictionary<string, XElement>();
                    IRibbonExtensibility lRibbon = lAddIn as IRibbonExtensibility;
                    // Both ribbons' XML is asked for once, at startup, whether or not an inspector
                    // is ever opened; Outlook asks an add-in for a ribbon's XML when a window of
                    // that kind is first shown.
                    foreach (string lRibbonId in new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Read" })
                    {
                        string lXml = lRibbon == null ? null : lRibbon.GetCustomUI(lRibbonId);
                        if (string.IsNullOrEmpty(lXml))
                            continue;
                        XElement lRoot = XElement.Parse(lXml);
                        _customUI[lAddIn][lRibbonId] = lRoot;
                        string lOnLoad = (string)lRoot.Attribute("onLoad");
                        if (lOnLoad != null)
                            Call(lAddIn, lOnLoad, RibbonUI);
                    }
                    _out.WriteLine("add-in started: " + lAddIn.GetType().FullName);
                }
                catch (Exception lException)
                {
                    // A failing add-in is only reported here and its registration is left as it
                    // was; Office, when an add-in throws while connecting, marks it as not loaded
                    // by setting its LoadBehavior to 2.
                    _out.WriteLine("add-in failed to start: " + lException.Message);
                }
            }
        }

        private IEnumerable<object> LoadAddIns(string pUserSid)
        {
            RegistryKey lUser = Registry.Users.OpenSubKey(pUserSid);
            if (lUser == null)
            {
                _out.WriteLine("no user profile for SID " + pUserSid + ": no add-ins loaded");
                yield break;
            }

            RegistryKey lAddins = lUser.OpenSubKey(AddinsKey);
            // Only the user's own Addins key is read, and only LoadBehavior 3 loads; Outlook also
            // reads the machine-wide Addins key and loads demand-load add-ins when they are first
            // called for.
            foreach (string lProgId in lAddins == null ? new string[0] : lAddins.GetSubKeyNames())
            {
                object lAddIn = null;
                try
                {
                    if (Convert.ToInt32(lAddins.OpenSubKey(lProgId).GetValue("LoadBehavior", 0)) != 3)
                        continue;
                    string lClsid = (string)(lUser.OpenSubKey(@"SOFTWARE\Classes\" + lProgId + @"\CLSID") ?? Registry.ClassesRoot.OpenSubKey(lProgId + @"\CLSID")).GetValue(string.Empty);
                    RegistryKey lServer = lUser.OpenSubKey(@"SOFTWARE\Classes\CLSID\" + lClsid + @"\InprocServer32") ?? Registry.ClassesRoot.OpenSubKey(@"CLSID\" + lClsid + @"\InprocServer32");
                    string lCodeBase = (string)lServer.GetValue("CodeBase");
                    if (!File.Exists(lCodeBase))
                        throw new FileNotFoundException("The add-in's file is not there: " + lCodeBase);
                    Assembly lAssembly = Assembly.LoadFrom(lCodeBase);
                    // As the CLR does for an add-in, its dependencies are found in its folder.
                    AppDomain.CurrentDomain.AssemblyResolve += (pSender, pArgs) =>
                    {
                        string lDependency = Path.Combine(Path.GetDirectoryName(lCodeBase), new AssemblyName(pArgs.Name).Name + ".dll");
                        return File.Exists(lDependency) ? Assembly.LoadFrom(lDependency) : null;
                    };
                    lAddIn = Activator.CreateInstance(lAssembly.GetType((string)lServer.GetValue("Class"), true));
                }
                catch (Exception lException)
                {
                    _out.WriteLine("add-in " + lProgId + " not loaded: " + lException.Message);
                }
                if (lAddIn != null)
                    yield return lAddIn;
            }
        }

        #region callbacks

        private static object Call(object pAddIn, string pMethod, params object[] pArguments)
        {
            MethodInfo lMethod = pAddIn.GetType().GetMethod(pMethod);
            if (lMethod == null)
                throw new MissingMethodException(pAddIn.GetType().Name, pMethod);
            try
            {
                // An exception from a callback goes back to the command that caused it and is
                // printed as an error; Office does not pass a callback's exception on and, by
                // default, shows nothing for it.
                object lResult = lMethod.Invoke(pAddIn, pArguments);
                return lResult;
            }
            catch (TargetInvocationException lException)
            {
                throw lException.InnerException;
            }
        }

        private static string Callback(object pAddIn, XElement pControl, string pAttribute, object pContext)
        {
            string lMethod = (string)pControl.Attribute(pAttribute);
            if (lMethod == null)
                return null;
            object lResult = Call(pAddIn, lMethod, new RibbonControl { Id = ControlId(pControl), Context = pContext });
            return lResult == null ? "none" : lResult is string || lResult is bool ? lResult.ToString() : "picture";
        }

        private static string ControlId(XElement pControl)
        {
            return (string)pControl.Attribute("id") ?? (string)pControl.Attribute("idMso");
        }

        private IEnumerable<Tuple<object, XElement>> Controls(string pRibbonId, Func<XElement, bool> pWhere)
        {
            foreach (object lAddIn in _addIns)
            {
                XElement lRoot;
                if (!_customUI[lAddIn].TryGetValue(pRibbonId, out lRoot))
                    continue;
                // Only button elements directly inside a group or context menu are found, so the
                // add-in's other controls, such as toggle buttons, menus and galleries, are
                // neither shown nor clickable here, unlike in Office.
                foreach (XElement lParent in lRoot.Descendants().Where(pWhere))
                    foreach (XElement lControl in lParent.Elements().Where(lElement => lElement.Name.LocalName == "button"))
                        yield return Tuple.Create(lAddIn, lControl);
            }
        }

        private XElement Command(object pAddIn, string pRibbonId, string pIdMso)
        {
            return _customUI[pAddIn][pRibbonId].Descendants().FirstOrDefault(lElement => lElement.Name.LocalName == "command" && (string)lElement.Attribute("idMso") == pIdMso);
        }

        /// <summary>
        /// Prints each control as the add-in's callbacks answer for it.
        /// </summary>
        private void Show(string pRibbonId, Func<XElement, bool> pWhere, object pContext)
        {
            foreach (Tuple<object, XElement> lControl in Controls(pRibbonId, pWhere))
            {
                XElement lCommand = lControl.Item2.Attribute("idMso") == null ? null : Command(lControl.Item1, pRibbonId, ControlId(lControl.Item2));
                string lEnabled = Callback(lControl.Item1, lCommand ?? lControl.Item2, "getEnabled", pContext) ?? "True";
                _out.WriteLine(string.Format("{0} | label: {1} | screentip: {2} | visible: {3} | enabled: {4} | image: {5}",
                    ControlId(lControl.Item2),
                    Callback(lControl.Item1, lControl.Item2, "getLabel", pContext) ?? "-",
                    Callback(lControl.Item1, lControl.Item2, "getScreentip", pContext) ?? "-",
                    Callback(lControl.Item1, lControl.Item2, "getVisible", pContext) ?? "True",
                    lEnabled,
                    Callback(lControl.Item1, lControl.Item2, "getImage", pContext) ?? "-"));
            }
        }

        /// <summary>
        /// Clicks a control: its onAction, or for a built-in control the add-in's repurposing
        /// callback, which tells whether the default action is cancelled.
        /// </summary>
        private void Click(string pRibbonId, Func<XElement, bool> pWhere, object pContext, string pId)
        {
            Tuple<object, XElement> lControl = Controls(pRibbonId, pWhere).FirstOrDefault(lFound => ControlId(lFound.Item2) == pId);
            if (lControl == null)
            {
                foreach (object lAddIn in _addIns.Where(lAddIn => _customUI[lAddIn].ContainsKey(pRibbonId) && Command(lAddIn, pRibbonId, pId) != null))
                    lControl = Tuple.Create(lAddIn, new XElement("button", new XAttribute("idMso", pId)));
            }
            if (lControl == null)
            {
                _out.WriteLine("no control " + pId);
                return;
            }

            if (lControl.Item2.Attribute("idMso") != null)
            {
                XElement lCommand = Command(lControl.Item1, pRibbonId, pId);
                bool lCancel = false;
                if (lCommand != null && lCommand.Attribute("onAction") != null)
                {
                    object[] lArguments = { new RibbonControl { Id = pId, Context = pContext }, lCancel };
                    lControl.Item1.GetType().GetMethod((string)lCommand.Attribute("onAction")).Invoke(lControl.Item1, lArguments);
                    lCancel = (bool)lArguments[1];
                }
                _out.WriteLine(pId + (lCancel ? ": default action cancelled" : ": default action runs"));
                return;
            }

            Call(lControl.Item1, (string)lControl.Item2.Attribute("onAction"), new RibbonControl { Id = pId, Context = pContext });
            _out.WriteLine(pId + ": done");
        }

        #endregion

        #region commands

        public MAPIFolder Folder(string pPath)
        {
            string[] lNames = pPath.Split('/');
            MAPIFolder lFolder = Application.Session.Folders.FirstOrDefault(lRoot => lRoot.Name == lNames[0]);
            foreach (string lName in lNames.Skip(1))
                lFolder = lFolder == null ? null : lFolder.Folders.FirstOrDefault(lChild => lChild.Name == lName);
            if (lFolder == null)
                throw new ArgumentException("no folder " + pPath);
            return lFolder;
        }

        private void ListFolders(MAPIFolder pFolder, string pPath)
        {
            _out.WriteLine(string.Format("{0} ({1} items, {2} unread)", pPath, pFolder.Items.Count, pFolder.UnReadItemCount));
            foreach (MAPIFolder lChild in pFolder.Folders)
                ListFolders(lChild, pPath + "/" + lChild.Name);
        }

        private List<MailItem> CurrentItems()
        {
            return Explorer.CurrentFolder.Items.Cast<MailItem>().ToList();
        }

        private static Func<XElement, bool> ContextMenu(string pIdMso)
        {
            return lElement => lElement.Name.LocalName == "contextMenu" && (string)lElement.Attribute("idMso") == pIdMso;
        }

        private static readonly Func<XElement, bool> Group = lElement => lElement.Name.LocalName == "group";

        /// <summary>
        /// Runs one typed command and prints what came back; returns false on quit.
        /// </summary>
        public bool Run(string pLine)
        {
            string[] lWords = pLine.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (lWords.Length == 0)
                return true;
            string lArgument = lWords.Length > 1 ? lWords[1] : string.Empty;
            switch (lWords[0])
            {
                case "folders":
                    foreach (MAPIFolder lRoot in Application.Session.Folders)
                        ListFolders(lRoot, lRoot.Name);
                    break;
                case "items":
                    int lIndex = 1;
                    foreach (MailItem lItem in (lArgument.Length == 0 ? Explorer.CurrentFolder : Folder(lArgument)).Items)
                    {
                        string lProperties = string.Join(", ", lItem.UserProperties.Cast<UserProperty>().Where(lProperty => lProperty.Name == "Type" || lProperty.Name == "Probability").Select(lProperty => lProperty.Name + "=" + lProperty.Value));
                        _out.WriteLine(string.Format("{0}. {1} | from: {2} | to: {3} | {4}{5}", lIndex++, lItem.Subject, lItem.SentOnBehalfOfName ?? lItem.SenderEmailAddress, lItem.To, lItem.UnRead ? "unread" : "read", lProperties.Length > 0 ? " | " + lProperties : string.Empty));
                    }
                    break;
                case "body":
                    MailItem lMail = CurrentItems()[int.Parse(lArgument) - 1];
                    _out.WriteLine(lMail.BodyFormat == OlBodyFormat.olFormatHTML ? lMail.HTMLBody : lMail.Body);
                    foreach (Attachment lAttachment in lMail.Attachments)
                        _out.WriteLine("attachment: " + lAttachment.FileName);
                    break;
                case "switch":
                    Explorer.CurrentFolder = Folder(lArgument);
                    _out.WriteLine("current folder: " + Explorer.CurrentFolder.Name);
                    break;
                case "select":
                    List<MailItem> lItems = CurrentItems();
                    Explorer.Select(lArgument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(lNumber => (object)lItems[int.Parse(lNumber) - 1]));
                    _out.WriteLine(Explorer.Selection.Count + " selected");
                    break;
                case "read":
                    CurrentItems()[int.Parse(lArgument) - 1].UnRead = false;
                    break;
                case "delete":
                    CurrentItems()[int.Parse(lArgument) - 1].Delete();
                    break;
                case "rename":
                    string[] lRename = lArgument.Split(new[] { ' ' }, 2);
                    Folder(lRename[0]).Name = lRename[1];
                    break;
                case "addfolder":
                    string[] lAdd = lArgument.Split(new[] { ' ' }, 2);
                    Folder(lAdd[0]).Folders.Add(lAdd[1]);
                    break;
                case "ribbon":
                    Show("Microsoft.Outlook.Explorer", Group, Explorer);
                    break;
                case "click":
                    Click("Microsoft.Outlook.Explorer", Group, Explorer, lArgument);
                    break;
                case "menu":
                case "menuclick":
                    string[] lMenu = lArgument.Split(new[] { ' ' }, 2);
                    object lContext;
                    string lMenuId;
                    CommandBar lBar = new CommandBar(lMenu[0]);
                    if (lMenu[0] == "item")
                    {
                        lContext = Explorer.Selection;
                        lMenuId = "ContextMenuMailItem";
                        Application.RaiseItemContextMenuDisplay(lBar, Explorer.Selection);
                    }
                    else if (lMenu[0] == "folder")
                    {
                        lContext = Explorer.CurrentFolder;
                        lMenuId = "ContextMenuFolder";
                        Application.RaiseFolderContextMenuDisplay(lBar, Explorer.CurrentFolder);
                    }
                    else
                    {
                        lContext = Explorer.CurrentFolder.Store;
                        lMenuId = "ContextMenuStore";
                        Application.RaiseStoreContextMenuDisplay(lBar, Explorer.CurrentFolder.Store);
                    }
                    // The menu is shown, its callbacks answered, before any of its entries is clicked.
                    Show("Microsoft.Outlook.Explorer", ContextMenu(lMenuId), lContext);
                    if (lWords[0] == "menuclick")
                        Click("Microsoft.Outlook.Explorer", ContextMenu(lMenuId), lContext, lMenu[1]);
                    break;
                case "open":
                    _inspector = Application.Inspectors.Add(CurrentItems()[int.Parse(lArgument) - 1]);
                    _out.WriteLine("inspector opened: " + _inspector.CurrentItem.Subject);
                    break;
                case "inspector":
                    Show("Microsoft.Outlook.Mail.Read", Group, _inspector);
                    break;
                case "iclick":
                    Click("Microsoft.Outlook.Mail.Read", Group, _inspector, lArgument);
                    break;
                case "close":
                    _inspector.Close();
                    _inspector = null;
                    break;
                case "sendreceive":
                    Application.Session.SendAndReceive(true);
                    _out.WriteLine("send/receive done");
                    break;
                case "invalidated":
                    _out.WriteLine(string.Join(", ", RibbonUI.Invalidated.Distinct()));
                    RibbonUI.Invalidated.Clear();
                    break;
                case "quit":
                    Quit();
                    return false;
                default:
                    _out.WriteLine("commands: folders | items [folder] | body n | switch folder | select n... | read n | delete n | rename folder name | addfolder folder name"
                        + " | ribbon | click id | menu item|folder|store | menuclick item|folder|store id | open n | inspector | iclick id | close | sendreceive | invalidated | wait seconds | quit");
                    break;
            }
            return true;
        }

        /// <summary>
        /// Closes Outlook: Quit, then each add-in's OnBeginShutdown and OnDisconnection.
        /// </summary>
        public void Quit()
        {
            Application.RaiseQuit();
            foreach (object lAddIn in _addIns)
            {
                Array lCustom = new object[0];
                ((IDTExtensibility2)lAddIn).OnBeginShutdown(ref lCustom);
                ((IDTExtensibility2)lAddIn).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref lCustom);
            }
            Application.Session.SaveStores();
            _out.WriteLine("Outlook closed");
        }

        #endregion
    }

    public static class Program
    {
        /// <summary>
        /// Runs the UI thread's message loop until ExitThread: Outlook's UI thread runs one loop for
        /// its windows and the dispatcher, here a Windows Forms loop whose timer lets the dispatcher
        /// run what was posted to it. Mono's Dispatcher raises no UnhandledException, so what the
        /// add-in leaves unhandled on the dispatcher is printed, and the loop goes on.
        /// </summary>
        public static void RunMessageLoop(Dispatcher pDispatcher)
        {
            System.Windows.Forms.Timer lPump = new System.Windows.Forms.Timer { Interval = 20 };
            lPump.Tick += (pSender, pArgs) =>
            {
                try
                {
                    DispatcherFrame lFrame = new DispatcherFrame();
                    pDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => lFrame.Continue = false));
                    Dispatcher.PushFrame(lFrame);
                }
                catch (Exception lException)
                {
                    Console.WriteLine("unhandled on the UI thread: " + (lException.InnerException ?? lException).Message);
                }
            };
            lPump.Start();
            System.Windows.Forms.Application.Run();
            lPump.Stop();
        }

        /// <summary>
        /// OutlookHost install SID | OutlookHost address SID mail-drop-folder [data-folder]
        /// </summary>
        [STAThread]
        public static int Main(string[] pArguments)
        {
            if (pArguments.Length == 2 && pArguments[0] == "install")
            {
                Host.Install(pArguments[1]);
                Console.WriteLine("Outlook installed for " + pArguments[1]);
                return 0;
            }
            if (pArguments.Length < 3)
            {
                Console.WriteLine("usage: OutlookHost install SID | OutlookHost address SID mail-drop-folder [data-folder]");
                return 1;
            }
            string lDataFolder = pArguments.Length > 3 ? pArguments[3] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OutlookHost", pArguments[0]);

            Host lHost = new Host(Console.Out);
            Dispatcher lDispatcher = Dispatcher.CurrentDispatcher;
            bool lRunning = true;
            Thread lInput = new Thread(() =>
            {
                string lLine;
                while (lRunning && (lLine = Console.ReadLine()) != null)
                {
                    if (lLine.StartsWith("wait"))
                    {
                        Thread.Sleep((int)(double.Parse(lLine.Substring(4).Trim()) * 1000));
                        continue;
                    }
                    ManualResetEvent lDone = new ManualResetEvent(false);
                    string lCommand = lLine;
                    lDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            lRunning = lHost.Run(lCommand);
                        }
                        catch (Exception lException)
                        {
                            Console.WriteLine("error: " + lException.Message);
                        }
                        finally
                        {
                            lDone.Set();
                        }
                    }));
                    lDone.WaitOne();
                    Console.WriteLine("> ");
                }
                if (lRunning)
                    lDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { lHost.Quit(); lRunning = false; }));
                lDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(System.Windows.Forms.Application.ExitThread));
            });
            lInput.IsBackground = true;

            lDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                lHost.Start(pArguments[0], pArguments[1], pArguments[2], lDataFolder);
                Console.WriteLine("> ");
                lInput.Start();
            }));
            RunMessageLoop(lDispatcher);
            return 0;
        }
    }
}
