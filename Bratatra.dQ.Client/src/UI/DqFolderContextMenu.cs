/*
 * Drives the dQ entries and the built-in Outlook entries on the folder context menu. On
 * construction it registers dQ commands keyed by class name. On Outlook 2010 and later it also
 * creates one MsoCommand per built-in control name in the nested enum. UpdateCommands loads the
 * clicked folder into a shared FolderSelection and pushes it into every command, then either
 * invalidates the built-in ribbon controls (2010+) or rebuilds temporary buttons on the 2007
 * CommandBar. The Ribbon callbacks answer from the same dictionaries, so their results reflect
 * whichever folder was last passed to an update.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using stdole;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.Synchronization;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.UI
{
    internal class DqFolderContextMenu
    {
        /// <summary>
        /// Names of built-in Outlook folder context-menu controls. InitializeMsoCommands turns each
        /// name into an MsoCommand id, and the Mso callbacks look controls up by that id. A member
        /// name that differs from the control's id is never matched, so that control falls back to
        /// visible and enabled.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        private enum ContextMenuControlType
        {
            NewFolder,
            RenameThisFolder,
            CopyThisFolder,
            MoveThisFolder,
            DeleteThisFolder,
            FolderPropertiesContext,
            EmptyFolder,
            DeleteAll   
        }

        /// <summary>
        /// Backing store for Commands, created on first access; keys are command class names, and
        /// the Ribbon callbacks compare those keys against IRibbonControl.Id.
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
        /// One FolderSelection shared by every command, created with true to mark it as coming from
        /// the context menu; each update overwrites its state rather than creating a new instance.
        /// </summary>
        private FolderSelection __folderSelection;

        private FolderSelection FolderSelection
        {
            get
            {
                if (__folderSelection == null)
                {
                    __folderSelection = new FolderSelection(true);
                }

                return __folderSelection;
            }
        }

        /// <summary>
        /// Any exception during setup is logged and swallowed, so the menu can still exist with
        /// only the commands registered before the failure.
        /// </summary>
        public DqFolderContextMenu()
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
                LogManager.This.PostError(LogCategoryType.AddIn, "DqFolderContextMenu.SetupUI", ex);
            }
        }

        /// <summary>
        /// Order matters: the selection is updated before the commands read it, and the
        /// version-specific refresh comes last so it sees the commands' new state.
        /// </summary>
        public void UpdateCommands(CommandBar pCommandBar, MAPIFolder pFolder)
        {
            FolderSelection.Update(pFolder);

            foreach (DqCommandBase command in Commands.Values)
            {
                command.UpdateContextMenu(FolderSelection);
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
            // EmptyQuarantineCommand is registered only when the brand is not SpamReporter and the
            // cloud variant is off; ConfigurationCommand is registered in every case.
            if (ClientManager.SettingBrand != Branding.BrandType.SpamReporter 
                && !ClientManager.IsSpamReporterCloud)
            {
                CreateCommand(new EmptyQuarantineCommand());
            }
           
            CreateCommand(new ConfigurationCommand());
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each command class can be registered once;
        /// a second instance of the same type would abort CreateCommands, and the constructor would
        /// log the exception.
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
        /// Each MsoCommand recomputes its state from the current folder, then its control is
        /// invalidated so Outlook calls RibbonIsMsoVisible and RibbonIsMsoEnabled again for it.
        /// </summary>
        private void Update2010()
        {
            foreach (MsoCommand command in MsoCommands.Values)
            {
                command.UpdateContextMenu(FolderSelection);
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
        /// Unlike CreateCommand, a repeated id is silently ignored instead of throwing.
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
            // On Outlook 2013 and 2016 the shared selection is refreshed here from the control's
            // Context folder before answering, repeating the UpdateCommands steps for the ribbon;
            // a Context that is not a MAPIFolder leaves the previous state in place.
            if (ClientManager.This.Version == DataContracts.VersionType.Outlook2013
                || ClientManager.This.Version == DataContracts.VersionType.Outlook2016)
            {
                MAPIFolder lMapiFolder = pRibbonControl.Context as MAPIFolder;
                if (lMapiFolder != null)
                {
                    FolderSelection.Update(lMapiFolder);

                    foreach (DqCommandBase lCommand in Commands.Values)
                    {
                        lCommand.UpdateContextMenu(FolderSelection);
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
        /// Outlook's own action is cancelled when our state says the control is disabled or hidden.
        /// For EmptyFolder and DeleteAll on a quarantine folder, the default is always cancelled
        /// and the quarantine is emptied through SynchronizationManager instead. Example: DeleteAll
        /// on a quarantine folder that reports enabled and visible starts with pCancelDefault
        /// false, then ends with it true.
        /// </summary>
        public void RibbonOnMsoAction(IRibbonControl pRibbonControl, ref bool pCancelDefault)
        {
            pCancelDefault = !RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl);

            if (pRibbonControl.Id == ContextMenuControlType.EmptyFolder.ToString() ||
                pRibbonControl.Id == ContextMenuControlType.DeleteAll.ToString())
            {
                if (FolderSelection != null && FolderSelection.IsQTFolder)
                {
                    pCancelDefault = true;
                    SynchronizationManager.This.EmptyQuarantine();
                }
            }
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
        /// For dQ folders the built-in commands on the bar are disabled first; the dQ buttons are
        /// added in every case.
        /// </summary>
        private void Update2007(CommandBar pCommandBar)
        {
            if (FolderSelection.IsModusFolder)
            {
                OlCommands.MakeCommandsDisable(pCommandBar);
            }
            
            Bind2007(pCommandBar);
        }

        /// <summary>
        /// Old bindings are disposed before new buttons are added, so after each opening only the
        /// bindings for the current buttons remain.
        /// </summary>
        private void Bind2007(CommandBar pCommandBar)
        {
            CleanupBindings();

            // The brands without a local quarantine have no empty command.
            if (Commands.ContainsKey(typeof(EmptyQuarantineCommand).Name))
            {
                // In CommandBarControls.Add, Before is 3 and Temporary is true, so the button is
                // inserted at position 3 and is not saved with the bar; BeginGroup draws a
                // separator above it.
                CommandBarButton Empty = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 3, true) as CommandBarButton;
                Empty.BeginGroup = true;
                AddBinding(Commands[typeof(EmptyQuarantineCommand).Name], Empty);
            }

            CommandBarButton Configure = pCommandBar.Controls.Add(MsoControlType.msoControlButton, 1, String.Empty, 4, true) as CommandBarButton;
            AddBinding(Commands[typeof(ConfigurationCommand).Name], Configure);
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
        /// Each binding is disposed before the list is emptied, so no binding is dropped without
        /// being released.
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
