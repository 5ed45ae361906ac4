/*
 * Connects each Outlook main window and each mail window to the add-in's commands and to the
 * ribbon's callbacks. DqWindow keeps commands keyed by their class name, so a ribbon control whose
 * Id equals a command's type name gets that command's visibility, enabled state, label, tooltip,
 * image and action. DqExplorer picks its commands by brand setting, binds each one, listens to
 * Outlook's selection, folder and close events, refreshes its selection objects and raises its own
 * events with them. DqInspector picks commands the same way for one opened mail, and both classes
 * detach their Outlook handlers and dispose their bindings when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using stdole;
using Microsoft.Office.Interop.Outlook;
using Bratatra.Framework.Configuration.UserInterface;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Properties;
using Bratatra.dQ.Client.Synchronization;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.DataContracts;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Delegate of binding Events
    /// </summary>
	public delegate void BindingDelegate(object pSender, object pArgument);

    /// <summary>
    /// The commands of an Outlook window, keyed by their type name, and the ribbon's answers for them.
    /// </summary>
    internal abstract class DqWindow
    {
        /// <summary>
        /// Keyed by the command's type name, which must equal the ribbon control Id for the Ribbon
        /// callbacks below to find it.
        /// </summary>
        protected readonly Dictionary<string, DqCommandBase> _commands = new Dictionary<string, DqCommandBase>();
        /// <summary>
        /// Built-in Office commands keyed by control Id, such as "Reply"; filled by the subclasses'
        /// constructors.
        /// </summary>
        protected readonly Dictionary<string, MsoCommand> _msoCommands = new Dictionary<string, MsoCommand>();

        protected void CreateCommand(DqCommandBase pCommand)
        {
            // Dictionary.Add throws if two commands of the same class are added, since the type
            // name is the key.
            _commands.Add(pCommand.GetType().Name, pCommand);
        }

        #region Ribbon

        public bool RibbonIsVisible(IRibbonControl pRibbonControl)
        {
            // Ids with no command here answer visible, so controls this window does not own are
            // never hidden by it.
            return !_commands.ContainsKey(pRibbonControl.Id) || _commands[pRibbonControl.Id].Visible;
        }

        public bool RibbonIsEnabled(IRibbonControl pRibbonControl)
        {
            // The command gets this window, so its answer can depend on which window asks; unknown
            // Ids answer enabled.
            return !_commands.ContainsKey(pRibbonControl.Id) || _commands[pRibbonControl.Id].CanExecute(this);
        }

        public string RibbonGetLabel(IRibbonControl pRibbonControl)
        {
            // Unknown Ids get an empty label here, an empty tooltip below and a null image.
            return _commands.ContainsKey(pRibbonControl.Id) ? _commands[pRibbonControl.Id].Label : String.Empty;
        }

        public string RibbonScreenTip(IRibbonControl pRibbonControl)
        {
            return _commands.ContainsKey(pRibbonControl.Id) ? _commands[pRibbonControl.Id].Tooltip : String.Empty;
        }

        public IPictureDisp RibbonGetImage(IRibbonControl pRibbonControl)
        {
            return _commands.ContainsKey(pRibbonControl.Id) ? _commands[pRibbonControl.Id].LargeImage : null;
        }

        public void RibbonExecute(IRibbonControl pRibbonControl)
        {
            // Unknown Ids do nothing when clicked.
            if (_commands.ContainsKey(pRibbonControl.Id))
            {
                _commands[pRibbonControl.Id].Execute(this);
            }
        }

        public bool RibbonIsMsoVisible(IRibbonControl pRibbonControl)
        {
            return !_msoCommands.ContainsKey(pRibbonControl.Id) || _msoCommands[pRibbonControl.Id].Visible;
        }

        public bool RibbonIsMsoEnabled(IRibbonControl pRibbonControl)
        {
            return !_msoCommands.ContainsKey(pRibbonControl.Id) || _msoCommands[pRibbonControl.Id].CanExecute(this);
        }

        public void RibbonOnMsoAction(IRibbonControl pRibbonControl, ref bool pCancelDefault)
        {
            // Setting the flag makes Outlook skip its own action: a Reply whose
            // MsoCommand.CanExecute returns false gives true. Ids not in _msoCommands give false
            // for both checks, so their default action runs.
            pCancelDefault = !RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl);
        }

        #endregion
    }

    /// <summary>
    /// The add-in's side of an Outlook main window: it follows the window's folder and selection,
    /// owns the window's commands and answers the ribbon for them.
    /// </summary>
    internal class DqExplorer : DqWindow, IDisposable
    {
        public delegate void SelectionChangedDelegate(DqExplorer pDqExplorer, MailSelection pMailSelection);
        public delegate void FolderChangedDelegate(DqExplorer pDqExplorer, FolderSelection pFolderSelection);
        public delegate void CloseDelegate(DqExplorer pDqExplorer);

        /// <summary>
        /// The built-in commands that are disabled in the quarantine folder.
        /// </summary>
        private static readonly string[] MsoCommandIds = { "Reply", "ReplyAll", "Forward", "MoveToFolderGallery" };

        /// <summary>
        /// One binding per command, each made with this explorer; Dispose disposes and clears them.
        /// </summary>
        private readonly List<DqCommandBinding> _bindings = new List<DqCommandBinding>();
        private readonly List<MsoCommandBinding> _msoBindings = new List<MsoCommandBinding>();
        /// <summary>
        /// These two objects are created once; every event updates the same instance and passes it
        /// to the subscribers.
        /// </summary>
        private readonly MailSelection _mailSelection = new MailSelection();
        private readonly FolderSelection _folderSelection = new FolderSelection();

        public event SelectionChangedDelegate SelectionChanged;
        public event FolderChangedDelegate FolderChanged;
        public event CloseDelegate Close;

        public Explorer OlExplorer { get; private set; }

        public DqExplorer(Explorer pExplorer)
        {
            // Commands are created and bound before the Outlook handlers are attached, so an early
            // event finds them in place.
            OlExplorer = pExplorer;
            CreateCommands();
            foreach (DqCommandBase lCommand in _commands.Values)
            {
                _bindings.Add(new DqCommandBinding(this, lCommand));
            }
            foreach (string lId in MsoCommandIds)
            {
                _msoCommands.Add(lId, new MsoCommand(lId));
                _msoBindings.Add(new MsoCommandBinding(this, _msoCommands[lId]));
            }
            ManageEventHandlers(true);
            // Nothing can have subscribed to FolderChanged yet, so this first call only fills
            // _folderSelection and customizes the view if the starting folder is a quarantine
            // folder.
            HandleFolderSwitch();
        }

        private void CreateCommands()
        {
            // The SpamReporter brand is checked first and returns with two commands; the cloud
            // case gets three; any other setting gets all thirteen.
            if (ClientManager.SettingBrand == BrandType.SpamReporter)
            {
                CreateCommand(new GoToWebQTCommand());
                CreateCommand(new ReportAsSpamCommand());
                return;
            }
            if (ClientManager.IsSpamReporterCloud)
            {
                CreateCommand(new ReportAsSpamCommand());
                CreateCommand(new TrustSenderCommand());
                CreateCommand(new BlockSenderCommand());
                return;
            }
            CreateCommand(new GoToQTCommand());
            CreateCommand(new QTSynchronizeCommand());
            CreateCommand(new GetEmailBodyCommand());
            CreateCommand(new GoToWebQTCommand());
            CreateCommand(new ReleaseReportOrReleaseCommand());
            CreateCommand(new ReleaseCommand());
            CreateCommand(new ReleaseReportCommand());
            CreateCommand(new ReleaseTrustCommand());
            CreateCommand(new ReportAsSpamCommand());
            CreateCommand(new TrustSenderCommand());
            CreateCommand(new BlockSenderCommand());
            CreateCommand(new EmptyQuarantineCommand());
            CreateCommand(new ConfigurationCommand());
        }

        #region Outlook events

        /// <summary>
        /// Both branches touch the same three events, so the Dispose call undoes exactly what the
        /// constructor attached. The cast selects the Close event instead of the Explorer's Close
        /// method of the same name.
        /// </summary>
        private void ManageEventHandlers(bool pIsAttached)
        {
            if (pIsAttached)
            {
                OlExplorer.SelectionChange += HandleSelectionChange;
                OlExplorer.FolderSwitch += HandleFolderSwitch;
                ((ExplorerEvents_10_Event)OlExplorer).Close += HandleClose;
            }
            else
            {
                OlExplorer.SelectionChange -= HandleSelectionChange;
                OlExplorer.FolderSwitch -= HandleFolderSwitch;
                ((ExplorerEvents_10_Event)OlExplorer).Close -= HandleClose;
            }
        }

        private void HandleSelectionChange()
        {
            // Errors are logged and not rethrown, so a failing update or subscriber does not
            // escape into Outlook's event call.
            try
            {
                _mailSelection.Update(OlExplorer.Selection);
                SelectionChanged?.Invoke(this, _mailSelection);
            }
            catch (Exception lException)
            {
                LogManager.This.PostError(LogCategoryType.Explorer, "DqExplorer.HandleSelectionChange", lException);
            }
        }

        private void HandleFolderSwitch()
        {
            try
            {
                // The selection is updated before the event, so subscribers see the new folder.
                _folderSelection.Update(OlExplorer.CurrentFolder);
                FolderChanged?.Invoke(this, _folderSelection);
                // Customization runs after the subscribers have been told of the switch.
                if (OlExplorer.CurrentFolder.IsQuarantineFolder())
                {
                    OlExplorer.CustomizeModusView();
                }
            }
            catch (Exception lException)
            {
                LogManager.This.PostError(LogCategoryType.Explorer, "DqExplorer.HandleFolderSwitch", lException);
            }
        }

        private void HandleClose()
        {
            // Subscribers are told first, while the bindings still exist; Dispose then detaches
            // the handlers.
            Close?.Invoke(this);
            Dispose();
        }

        #endregion

        /// <summary>
        /// Runs from HandleClose; the command dictionaries are left filled, only handlers and
        /// bindings are released.
        /// </summary>
        public void Dispose()
        {
            ManageEventHandlers(false);
            _bindings.ForEach(lBinding => lBinding.Dispose());
            _bindings.Clear();
            _msoBindings.ForEach(lBinding => lBinding.Dispose());
            _msoBindings.Clear();
        }
    }

    /// <summary>
    /// The add-in's side of an Outlook window showing a mail: it owns the mail's commands and
    /// answers the ribbon for them.
    /// </summary>
    internal class DqInspector : DqWindow, IDisposable
    {
        public delegate void CloseDelegate(DqInspector pDqInspector);

        /// <summary>
        /// The built-in commands that are disabled for a quarantined mail.
        /// </summary>
        private static readonly string[] MsoCommandIds = { "Reply", "ReplyAll", "Forward" };

        private readonly List<DqCommandBinding> _bindings = new List<DqCommandBinding>();
        private readonly MailSelection _mailSelection = new MailSelection(true);

        public event CloseDelegate Close;

        public Inspector OlInspector { get; private set; }

        /// <summary>
        /// CurrentItem can be something other than a MailItem; then the selection stays as
        /// constructed, yet the commands below are still created and updated with it.
        /// </summary>
        public DqInspector(Inspector pInspector)
        {
            OlInspector = pInspector;
            MailItem lMailItem = OlInspector.CurrentItem as MailItem;
            if (lMailItem != null)
            {
                _mailSelection.Update(lMailItem);
            }

            // Same brand order as DqExplorer, minus the folder, navigation and configuration
            // commands.
            if (ClientManager.SettingBrand == BrandType.SpamReporter)
            {
                CreateCommand(new ReportAsSpamCommand());
            }
            else if (ClientManager.IsSpamReporterCloud)
            {
                CreateCommand(new ReportAsSpamCommand());
                CreateCommand(new TrustSenderCommand());
                CreateCommand(new BlockSenderCommand());
            }
            else
            {
                CreateCommand(new ReleaseReportOrReleaseCommand());
                CreateCommand(new ReleaseCommand());
                CreateCommand(new ReleaseReportCommand());
                CreateCommand(new ReleaseTrustCommand());
                CreateCommand(new ReportAsSpamCommand());
                CreateCommand(new TrustSenderCommand());
                CreateCommand(new BlockSenderCommand());
            }
            foreach (DqCommandBase lCommand in _commands.Values)
            {
                // Unlike DqExplorer, bindings here get the command and null rather than this
                // window.
                _bindings.Add(new DqCommandBinding(lCommand, null));
                // Each command's context menu is set once from the opened mail; no selection
                // handler follows it later.
                lCommand.UpdateContextMenu(_mailSelection);
            }
            foreach (string lId in MsoCommandIds)
            {
                // These built-in commands get the mail selection and no binding, so Dispose has
                // nothing of theirs to release.
                _msoCommands.Add(lId, new MsoCommand(lId, _mailSelection));
            }
            ((InspectorEvents_10_Event)OlInspector).Close += HandleClose;
        }

        private void HandleClose()
        {
            Close?.Invoke(this);
            Dispose();
        }

        /// <summary>
        /// Detaches the Close handler attached in the constructor and disposes the command
        /// bindings.
        /// </summary>
        public void Dispose()
        {
            ((InspectorEvents_10_Event)OlInspector).Close -= HandleClose;
            _bindings.ForEach(lBinding => lBinding.Dispose());
            _bindings.Clear();
        }
    }
}
