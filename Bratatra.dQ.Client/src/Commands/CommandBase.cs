using System;
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.Office.Interop.Outlook;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.UI;
using Bratatra.Framework.Core.Extensions;

namespace Bratatra.dQ.Client.Commands
{
    /// <summary>
    /// Defines the basic behavior of a client command.
    /// </summary>
    abstract class CommandBase : ICommand
    {
        /// <summary>   Occurs when the changes availability to execute. </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>   The enabled. </summary>
        protected bool _enabled;

        /// <summary>   
        /// Gets or sets a value indicating whether this instance is enabled. 
        /// This value is the combination of values from "IsEnabled...". 
        /// </summary>
        protected virtual bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                // Returning early on an unchanged value keeps OnEnabledChanged and
                // CanExecuteChanged from firing when nothing changed.
                if (_enabled == value)
                {
                    return;
                }

                // The field is written before the hook and the event run, so handlers that read
                // Enabled already see the new value.
                _enabled = value;
                OnEnabledChanged();

                if (CanExecuteChanged != null)
                {
                    // Handlers receive a CanExecuteEventArgs that carries the new state; a handler
                    // that only knows EventArgs has to cast to read it.
                    CanExecuteChanged(this, new CanExecuteEventArgs(_enabled));
                }
            }
        }

        /// <summary> Called when Enabled changes. </summary>
        protected virtual void OnEnabledChanged()
        {
        }

        /// <summary>   Occurs when the visibility change. </summary>
        public event EventHandler VisibleChanged;

        /// <summary>   The visible. </summary>
        protected bool _visible;

        /// <summary>   Gets or sets a value indicating whether this command appears in the context menu. </summary>
        /// 
        /// <value> True if enabled context menu, false if not. </value>
        public virtual bool Visible
        {
            get
            {
                return _visible;
            }
            set
            {
                // Same guard as Enabled: OnVisibleChanged and VisibleChanged fire only on a real
                // change.
                if (_visible == value)
                {
                    return;
                }

                _visible = value;
                OnVisibleChanged();

                if (VisibleChanged != null)
                {
                    VisibleChanged(this, new VisibleEventArgs(_visible));
                }
            }
        }

        /// <summary> Called when Visible changes. </summary>
        protected virtual void OnVisibleChanged()
        {
        }

        /// <summary>Gets the type of the enable.</summary>
        /// <value>The type of the enable.</value>
        public EnableType EnableType
        {
            get
            {
                return _enableType;
            }
            protected set
            {
                // Assigning the enable type recomputes every partial enabled flag, so a subclass
                // must set its type before relying on Enabled.
                _enableType = value;
                InitializeEnabled();
            }
        }

        private EnableType _enableType;

        /// <summary>
        /// The visible type.
        /// </summary>
        protected VisibleType _visibleType;

        /// <summary>
        /// Each flag records one condition, and CombineEnabled requires all of them, together with
        /// _isServerAllowed, to be true.
        /// </summary>
        private bool _isEnabledConnected;
        private bool _isEnabledAuthenticated;
        private bool _isEnabledLicensed;
        private bool _isEnabledFolder;
        private bool _isEnabledSelection;

        /// <summary>Initializes a new instance of the <see cref="CommandBase" /> class.</summary>
        public CommandBase()
        {
            // Both start true until EnableType is assigned, which then recomputes _enabled.
            _visible = true;
            _enabled = true;
        }

        /// <summary>
        /// Folder and selection flags start true unless the type needs a specific folder or
        /// selection, because no folder or mail is known yet to test against.
        /// </summary>
        private void InitializeEnabled()
        {
            ComputeEnabled(ConnectionManager.This);
            ComputeEnabled(AuthenticationManager.This);
            ComputeEnabled(LicenseManager.This);
            // This calls the virtual ComputeEnabled(PciComplianceManager), so a subclass override
            // runs while the base constructor chain is still executing.
            ComputeEnabled(PciComplianceManager.This);

            _isEnabledFolder = !EnableType.HasFlag(EnableType.InQTFolder) &&
                               !EnableType.HasFlag(EnableType.InAnyQTFolder) &&
                               !EnableType.HasFlag(EnableType.OutAnyQTFolder);

            _isEnabledSelection = !EnableType.HasFlag(EnableType.SingleSelection) && !EnableType.HasFlag(EnableType.CategoryAllowed);

            // The field is written directly, so neither OnEnabledChanged nor CanExecuteChanged
            // fires during initialization.
            _enabled = CombineEnabled();
        }

        /// <summary>Updates the context menu.</summary>
        /// <param name="pMailSelection">The p mail selection.</param>
        public void UpdateContextMenu(MailSelection pMailSelection)
        {
            UpdateContextMenu((object)pMailSelection);
        }

        /// <summary>Updates the context menu.</summary>
        /// <param name="pFolderSelection">The p folder selection.</param>
        public void UpdateContextMenu(FolderSelection pFolderSelection)
        {
            UpdateContextMenu((object)pFolderSelection);
        }

        /// <summary>   Updates the context menu. </summary>
        /// 
        /// <param name="pStoreSelection">  The store selection. </param>
        public void UpdateContextMenu(StoreSelection pStoreSelection)
        {
            UpdateContextMenu((object)pStoreSelection);
        }

        private void UpdateContextMenu(object pObject)
        {
            // set visible then
            // set enabled
            if (!UpdateVisibleContextMenu(pObject))
            {
                // override debug display
                if (GetType().Name.ToLower().Contains("configuration") && _enabled && _visibleType.HasFlag(VisibleType.Debug) &&
                    !System.Reflection.Assembly.GetExecutingAssembly().IsDebug())
                {
                    _visible = false;
                    _enabled = false;
                }

                // When the visibility check hides the item, the checks below are skipped, so
                // _enabled keeps its last value.
                return;
            }

            // The fixed All and None types are left exactly as the constructor and
            // IsGlobalEnableType set them.
            if (EnableType == EnableType.All || EnableType == EnableType.None)
            {
                return;
            }

            // The && chain stops at the first failure, so the later partial flags keep stale
            // values; they are refreshed on the next full recompute.
            _enabled = ComputeEnabled(PciComplianceManager.This) &&
                       ComputeEnabled(ConnectionManager.This) &&
                       ComputeEnabled(AuthenticationManager.This) &&
                       ComputeEnabled(LicenseManager.This);

            if (!_enabled)
            {
                return;
            }

            // This changes the fields directly and raises no events, so a menu that reads Visible
            // and Enabled afterwards must poll them.
            if (pObject is MailSelection mailSelection_)
            {
                if (mailSelection_.ContainsMultipleItems &&
                    _enableType.HasFlag(EnableType.SingleSelection))
                {
                    // A single-selection command is hidden, not only disabled, when several mails
                    // are selected.
                    _visible = false;
                }

                _enabled = ComputeEnabled(mailSelection_);

                // Commands are picked out by type name: any class whose name contains "release"
                // stays disabled for a single mail whose parent folder is not a quarantine folder.
                if (GetType().Name.ToLower().Contains("release") && _enabled)
                {
                    if (mailSelection_.MailItem != null)
                    {
                        // Parent comes back typed as object from interop and is assigned to
                        // MAPIFolder through dynamic conversion; a parent of another type would
                        // throw here.
                        MAPIFolder mapiFolder = mailSelection_.MailItem.Parent;

                        if (mapiFolder != null && !mapiFolder.IsQuarantineFolder())
                        {
                            _enabled = false;
                        }
                    }
                }

                return;
            }

            if (pObject is FolderSelection selection)
            {
                _enabled = ComputeEnabled(selection);
                return;
            }

            if (pObject is StoreSelection storeSelection)
            {
                // The store result is not stored in any partial flag, so CombineEnabled never
                // takes it into account.
                _enabled = ComputeEnabled(storeSelection);
                return;
            }
        }

        /// <summary>Updates the context menu.</summary>
        /// <param name="pObject">The p object.</param>
        protected bool UpdateVisibleContextMenu(object pObject)
        {
            // Visible should only trick context menu event so this should only work:
            // when _visibleType != VisibleType.All && pObject is IContextMenu
            // Therefor using && (ands) operator should allow us to pass through. 

            // special case for undefined visible type
            if (!(pObject is IContextMenu) || !((IContextMenu)pObject).FromContextMenu)
            {
                // Any call that does not come from a context menu always makes the item visible,
                // whatever its visible type is.
                return _visible = true;
            }

            // debug context menu test
            if (_visibleType.HasFlag(VisibleType.Debug) &&
                !System.Reflection.Assembly.GetExecutingAssembly().IsDebug())
            {
                // The checks run in order and the first match hides the item, so a non-debug build
                // hides Debug items before any folder or mail test.
                return _visible = false;
            }

            // test if its a qt folder menu
            if (_visibleType.HasFlag(VisibleType.InQTFolder) &&
                pObject is FolderSelection selection &&
                !selection.IsQTFolder)
            {
                // The check applies only to a FolderSelection; other selection kinds pass it and
                // fall through to the later tests.
                return _visible = false;
            }

            // test if its NOT a modus mail menu
            if (_visibleType.HasFlag(VisibleType.IsModusMail) &&
                pObject is MailSelection mailSelection &&
                !mailSelection.IsModusMail)
            {
                return _visible = false;
            }

            // test if its a modus mail menu
            if (_visibleType.HasFlag(VisibleType.IsNotModusMail) &&
                pObject is MailSelection modusMailSelection &&
                modusMailSelection.IsModusMail)
            {
                return _visible = false;
            }

            return _visible = true;
        }

        /// <summary>
        /// Indicates when connected.
        /// </summary>
        public void UpdateEnabledConnected(ConnectionManager pConnectionManager)
        {
            // With an All or None type this forces Enabled and skips the partial flags completely.
            if (IsGlobalEnableType())
            {
                return;
            }

            ComputeEnabled(pConnectionManager);

            // Going through the Enabled setter raises CanExecuteChanged only when the combined
            // value really changes.
            Enabled = CombineEnabled();
        }

        /// <summary>  Indicates when authenticated.  </summary>
        /// 
        /// <param name="pAuthenticationManager">   Manager for authentication. </param>
        public void UpdateEnabledAuthenticated(AuthenticationManager pAuthenticationManager)
        {
            if (IsGlobalEnableType())
            {
                return;
            }

            ComputeEnabled(pAuthenticationManager);

            Enabled = CombineEnabled();
        }

        /// <summary>
        /// Indicates when licensed.
        /// </summary>
        public void UpdateEnabledLicensed(LicenseManager pLicenseManager)
        {
            if (IsGlobalEnableType())
            {
                return;
            }

            ComputeEnabled(pLicenseManager);

            Enabled = CombineEnabled();
        }

        /// <summary>
        /// Indicates when PCI compliant.
        /// </summary>
        public void UpdateEnabledPciCompliant(PciComplianceManager pPciComplianceManager)
        {
            if (IsGlobalEnableType())
            {
                return;
            }

            ComputeEnabled(pPciComplianceManager);

            Enabled = CombineEnabled();
        }

        /// <summary>
        /// Indicates when mail selection is valid.
        /// </summary>
        /// <param name="pDqExplorer">The message store.</param>
        /// <param name="pMailSelection">The mail selection.</param>
        public void UpdateEnabledMailSelection(DqExplorer pDqExplorer, MailSelection pMailSelection)
        {
            // The explorer parameter is not used; only the mail selection feeds into the result.
            if (IsGlobalEnableType())
            {
                return;
            }

            ComputeEnabled(pMailSelection);

            Enabled = CombineEnabled();
        }

        /// <summary>
        /// Indicates when folder selection is valid.
        /// </summary>
        /// <param name="pDqExplorer">The message store.</param>
        /// <param name="pFolderSelection">The mail selection.</param>
        public void UpdateEnabledFolderSelection(DqExplorer pDqExplorer, FolderSelection pFolderSelection)
        {
            if (IsGlobalEnableType())
            {
                return;
            }

            ComputeEnabled(pFolderSelection);

            Enabled = CombineEnabled();
        }

        /// <summary>
        /// Combines the enabled states.
        /// </summary>
        private bool CombineEnabled()
        {
            // This is a pure AND: one false flag disables the command, and there is no way to
            // override it per condition.
            return _isEnabledConnected &&
                   _isEnabledAuthenticated &&
                   _isEnabledLicensed &&
                   _isEnabledFolder &&
                   _isEnabledSelection &&
                   _isServerAllowed;
        }

        private bool IsGlobalEnableType()
        {
            // All and None are compared by equality, not by HasFlag, so they count as global only
            // when no other flag is combined with them.
            if (EnableType == EnableType.All)
            {
                Enabled = true;
                return true;
            }

            if (EnableType == EnableType.None)
            {
                Enabled = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="pObject">The object to execute.</param>
        public abstract void Execute(object pObject);

        /// <summary>
        /// Indicates whether this command can execute.
        /// </summary>
        /// <param name="pObject">The object to execute.</param>
        /// <returns></returns>
        public bool CanExecute(object pObject)
        {
            // The argument is ignored; the result reflects the state from the last selection or
            // manager update.
            return Enabled;
        }

        /// <summary>
        /// The selected mail item.
        /// </summary>
        protected MailItem SelectedMailItem
        {
            get;
            private set;
        }

        /// <summary>
        /// The selected mail items.
        /// </summary>
        protected List<MailItem> SelectedMailItems
        {
            get;
            private set;
        }

        private bool ComputeEnabled(ConnectionManager pConnectionManager)
        {
            if (EnableType.HasFlag(EnableType.Connected) &&
                pConnectionManager.Connected == false)
            {
                return _isEnabledConnected = false;
            }
            return _isEnabledConnected = true;
        }

        private bool ComputeEnabled(AuthenticationManager pAuthenticationManager)
        {
            if (EnableType.HasFlag(EnableType.Authenticated) &&
                pAuthenticationManager.CurrentState.Authenticated == false)
            {
                return _isEnabledAuthenticated = false;
            }
            return _isEnabledAuthenticated = true;
        }

        private bool ComputeEnabled(LicenseManager pLicenseManager)
        {
            if (EnableType.HasFlag(EnableType.Licensed) &&
                (pLicenseManager.IsLicensed == false || pLicenseManager.IsLicensed == null))
            {
                return _isEnabledLicensed = false;
            }
            return _isEnabledLicensed = true;
        }

        /// <summary>   The server allowed. </summary>
        protected bool _isServerAllowed;

        /// <summary>   Gets a value indicating whether this instance is enabled server allowed. </summary>
        protected virtual bool ComputeEnabled(PciComplianceManager pPciComplianceManager)
        {
            return _isServerAllowed = true;
        }

        private bool ComputeEnabled(StoreSelection pStoreSelection)
        {
            // Leaves the command enabled in the Address Book.
            if (pStoreSelection.Store == null)
            {
                return true;
            }

            // Disables the command in the Modus Store.
            if (EnableType.HasFlag(EnableType.OutAnyQTFolder) && pStoreSelection.IsModusStore)
            {
                return false;
            }

            return true;
        }

        private bool ComputeEnabled(FolderSelection pFolderSelection)
        {
            // With no folder the folder test passes, so a mail-only context never blocks on folder
            // rules.
            if (pFolderSelection.Folder == null)
            {
                return _isEnabledFolder = true;
            }

            if (EnableType.HasFlag(EnableType.InQTFolder) &&
                !pFolderSelection.IsQTFolder)
            {
                return _isEnabledFolder = false;
            }

            if (EnableType.HasFlag(EnableType.InAnyQTFolder) &&
                !pFolderSelection.IsModusFolder)
            {
                return _isEnabledFolder = false;
            }

            if (EnableType.HasFlag(EnableType.OutAnyQTFolder) &&
                pFolderSelection.IsModusFolder)
            {
                return _isEnabledFolder = false;
            }

            // This reads Folder.Items.Count through interop every time, and with a large folder
            // that may be slow.
            if (EnableType.HasFlag(EnableType.QTFolderNotEmpty) &&
                pFolderSelection.Folder.Items.Count == 0)
            {
                return _isEnabledFolder = false;
            }

            return _isEnabledFolder = true;
        }

        private bool ComputeEnabled(MailSelection pMailSelection)
        {
            // The selection is saved before any check so that Execute and IsMultipleConfirmed can
            // work on it even when the command ends up disabled.
            SelectedMailItem = pMailSelection.MailItem;
            SelectedMailItems = pMailSelection.MailItems;

            // A selection with no mail item does not restrict the command.
            if (pMailSelection.MailItem == null)
            {
                return _isEnabledSelection = true;
            }

            // have a single selection but it's not
            if (EnableType.HasFlag(EnableType.SingleSelection) &&
                pMailSelection.ContainsMultipleItems)
            {
                return _isEnabledSelection = false;
            }

            // test command for single mail
            if (pMailSelection.ContainsMultipleItems == false)
            {
                if (EnableType.HasFlag(EnableType.InQTFolder) &&
                    !pMailSelection.IsModusMail)
                {
                    return _isEnabledSelection = false;
                }

                if (EnableType.HasFlag(EnableType.InAnyQTFolder) &&
                    !pMailSelection.IsModusMail)
                {
                    return _isEnabledSelection = false;
                }

                if (EnableType.HasFlag(EnableType.OutAnyQTFolder) &&
                    pMailSelection.IsModusMail)
                {
                    return _isEnabledSelection = false;
                }

                if (EnableType.HasFlag(EnableType.CategoryAllowed) &&
                    !pMailSelection.IsCategoryAllowed)
                {
                    return _isEnabledSelection = false;
                }

                return _isEnabledSelection = true;
            }

            // test command for multiple mails
            if (EnableType.HasFlag(EnableType.InQTFolder) &&
                !pMailSelection.AreModusMails)
            {
                return _isEnabledSelection = false;
            }

            if (EnableType.HasFlag(EnableType.InAnyQTFolder) &&
                !pMailSelection.AreModusMails)
            {
                return _isEnabledSelection = false;
            }

            if (EnableType.HasFlag(EnableType.OutAnyQTFolder) &&
                pMailSelection.AreModusMails)
            {
                return _isEnabledSelection = false;
            }

            if (EnableType.HasFlag(EnableType.CategoryAllowed) &&
                !pMailSelection.AreCategoryAllowed)
            {
                return _isEnabledSelection = false;
            }

            return _isEnabledSelection = true;
        }
    }
}
