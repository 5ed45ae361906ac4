/*
 * Keeps a ribbon-style command's control in step with the command's enabled state by wiring event
 * subscriptions for as long as the binding lives. The constructor subscribes at once through
 * ManageEventHandlers(true), and Dispose runs the same method with false to remove those
 * subscriptions. The command's EnableType flags decide which state-change events are routed to the
 * command's own UpdateEnabled methods. These events come from the connection, authentication,
 * license and PCI compliance managers, and from the explorer when one is given. When the command
 * then raises CanExecuteChanged, UpdateUI asks the client manager to invalidate the control with
 * the command's Id.
 */
using System;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Commands;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Office;

namespace Bratatra.dQ.Client.UI
{
    /// <summary>
    /// Establishes binding between an MSO CommandBarButton and a dQuarantine ControlCommand.
    /// </summary>
    internal class MsoCommandBinding : IDisposable
    {
        /// <summary>
        /// The bound command; its EnableType is read on both attach and detach, so the flags set at
        /// dispose time decide which subscriptions are removed.
        /// </summary>
        private MsoCommand _command;
        /// <summary>
        /// May be null; then ManageEventHandlers returns before the selection and folder
        /// subscriptions, both when attaching and when detaching.
        /// </summary>
        private DqExplorer _dqExplorer;

        /// <summary>
        /// Set to true in the constructor and not written anywhere else in this class.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Fields are assigned before AttachEventHandlers because ManageEventHandlers reads both;
        /// subscribing with _command still unset would throw a NullReferenceException.
        /// </summary>
        public MsoCommandBinding(DqExplorer pDqExplorer, MsoCommand pCommand)
        {
            Visible = true;
            _command = pCommand;
            _dqExplorer = pDqExplorer;

            AttachEventHandlers();
        }

        #region Event Handlers -- Command

