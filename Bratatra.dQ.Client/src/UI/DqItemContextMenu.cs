/*
 * Drives the dQ entries and the built-in Outlook entries on the mail item context menu, keyed on
 * the selected mails. Commands are registered by class name, and which ones are registered depends
 * on the brand. On Outlook 2010 and later one MsoCommand is also created per built-in control name
 * in the nested enum. Update loads the Outlook Selection into a shared MailSelection and lets
 * every command read it. It then either invalidates the built-in ribbon controls or rebuilds
 * temporary buttons on the 2007 CommandBar. The Ribbon callbacks read the same dictionaries and
 * return defaults for ids they do not know.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using stdole;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.UI
{
    internal class DqItemContextMenu
    {
        /// <summary>
        /// Names of built-in item context-menu controls; each becomes an MsoCommand id that the Mso
        /// callbacks match against IRibbonControl.Id, so an unmatched name leaves that control
        /// visible and enabled.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private enum ContextMenuControlType
        {
            Copy,
            Reply,
            ReplyAll,
            Forward,
            QuickStepsMenuGallery,
            AlwaysMoveToFolder,
            MoveToFolderGallery,
        }

        /// <summary>
        /// Backing store for Commands, keyed by command class name and created on first access.
        /// </summary>
        private Dictionary<string, DqCommandBase> __commands;

        private Dictionary<string, DqCommandBase> Commands
        {
            get
            {
                if (__commands == null)
                {
                    __commands = new Dictionary<string, DqCommandBase>();
                }

                return __commands;
            }
        }

        /// <summary>
        /// Shared MailSelection, created with true on first access and refreshed in place by Update
        /// and, on 2013 and 2016, by RibbonIsEnabled.
        /// </summary>
        private MailSelection __mailSelection;

        private MailSelection MailSelection
        {
            get
            {
                if (__mailSelection == null)
                {
                    __mailSelection = new MailSelection(true);
                }

                return __mailSelection;
            }
        }

        /// <summary>
        /// Setup exceptions are logged and swallowed, so the menu can exist with only the commands
        /// registered before the failure.
        /// </summary>
        public DqItemContextMenu()
        {
            try
            {
                CreateCommands();

                if (ClientManager.This.IsOutlook2010AndUp)
                {
                    Setup2010UI();
                }
            }
            catch (System.Exception ex)
            {
                LogManager.This.PostError(LogCategoryType.AddIn, "DqItemContextMenu.SetupUI", ex);
            }
        }

        /// <summary>
        /// The selection is loaded before the commands read it, and the version-specific refresh
        /// runs last so it sees their updated state.
        /// </summary>
        public void Update(CommandBar pCommandBar, Selection pSelection)
        {
            MailSelection.Update(pSelection);

            foreach (DqCommandBase command in Commands.Values)
            {
                command.UpdateContextMenu(MailSelection);
            }

            if (ClientManager.This.IsOutlook2010AndUp)
            {
                Update2010();
            }
            else
            {
                Update2007(pCommandBar);
            }
        }

        #region Commands

        private void CreateCommands()
        {
            // There are three command sets. The SpamReporter brand gets GoToWebQT and
            // ReportAsSpam. The cloud variant gets ReportAsSpam, TrustSender and BlockSender.
            // Every other setup gets the four release commands plus those three. Each branch
            // returns, so only one set is registered.
            if (ClientManager.SettingBrand == Branding.BrandType.SpamReporter)
            {
                CreateCommand(new GoToWebQTCommand());
                CreateCommand(new ReportAsSpamCommand());
                return; 
            }
            else if(ClientManager.IsSpamReporterCloud)
            {
                CreateCommand(new ReportAsSpamCommand());
                CreateCommand(new TrustSenderCommand());
                CreateCommand(new BlockSenderCommand());
                return;
            }

            CreateCommand(new ReleaseReportOrReleaseCommand());
            CreateCommand(new ReleaseCommand());
            CreateCommand(new ReleaseReportCommand());
            CreateCommand(new ReleaseTrustCommand());
            CreateCommand(new ReportAsSpamCommand());
            CreateCommand(new TrustSenderCommand());
            CreateCommand(new BlockSenderCommand());
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each command class can be registered once;
        /// the constructor would log the resulting exception.
        /// </summary>
        private void CreateCommand(DqCommandBase pCommand)
        {
            Commands.Add(pCommand.GetType().Name, pCommand);
        }

        #endregion

        #region 2010

        private Dictionary<string, MsoCommand> __msoCommands;

        private Dictionary<string, MsoCommand> MsoCommands
        {
            get
            {
                if (__msoCommands == null)
                {
                    __msoCommands = new Dictionary<string, MsoCommand>();
                }

                return __msoCommands;
            }
        }

        private void Setup2010UI()
        {
            InitializeMsoCommands();
        }

        /// <summary>
        /// Each MsoCommand recomputes its state from the current mails, then its control is
        /// invalidated so Outlook queries the Mso callbacks again.
        /// </summary>
        private void Update2010()
        {
            foreach (MsoCommand command in MsoCommands.Values)
            {
                command.UpdateContextMenu(MailSelection);
                ClientManager.This.InvalidateControlMso(command.Id);
            }
        }

        private void InitializeMsoCommands()
        {
            // Every enum member gets the same EnableType.OutAnyQTFolder value.
            foreach (string value in EnumExtension.GetNames<ContextMenuControlType>())
            {
                CreateMsoCommand(new MsoCommand(value, EnableType.OutAnyQTFolder));
            }
        }

        /// <summary>
        /// A repeated id is ignored here, unlike CreateCommand, which throws.
        /// </summary>
        private void CreateMsoCommand(MsoCommand pCommand)
        {
            if (MsoCommands.ContainsKey(pCommand.Id))
            {
                return;
            }

            MsoCommands.Add(pCommand.Id, pCommand);
        }

        #endregion

        #region Ribbon

        /// <summary>
        /// A control whose id matches no registered command stays visible. The Ribbon callbacks
        /// below default the same way: enabled is true, label and tooltip are empty, the image is
        /// null, and Execute does nothing.
        /// </summary>
        public bool RibbonIsVisible(IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }

            return Commands[pRibbonControl.Id].Visible;
        }

        public bool RibbonIsEnabled(IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }

            // On Outlook 2013 and 2016 the shared MailSelection is refreshed from the control's
            // Context before answering, repeating the Update steps; a Context that is not a
            // Selection keeps the previous state.
            if (ClientManager.This.Version == DataContracts.VersionType.Outlook2013
                || ClientManager.This.Version == DataContracts.VersionType.Outlook2016)
            {
                Selection lSelection = pRibbonControl.Context as Selection;
                if (lSelection != null)
                {
                    MailSelection.Update(lSelection);

                    foreach (DqCommandBase lCommand in Commands.Values)
                    {
                        lCommand.UpdateContextMenu(MailSelection);
                    }

                    Update2010();
                }
            }
            
            return Commands[pRibbonControl.Id].CanExecute(this);
        }

        public string RibbonGetLabel(IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return String.Empty;
            }

            return Commands[pRibbonControl.Id].Label;
        }

        public string RibbonScreenTip(IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return String.Empty;
            }

            return Commands[pRibbonControl.Id].Tooltip;
        }
        public IPictureDisp RibbonGetImage(IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return null;
            }

            return Commands[pRibbonControl.Id].LargeImage;
        }

        public void RibbonExecute(IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return;
            }
            Commands[pRibbonControl.Id].Execute(this);
        }

        public bool RibbonIsMsoVisible(IRibbonControl pRibbonControl)
        {
            if (!MsoCommands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }

            return MsoCommands[pRibbonControl.Id].Visible;
        }

        public bool RibbonIsMsoEnabled(IRibbonControl pRibbonControl)
        {
            if (!MsoCommands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }

            return MsoCommands[pRibbonControl.Id].CanExecute(this);
        }

        /// <summary>
        /// Outlook's own action is cancelled only when the matching MsoCommand is disabled or
        /// hidden; unlike the folder menu, no built-in control is redirected to a dQ action.
        /// </summary>
        public void RibbonOnMsoAction(IRibbonControl pRibbonControl, ref bool pCancelDefault)
        {
            pCancelDefault = !RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl);
        }

        #endregion

        #region 2007

        private List<DqCommandBinding> __bindings;

        private List<DqCommandBinding> Bindings
        {
            get
            {
                if (__bindings == null)
                {
                    __bindings = new List<DqCommandBinding>();
                }

                return __bindings;
            }
        }

        /// <summary>
        /// When the selection counts as dQ mail, the built-in commands are disabled and the junk
        /// entries hidden before the dQ buttons are added. For one mail the check uses that mail;
        /// for several, every mail must pass.
        /// </summary>
        private void Update2007(CommandBar pCommandBar)
        {
            if (MailSelection.AreModusMails)
            {
                OlCommands.MakeCommandsDisable(pCommandBar);
                OlCommands.MakeJunkInvisible(pCommandBar);
            }
            
            Bind2007(pCommandBar);
        }

        /// <summary>
        /// Six buttons are inserted as temporary controls at positions 3 to 8, with separators
        /// above ReleaseReport, ReportSpam and Trust. Each button looks up its command by class
        /// name in Commands. ReleaseReportOrReleaseCommand is registered but gets no button on this
        /// bar.
        /// </summary>
        private void Bind2007(CommandBar pCommandBar)
        {
            CleanupBindings();

            CommandBarButton ReleaseReport = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 3, true) as CommandBarButton;
            ReleaseReport.BeginGroup = true;
            AddBinding(Commands[typeof(ReleaseReportCommand).Name], ReleaseReport);

            CommandBarButton Release = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 4, true) as CommandBarButton;
            AddBinding(Commands[typeof(ReleaseCommand).Name], Release);

            CommandBarButton ReleaseTrust = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 5, true) as CommandBarButton;
            AddBinding(Commands[typeof(ReleaseTrustCommand).Name], ReleaseTrust);

            CommandBarButton ReportSpam = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 6, true) as CommandBarButton;
            ReportSpam.BeginGroup = true;
            AddBinding(Commands[typeof(ReportAsSpamCommand).Name], ReportSpam);

            CommandBarButton Trust = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 7, true) as CommandBarButton;
            Trust.BeginGroup = true;
            AddBinding(Commands[typeof(TrustSenderCommand).Name], Trust);

            CommandBarButton BlackList = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 8, true) as CommandBarButton;
            AddBinding(Commands[typeof(BlockSenderCommand).Name], BlackList);
        }

        /// <summary>
        /// The control is cast with as, so a control that is not a CommandBarButton reaches the
        /// binding as null.
        /// </summary>
        private void AddBinding(DqCommandBase pCommand, CommandBarControl pCommandBarButton)
        {
            Bindings.Add(new DqCommandBinding(pCommand, pCommandBarButton as CommandBarButton));
        }

        /// <summary>
        /// Each binding is disposed before the list is emptied, so none is dropped unreleased.
        /// </summary>
        private void CleanupBindings()
        {
            foreach (DqCommandBinding binding in Bindings)
            {
                binding.Dispose();
            }

            Bindings.Clear();
        }

        #endregion
    }
}
