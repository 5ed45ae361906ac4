using System;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Establishes binding between an Office CommandBarButton and a dQuarantine Command.
    /// </summary>
    internal partial class DqCommandBinding : IDisposable
    {
        private DqCommandBase _command;
        private DqExplorer _dqExplorer;
        private Microsoft.Office.Core.CommandBarButton _commandBarButton;


        public DqCommandBinding(DqCommandBase pCommand, Microsoft.Office.Core.CommandBarButton pCommandBarButton)
            : this(null, pCommand, pCommandBarButton)
        {
        }

        /// <summary>
        /// Used for commands without a control.
        /// </summary>
        /// <param name="pClientManager"></param>
        /// <param name="pCommand"></param>
        public DqCommandBinding(ClientManager pClientManager, DqCommandBase pCommand)
            : this((DqExplorer)null, pCommand, (Microsoft.Office.Core.CommandBarButton)null)
        {
        }

        /// <summary>
        /// Used for commands with a control on a dQuarantine Window.
        /// </summary>
        /// <param name="pDqExplorer"></param>
        /// <param name="pCommand"></param>
        /// <param name="pCommandBarButton"></param>
        public DqCommandBinding(DqExplorer pDqExplorer, DqCommandBase pCommand, Microsoft.Office.Core.CommandBarButton pCommandBarButton = null)
        {
            _command = pCommand;
            _dqExplorer = pDqExplorer;
            _commandBarButton = pCommandBarButton;

            _command.CustomizeButton(_commandBarButton);

            AttachEventHandlers();
        }

        #region Event Handlers -- Command

        /// <summary>
        /// Inspects command to determine if it should be enabled not.
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pEventArgs"></param>
        private void UpdateEnabled(object pSender, EventArgs pEventArgs)
        {
            if (!(pEventArgs is CanExecuteEventArgs))
            {
                return;
            }

            try
            {
                ClientManager.This.InvalidateControl(pSender.GetType().Name);
            }
            catch
            {
                //
                // This would fail if any of the Ribbon Callback methods have their names in any way changed.
                //
            }

            if (_commandBarButton == null)
            {
                return;
            }

            try
            {
                //
                // No need to check attribute flags since we registered the events with those requirements.
                //
                _commandBarButton.Enabled = (pEventArgs as CanExecuteEventArgs).CanExecute;
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "DqCommandBinding.UpdateUI", e);
            }
        }

        /// <summary>
        /// Inspects command to determine if it should be enabled not.
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pEventArgs"></param>
        private void UpdateVisible(object pSender, EventArgs pEventArgs)
        {
            if (!(pEventArgs is VisibleEventArgs))
            {
                return;
            }

            try
            {
                ClientManager.This.InvalidateControl(pSender.GetType().Name);
            }
            catch
            {
                //
                // This would fail if any of the Ribbon Callback methods have their names in any way changed.
                //
            }

            if (_commandBarButton == null)
            {
                return;
            }

            try
            {
                //
                // No need to check attribute flags since we registered the events with those requirements.
                //
                _commandBarButton.Visible = (pEventArgs as VisibleEventArgs).Visible;
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "DqCommandBinding.UpdateUI", e);
            }
        }

        /// <summary>
        /// Updates the tooltip for this command when required.
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pEventArgs"></param>
        private void UpdateTooltip(object pSender, EventArgs pEventArgs)
        {
            try
            {
                ClientManager.This.InvalidateControl(pSender.GetType().Name);
            }
            catch
            {
                //
                // This will fail if the tooltip is being updated on the About Box.
                //
            }

            if (_commandBarButton == null)
            {
                return;
            }

            try
            {
                //
                // We want to allow this regardless
                //
                _commandBarButton.TooltipText = _command.Tooltip;
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "DqCommandBinding.UpdateTooltip", e);
            }
        }

        /// <summary>
        /// Executes the command when button is clicked.
        /// </summary>
        /// <param name="pCommandBarButton"></param>
        /// <param name="pCancelDefault"></param>
        private void HandleClick(Microsoft.Office.Core.CommandBarButton pCommandBarButton, ref bool pCancelDefault)
        {
            try
            {
                _command.Execute(null);
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "DqCommandBinding.HandleClick", e);
            }
        }

        /// <summary>
        /// A command sender type dictates the argument type for execution.
        /// </summary>
        /// <param name="pSender"></param>
        private void ExecuteCommand(ConnectionManager pSender)
        {
            ExecuteCommand(pSender, null);
        }

        /// <summary>
        /// A command sender type dictates the argument type for execution.
        /// </summary>
        /// <param name="pSender"></param>
        private void ExecuteCommand(AuthenticationManager pSender)
        {
            ExecuteCommand(pSender, null);
        }

        /// <summary>
        /// A command sender type dictates the argument type for execution.
        /// </summary>
        /// <param name="pSender"></param>
        private void ExecuteCommand(DqExplorer pSender, MailSelection pMailSelection)
        {
            ExecuteCommand((object)pSender, (object)pMailSelection);
        }

        /// <summary>
        /// A command sender type dictates the argument type for execution.
        /// </summary>
        /// <param name="pSender"></param>
        private void ExecuteCommand(DqExplorer pSender, FolderSelection pFolderSelection)
        {
            ExecuteCommand((object)pSender, (object)pFolderSelection);
        }

        /// <summary>
        /// A command sender type dictates the argument type for execution.
        /// </summary>
        /// <param name="pSender"></param>
        private void ExecuteCommand(DqExplorer pSender, StoreSelection pStoreSelection)
        {
            ExecuteCommand((object)pSender, (object)pStoreSelection);
        }

        /// <summary>
        /// Executes the command (implicitly invoked by events).
        /// </summary>
        /// <param name="pObject"></param>
        private void ExecuteCommand(object pSender, object pArgument)
        {
            try
            {
                _command.Execute(pSender);
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, string.Format("DqCommandBinding.ExecuteCommand: {0}", _command.Name), e);
            }
        }

        /// <summary>
        /// Inkoved when a QtFolder UnRead count has changed.
        /// </summary>
        /// <param name="pUnread"></param>
        private void UpdateUnread(int pUnread)
        {
            //
            // We update the command's label.
            //
            UpdateLabel(pUnread.ToString());
        }

        private void UpdateLabel(string pLabel)
        {
            try
            {
                ClientManager.This.InvalidateControl(_command.GetType().Name);
            }
            catch
            {
                //
                // This will fail if the tooltip is being updated on the About Box.
                //
            }

            if (_commandBarButton == null)
            {
                return;
            }

            try
            {
                //
                // We want to allow this regardless
                //
                _commandBarButton.Caption = pLabel;

                //
                // Bug in Office 2003 labels not updating unless control state is changed.
                //
                if (ClientManager.This.Version == VersionType.Outlook2003)
                {
                    _commandBarButton.Enabled = !_commandBarButton.Enabled;
                    _commandBarButton.Enabled = !_commandBarButton.Enabled;
                }
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "DqCommandBinding.UpdateLabel", e);
            }
        }

        #endregion Event Handlers -- Command

        private void AttachEventHandlers()
        {
            ManageEventHandlers(true);
        }

        private void DetachEventHandlers()
        {
            ManageEventHandlers(false);
        }

        public void Dispose()
        {
            DetachEventHandlers();
        }
    }
}
