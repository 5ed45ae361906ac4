using System;
using System.Collections.Generic;
using System.Reflection;
using Bratatra.dQ.Client.Commands;
using Bratatra.Framework.Core.Log.Interface;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using Bratatra.Framework.Core.Extensions;
using Bratatra.dQ.Client.Extensions;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>This class manages the context menus for Outlook's Dq store. </summary>
    internal class DqStoreContextMenu
    {
        #region context menu control type

        /// <summary>Reflection control type enumeration.</summary>
        [Obfuscation(Exclude = true)]
        private enum ContextMenuControlType
        {
            /// <summary>Opens the file location.</summary>
            OpenFileLocation,

            /// <summary>Closes the store.</summary>
            CloseOutlookDataFile,

            /// <summary>Creates new folder.</summary>
            NewFolder,

            /// <summary>Shows sharing permissions.</summary>
            SharingPermissions,

            /// <summary>Shows data file properties.</summary>
            DataFileProperties
        }

        #endregion context menu control type

        #region Commands

        /// <summary>Contextual menu commands.</summary>
        private Dictionary<string, DqCommandBase> __commands;

        /// <summary>Contextual menu commands.</summary>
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

        /// <summary>Current dQ store selection.</summary>
        private StoreSelection __storeSelection;

        /// <summary> Current dQ store selection.</summary>
        private StoreSelection StoreSelection
        {
            get
            {
                if (__storeSelection == null)
                {
                    // Created on first use with the flag true; the same instance is then updated
                    // in place for every store, so commands always see the most recent selection.
                    __storeSelection = new StoreSelection(true);
                }
                return __storeSelection;
            }
        }

        #endregion Commands

        #region constructors

        /// <summary>Constructor.</summary>
        public DqStoreContextMenu()
        {
            // Any failure while building commands is logged and swallowed, so the object is still
            // created with whatever commands were added before the exception.
            try
            {
                CreateCommands();
                // MSO commands are created only on Outlook 2010 and later, so on older versions
                // MsoCommands stays empty and the Mso callbacks report every control as enabled
                // and visible.
                if (ClientManager.This.IsOutlook2010AndUp)
                {
                    Setup2010UI();
                }
            }
            catch (Exception lException)
            {
                LogManager.This.PostError(LogCategoryType.AddIn, "DqStoreContextMenu.SetupUI", lException);
            }
        }

        #endregion constructors

        #region administrator-specific methods

        /// <summary>Updates the command bar controls based on the context.</summary>
        /// <param name="pCommandBar">Command bar to update.</param>
        /// <param name="pStore">Store Outlook item.</param>
        public void UpdateCommands(Office.CommandBar pCommandBar, Outlook.Store pStore)
        {
            // The selection must be refreshed before the loop, since every command reads its state
            // from it.
            StoreSelection.Update(pStore);

            //Defines button status.
            foreach (DqCommandBase lCommand in Commands.Values)
            {
                lCommand.UpdateContextMenu(StoreSelection);
            }

            // Outlook 2010 and later drive their buttons through the MSO commands and ribbon
            // invalidation; older versions get the command bar passed in instead.
            if (ClientManager.This.IsOutlook2010AndUp)
            {
                Update2010();
            }
            else
            {
                Update2007(pCommandBar);
            }
        }

        #endregion administrator-specific methods

        #region private methods

        /// <summary>Create commands for context menus.</summary>
        private void CreateCommands()
        {
        }

        /// <summary>Adds the command to the collection.</summary>
        /// <param name="pCommand">Command to add.</param>
        private void CreateCommand(DqCommandBase pCommand)
        {
            // Commands are keyed by their type name, and the ribbon callbacks look them up by
            // control id, so a command is found only when its class name equals the ribbon control
            // id; adding two commands of the same type throws.
            Commands.Add(pCommand.GetType().Name, pCommand);
        }

        #endregion private methods

        #region OL 2007

        /// <summary>This property manages the collection of binding for dQ store context menu command
        /// to contextual menu.</summary>
        private List<DqCommandBinding> __bindings;

        /// <summary>This property manages the collection of binding for dQ store context menu command
        /// to contextual menu.</summary>
        private List<DqCommandBinding> Bindings
        {
            get
            {
                //Allocate the collection.
                if (__bindings == null)
                {
                    __bindings = new List<DqCommandBinding>();
                }
                return __bindings;
            }
        }

        /// <summary>Updates command bar for OL 2007.</summary>
        /// <param name="pCommandBar">Command bar to update.</param>
        private void Update2007(Office.CommandBar pCommandBar)
        {
            //If must hide dQ logical fodler.
            if (StoreSelection.IsModusStore)
            {
                // Buttons on the command bar are disabled only for a store flagged IsModusStore;
                // for other stores they keep their current state.
                OlCommands.MakeCommandsDisable(pCommandBar);
            }

            Bind2007(pCommandBar);
        }

        /// <summary>Binds commands to command bar for OL 2007.</summary>
        /// <param name="pCommandBar">Command bar to bind commands to.</param>
        private void Bind2007(Office.CommandBar pCommandBar)
        {
        }

        /// <summary>Adds a binding to binding list.</summary>
        /// <param name="pCommand">dQ command instance.</param>
        /// <param name="pCommandBarButton">Command Bar control.</param>
        private void AddBinding(DqCommandBase pCommand, Office.CommandBarControl pCommandBarButton)
        {
            // A control that is not a CommandBarButton is passed on as null by the "as" cast.
            Bindings.Add(new DqCommandBinding(pCommand, pCommandBarButton as Office.CommandBarButton));
        }

        /// <summary>Resets the bindings.</summary>
        private void CleanupBindings()
        {
            // Each binding is disposed before the list is cleared, so no binding is left alive
            // once it has been removed from the list.
            foreach (DqCommandBinding lBinding in Bindings)
            {
                lBinding.Dispose();
            }
            Bindings.Clear();
        }

        #endregion OL 2007

        #region OL 2010

        /// <summary>Ribbon (Mso) commands.</summary>
        private Dictionary<string, MsoCommand> __msoCommands;

        /// <summary>Outlook 2010 and on Ribbon (Mso) commands.</summary>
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

        /// <summary>Allocates and initializes the ribbon controls.</summary>
        private void Setup2010UI()
        {
            InitializeMsoCommands();
        }

        /// <summary>Updates the command controls (OL2010 Ribbon/Office).</summary>
        private void Update2010()
        {
            foreach (MsoCommand lMsoCommand in MsoCommands.Values)
            {
                lMsoCommand.UpdateContextMenu(StoreSelection);
                // Invalidating each control makes the ribbon query its callbacks again, so the new
                // state from UpdateContextMenu is shown on the next display.
                ClientManager.This.InvalidateControlMso(lMsoCommand.Id);
            }
        }

        /// <summary>Creates the commands for the ribbon controls.</summary>
        private void InitializeMsoCommands()
        {
            string[] names = EnumExtension.GetNames<ContextMenuControlType>();
            foreach (string name in names)
            {
                CreateMsoCommand(new MsoCommand(name, EnableType.OutAnyQTFolder));
            }
        }

        /// <summary>Adds a MSO command to the collection.</summary>
        /// <param name="pCommand">Command to add.</param>
        private void CreateMsoCommand(MsoCommand pCommand)
        {
            // A duplicate id is ignored rather than added, so a second command with an existing id
            // never replaces the first and Dictionary.Add never throws here.
            if (MsoCommands.ContainsKey(pCommand.Id))
            {
                return;
            }
            MsoCommands.Add(pCommand.Id, pCommand);
        }

        #endregion OL 2010

        #region Office RibbonX API

        /// <summary>Manages RibbonX for outlook 2007 and 2010 and Office 2007 and 2010.</summary>
        /// <param name="pRibbonControl">Ribbon control.</param>
        /// <returns>True / False if the control is visible.</returns>
        public bool RibbonIsVisible(Office.IRibbonControl pRibbonControl)
        {
            // Ids this class does not own stay visible, so other add-ins' or built-in controls
            // sharing this callback are not hidden.
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }
            return Commands[pRibbonControl.Id].Visible;
        }

        /// <summary>Determines if a control in the Quarantine period pRibbonControl is enabled.</summary>
        /// <param name="pRibbonControl">The IRibbonControl interface, which represents any control on the ribbon.</param>
        /// <returns> True or False depending if the control should be enabled.</returns>
        public bool RibbonIsEnabled(Office.IRibbonControl pRibbonControl)
        {
            // Unknown ids default to enabled for the same reason.
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }
            return Commands[pRibbonControl.Id].CanExecute(this);
        }

        /// <summary>Manages the label of the control.</summary>
        /// <param name="pRibbonControl">IRibbonControl instance.</param>
        /// <returns>The label of the control if found, empty string otherwise.</returns>
        public string RibbonGetLabel(Office.IRibbonControl pRibbonControl)
        {
            // An unknown id gets an empty label rather than an exception.
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return string.Empty;
            }
            return Commands[pRibbonControl.Id].Label;
        }

        /// <summary>
        /// Get the Screentip for a ribbon control.
        /// </summary>
        /// <param name="pRibbonControl"> The Control.</param>
        /// <returns>The string containing the Screentip for the control.</returns>
        public string RibbonScreenTip(Office.IRibbonControl pRibbonControl)
        {
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return string.Empty;
            }
            return Commands[pRibbonControl.Id].Tooltip;
        }

        /// <summary>Manages Ribbon Controls images.</summary>
        /// <param name="pRibbonControl">IRibbonControl instance.</param>
        /// <returns>The image of the control.</returns>
        public stdole.IPictureDisp RibbonGetImage(Office.IRibbonControl pRibbonControl)
        {
            // Null means the ribbon shows no custom image for that control.
            if (!Commands.ContainsKey(pRibbonControl.Id) )
            {
                return null;
            }

            return Commands[pRibbonControl.Id].LargeImage;
        }

       
        /// <summary>Executes the desired command.</summary>
        /// <param name="pRibbonControl">IRibbonControl instance.</param>
        public void RibbonExecute(Office.IRibbonControl pRibbonControl)
        {
            // Unknown ids are ignored, so a click on an unrelated control runs nothing.
            if (!Commands.ContainsKey(pRibbonControl.Id))
            {
                return;
            }
            Commands[pRibbonControl.Id].Execute(this);
        }

        /// <summary>Manages Mso-Actions's visibility under Office 2010 (Ribbon and Outlook).</summary>
        /// <param name="pRibbonControl"> The Control.</param>
        /// <returns>True or false depending if the control is visible.</returns>
        public bool RibbonIsMsoVisible(Office.IRibbonControl pRibbonControl)
        {
            // MSO ids not created from ContextMenuControlType are left visible.
            if (!MsoCommands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }
            return MsoCommands[pRibbonControl.Id].Visible;
        }

        
        /// <summary>Manages Mso-Actions's visibility under Office 2010 (Ribbon and Outlook).</summary>
        /// <param name="pRibbonControl"> The Control.</param>
        /// <returns>True or false depending if the control is enabled.</returns>
        /// <remarks> This method is also called when user right click on OL Data File.</remarks>
        public bool RibbonIsMsoEnabled(Office.IRibbonControl pRibbonControl)
        {
            if (!MsoCommands.ContainsKey(pRibbonControl.Id))
            {
                return true;
            }

            // Only on Outlook 2010 and 2013, and only when the ribbon context is a store, the
            // selection and every command are refreshed here before the enabled state is read,
            // because this callback also fires on a right-click of a data file; on other versions
            // the state left by the last UpdateCommands call is used.
            if (ClientManager.This.Version == DataContracts.VersionType.Outlook2010 ||
                ClientManager.This.Version == DataContracts.VersionType.Outlook2013)
            {
                //Get Outlook store.
                Outlook.Store lStore = pRibbonControl.Context as Outlook.Store;
                if (lStore != null)
                {
                    //Is this Dq store.
                    StoreSelection.Update(lStore);

                    //Defines button status.
                    foreach (DqCommandBase lCommand in Commands.Values)
                    {
                        lCommand.UpdateContextMenu(StoreSelection);
                    }

                    Update2010();
                }
            }

            //Ribbon is disable only under Outlook environment.
            return MsoCommands[pRibbonControl.Id].CanExecute(this);
        }

        /// <summary>Occurs before default action is performed.</summary>
        /// <param name="pRibbonControl">IRibbonControl instance.</param>
        /// <param name="pCancelDefault">Set to true to cancel the default action.</param>
        public void RibbonOnMsoAction(Office.IRibbonControl pRibbonControl, ref bool pCancelDefault)
        {
            // The built-in action is cancelled when the matching MSO command is disabled or
            // hidden; ids not held in MsoCommands report enabled and visible, so their default
            // action always runs.
            pCancelDefault = !RibbonIsMsoEnabled(pRibbonControl) || !RibbonIsMsoVisible(pRibbonControl);
        }

        #endregion Office RibbonX API
    }
}
