/*
 * Forms the shared execution pipeline for commands that call the quarantine service. Derived
 * classes supply OnExec to make the actual request, and may override ShouldExecute and OnPostExec.
 * DoExecute runs one pass, or loops while ShouldExecute stays true when there is a
 * multi-selection. Each pass checks credentials, sends the request through a new dQClientBase,
 * maps the ServerResponse to a notification, and marks the connection down on communication
 * failures.
 */
using System;
using System.Threading.Tasks;
using Bratatra.dQ.Client.Authentication;
using Bratatra.dQ.Client.Authentication.Credential;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.DataContracts;
using Bratatra.dQ.Client.Extensions;
using System.ServiceModel;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Notify.Interface;

namespace Bratatra.dQ.Client.Commands
{
    internal abstract class ModusCommandBase : DqCommandBase
    {
        protected string _captionError;
        /// <summary>
        /// Derived commands overwrite these texts in their constructors. DoExecuteSingle picks one
        /// of them based on the server response.
        /// </summary>
        protected string _messageError = "An error has occured while performing the command";
        protected string _messageSuccess = "Success";
        protected string _messageAlreadyInList = "Message already in list";
        protected string _messageQuotaExceeded = "Quota exceeded";


        protected bool _isAsynchronous;
        protected Credentials _credentials;
        abstract protected ServerResponse OnExec(IModusQuarantine pClient);
        static bool _settingAllowCommands = false;

        public ModusCommandBase()
        {
            // The caption used in logs and notifications is the concrete class name.
            _captionError = GetType().Name;

            // The static debug setting is read when each command is constructed. Commands built
            // before it changes keep their enable flags.
            if (!SettingAllowCommands)
                EnableType |= EnableType.Connected | EnableType.Authenticated | EnableType.Licensed;

            EnableType |= EnableType.SingleSelection;
        }

        protected virtual bool ShouldExecute()
        {
            return true;
        }
        protected virtual void OnPostExec() { }

        protected override void DoExecute(object pObject)
        {
            if (SelectedMailItems == null)
            {
                DoExecuteSingle();
            }
            else
            {
                // With a list the loop ends only when ShouldExecute turns false. A derived class
                // working on a list has to shrink it on each pass, as ReleaseCommandBase does by
                // removing the first item.
                while (ShouldExecute())
                {
                    DoExecuteSingle();
                }
            }
        }

        /// <summary>
        /// This method is async void, so callers do not wait for it. Exceptions are caught here and
        /// never reach DoExecute.
        /// </summary>
        async void DoExecuteSingle()
        {
            LogManager.This.PostDebug(LogCategoryType.Command, _captionError);
            _credentials = AuthenticationManager.This.CurrentState.Credentials;
            if (_credentials == null || !ShouldExecute())
                return;

            try
            {
                ServerResponse response;
                if (_isAsynchronous)
                    response = await DoExecuteAsync();
                else
                    response = DoExecuteSync();

                // Any response not listed below, other than Success, still produces a notification
                // but with the success text.
                string message = _messageSuccess;
                switch (response)
                {
                    case ServerResponse.AlreadyInList:
                        message = _messageAlreadyInList;
                        break;

                    case ServerResponse.QuotaExceeded:
                        message = _messageQuotaExceeded;
                        break;

                    case ServerResponse.Failure:
                        message = _messageError;
                        break;
                }

                if (response != ServerResponse.Success)
                    NotifyManager.This.Debug(_captionError, message);
            }
            catch (CommunicationException e)
            {
                LogManager.This.PostError(LogCategoryType.Command, $"Communication Exception while performing action: {GetType().Name}", e);
                // A communication failure flips the shared connection state to disconnected.
                ConnectionManager.This.Connected = false;
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, $"Exception while performing action: {GetType().Name}", e);
            }
        }


        Task<ServerResponse> DoExecuteAsync()
        {
            return Task.Run(() => DoExecuteSync());
        }

        ServerResponse DoExecuteSync()
        {
            dQClientBase<IModusQuarantine> client = new dQClientBase<IModusQuarantine>();
            // Rethrowing from these handlers makes client errors surface as exceptions in
            // DoExecuteSingle. Link errors become CommunicationException, so they also mark the
            // connection down.
            client.OnAnyException += (pException) => { throw pException; };
            client.OnFaultException += (pException) => { throw pException; };
            client.OnLinkException += (pException) => { throw new CommunicationException(pException.ToString()); };

            ServerResponse ret = client.sendRequest<ServerResponse>(OnExec);
            // OnPostExec is reached only when sendRequest returns without throwing.
            OnPostExec();
            return ret;
        }

        /// <summary>
        /// Bound to a configuration key. When true, the Connected, Authenticated and Licensed
        /// requirements are left off commands created afterwards.
        /// </summary>
        [Setting("directQuarantine.Debug.AllowModusCommand")]
        static bool SettingAllowCommands
        {
            get
            {
                return _settingAllowCommands;
            }
            set
            {
                if (_settingAllowCommands == value)
                    return;

                _settingAllowCommands = value;
                // Only switching the setting on shows a notification. Switching it off is silent.
                if (_settingAllowCommands)
                {
                    NotifyManager.This.Debug("Enable commands", "The debug swith that enables Modus commands when NOT authenticated and not connected is ON");
                }
            }
        }
    }
}
