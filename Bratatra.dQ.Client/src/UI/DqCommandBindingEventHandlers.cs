/*
 * Attaches or detaches, in one method, every event link between a command, its optional
 * command-bar button, the global managers and the explorer. Attaching first subscribes the
 * command's own change events and the button's Click. It then adds the command's enabling updaters
 * for each EnableType flag, ExecuteCommand for each TriggerType flag, and the unread updater for
 * UpdateUIType.QtUnRead. Detaching removes these handlers without consulting the flags, so a
 * correct detach relies on _command, _commandBarButton and _dqExplorer being the same objects as
 * when attaching.
 */
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Commands;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Hooks a command up to the events that enable it, show it and trigger it.
    /// </summary>
    internal partial class DqCommandBinding
    {
        private void ManageEventHandlers(bool pIsAttached)
        {
            if (pIsAttached)
            {
                _command.CanExecuteChanged += UpdateEnabled;
                _command.VisibleChanged += UpdateVisible;
                _command.TooltipChanged += UpdateTooltip;
                // Without a button, only the event-driven updates and triggers are wired, and
                // nothing here reaches HandleClick.
                if (_commandBarButton != null)
                    _commandBarButton.Click += HandleClick;

                // The enabling handlers come before the triggers, so a triggered command sees its
                // new state.
                if (_command.EnableType.HasFlag(EnableType.Connected))
                    ConnectionManager.This.ConnectedChanged += _command.UpdateEnabledConnected;
                if (_command.EnableType.HasFlag(EnableType.Authenticated))
                    AuthenticationManager.This.AuthenticationChanged += _command.UpdateEnabledAuthenticated;
                if (_command.EnableType.HasFlag(EnableType.Licensed))
                    LicenseManager.This.LicenseChanged += _command.UpdateEnabledLicensed;
                if (_command.EnableType.HasFlag(EnableType.PciCompliant))
                    PciComplianceManager.This.PciComplianceChanged += _command.UpdateEnabledPciCompliant;
                // Either selection flag hooks the same handler. With no _dqExplorer, selection-
                // and folder-based enabling is never refreshed by events.
                if (_dqExplorer != null && (_command.EnableType.HasFlag(EnableType.SingleSelection) || _command.EnableType.HasFlag(EnableType.MultipleSelection)))
                    _dqExplorer.SelectionChanged += _command.UpdateEnabledMailSelection;
                if (_dqExplorer != null && (_command.EnableType.HasFlag(EnableType.InQTFolder) || _command.EnableType.HasFlag(EnableType.InAnyQTFolder) || _command.EnableType.HasFlag(EnableType.OutAnyQTFolder)))
                    _dqExplorer.FolderChanged += _command.UpdateEnabledFolderSelection;

                if (_command.TriggerType.HasFlag(TriggerType.ConnectedChanged))
                    ConnectionManager.This.ConnectedChanged += ExecuteCommand;
                if (_command.TriggerType.HasFlag(TriggerType.AuthenticatedChanged))
                    AuthenticationManager.This.AuthenticationChanged += ExecuteCommand;
                if (_dqExplorer != null && _command.TriggerType.HasFlag(TriggerType.SelectionChanged))
                    _dqExplorer.SelectionChanged += ExecuteCommand;
                if (_dqExplorer != null && _command.TriggerType.HasFlag(TriggerType.FolderChanged))
                    _dqExplorer.FolderChanged += ExecuteCommand;

                // Hooked only if the quarantine folder exists at this moment; a folder that
                // appears later is not subscribed by this call.
                if (_command.UpdateUIType.HasFlag(UpdateUIType.QtUnRead) && ClientManager.This.QtFolder != null)
                    ClientManager.This.QtFolder.UnReadChanged += UpdateUnread;
            }
            else
            {
                _command.CanExecuteChanged -= UpdateEnabled;
                _command.VisibleChanged -= UpdateVisible;
                _command.TooltipChanged -= UpdateTooltip;
                if (_commandBarButton != null)
                    _commandBarButton.Click -= HandleClick;

                // These come off whatever EnableType and TriggerType hold now, so a handler that
                // was added under different flags is still removed.
                ConnectionManager.This.ConnectedChanged -= _command.UpdateEnabledConnected;
                AuthenticationManager.This.AuthenticationChanged -= _command.UpdateEnabledAuthenticated;
                LicenseManager.This.LicenseChanged -= _command.UpdateEnabledLicensed;
                PciComplianceManager.This.PciComplianceChanged -= _command.UpdateEnabledPciCompliant;
                ConnectionManager.This.ConnectedChanged -= ExecuteCommand;
                AuthenticationManager.This.AuthenticationChanged -= ExecuteCommand;
                // The explorer's handlers can only be removed while the explorer is still set.
                if (_dqExplorer != null)
                {
                    _dqExplorer.SelectionChanged -= _command.UpdateEnabledMailSelection;
                    _dqExplorer.FolderChanged -= _command.UpdateEnabledFolderSelection;
                    _dqExplorer.SelectionChanged -= ExecuteCommand;
                    _dqExplorer.FolderChanged -= ExecuteCommand;
                }
                // QtFolder is read again here and may be null by now.
                if (ClientManager.This.QtFolder != null)
                    ClientManager.This.QtFolder.UnReadChanged -= UpdateUnread;
            }
        }
    }
}