        /// <summary>
        /// Inspects command to determine if it should be enabled not.
        /// </summary>
        /// <param name="pSender"></param>
        /// <param name="pEventArgs"></param>
        private void UpdateUI(object pSender, EventArgs pEventArgs)
        {
            // Any other EventArgs raised on CanExecuteChanged is ignored. The CanExecute value
            // itself is not read here; only the control identified by _command.Id is invalidated.
            if (!(pEventArgs is CanExecuteEventArgs))
            {
                return;
            }

            // Errors from the invalidation are logged under the Command category and swallowed, so
            // a failure never propagates back to the code that raised CanExecuteChanged.
            try
            {
                ClientManager.This.InvalidateControlMso(_command.Id);
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "MsoCommandBinding.UpdateUI", e);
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

        #region Event Handler Connections -- Commands

        /// <summary>
        /// Attach and detach walk the same flag checks in the same order. Because C# delegates
        /// compare by target and method, a freshly built delegate on the same method removes the
        /// one added earlier. Flags combine: a command with Connected and Licensed set gets both
        /// the connection and the license subscription. The handlers are the command's own methods,
        /// so the binding only routes events and computes no enabled state itself.
        /// </summary>
        protected virtual void ManageEventHandlers(bool pIsAttached)
        {
            if (pIsAttached)
            {
                _command.CanExecuteChanged += new EventHandler(UpdateUI);

                //
                // Monitor connection status for commands requiring a connection.
                //
                if (_command.EnableType.HasFlag(EnableType.Connected))
                {
                    ConnectionManager.This.ConnectedChanged += new ConnectionManager.ConnectionManagerDelegate(_command.UpdateEnabledConnected);
                }

                //
                // Monitor authentication status for commands requiring an authentication.
                //
                if (_command.EnableType.HasFlag(EnableType.Authenticated))
                {
                    AuthenticationManager.This.AuthenticationChanged += new AuthenticationManager.AuthenticationManagerDelegate(_command.UpdateEnabledAuthenticated);
                }

                //
                // Monitory license status for commands requiring a license.
                //
                if (_command.EnableType.HasFlag(EnableType.Licensed))
                {
                    LicenseManager.This.LicenseChanged += new LicenseManager.LicenseManagerDelegate(_command.UpdateEnabledLicensed);
                }

                //
                // Monitor PCI Compliance for commands with restrictions.
                //
                if (_command.EnableType.HasFlag(EnableType.PciCompliant))
                {
                    PciComplianceManager.This.PciComplianceChanged += new PciComplianceManager.PciComplianceManagerDelegate(_command.UpdateEnabledPciCompliant);
                }

                //
                // If bound to DqExplorer, monitor selection and folder changes for commands with restrictions.
                //
                if (_dqExplorer == null)
                {
                    return;
                }

                // Either selection flag is enough for the one SelectionChanged subscription; a
                // command with both flags is still subscribed only once.
                if (_command.EnableType.HasFlag(EnableType.SingleSelection)
                    || _command.EnableType.HasFlag(EnableType.MultipleSelection))
                {
                    _dqExplorer.SelectionChanged += new DqExplorer.SelectionChangedDelegate(_command.UpdateEnabledMailSelection);
                }

                // Any of the three folder flags leads to a single FolderChanged subscription, even
                // when several are set.
                if (_command.EnableType.HasFlag(EnableType.InQTFolder)
                    || _command.EnableType.HasFlag(EnableType.InAnyQTFolder)
                    || _command.EnableType.HasFlag(EnableType.OutAnyQTFolder))
                {
                    _dqExplorer.FolderChanged += new DqExplorer.FolderChangedDelegate(_command.UpdateEnabledFolderSelection);
                }
            }
            else
            {
                // Mirror of the attach branch: each removal tests the same condition as its
                // matching add. A handler left on a manager event keeps the command reachable
                // through that event's delegate list and keeps it being called after disposal.
                _command.CanExecuteChanged -= new EventHandler(UpdateUI);

                //
                // Monitor connection status for commands requiring a connection.
                //
                if (_command.EnableType.HasFlag(EnableType.Connected))
                {
                    ConnectionManager.This.ConnectedChanged -= new ConnectionManager.ConnectionManagerDelegate(_command.UpdateEnabledConnected);
                }

                //
                // Monitor authentication status for commands requiring an authentication.
                //
                if (_command.EnableType.HasFlag(EnableType.Authenticated))
                {
                    AuthenticationManager.This.AuthenticationChanged -= new AuthenticationManager.AuthenticationManagerDelegate(_command.UpdateEnabledAuthenticated);
                }

                //
                // Monitory license status for commands requiring a license.
                //
                if (_command.EnableType.HasFlag(EnableType.Licensed))
                {
                    LicenseManager.This.LicenseChanged -= new LicenseManager.LicenseManagerDelegate(_command.UpdateEnabledLicensed);
                }

                //
                // Monitor PCI Compliance for commands with restrictions.
                //
                if (_command.EnableType.HasFlag(EnableType.PciCompliant))
                {
                    PciComplianceManager.This.PciComplianceChanged -= new PciComplianceManager.PciComplianceManagerDelegate(_command.UpdateEnabledPciCompliant);
                }

                //
                // If bound to DqExplorer, monitor selection and folder changes for commands with restrictions.
                //
                if (_dqExplorer == null)
                {
                    return;
                }

                if (_command.EnableType.HasFlag(EnableType.SingleSelection)
                    || _command.EnableType.HasFlag(EnableType.MultipleSelection))
                {
                    _dqExplorer.SelectionChanged -= new DqExplorer.SelectionChangedDelegate(_command.UpdateEnabledMailSelection);
                }

                if (_command.EnableType.HasFlag(EnableType.InQTFolder)
                    || _command.EnableType.HasFlag(EnableType.InAnyQTFolder)
                    || _command.EnableType.HasFlag(EnableType.OutAnyQTFolder))
                {
                    _dqExplorer.FolderChanged -= new DqExplorer.FolderChangedDelegate(_command.UpdateEnabledFolderSelection);
                }
            }

        }

        #endregion Event Handler Connections -- Commands

        /// <summary>
        /// Dispose only detaches; the command and explorer references are kept.
        /// </summary>
        public void Dispose()
        {
            DetachEventHandlers();
        }
    }
}
