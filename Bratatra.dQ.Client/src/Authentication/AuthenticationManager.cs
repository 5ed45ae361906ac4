/*
 * Authenticates the Outlook add-in against the quarantine server. At startup it checks the saved
 * default credentials. If they fail, it either asks the server to email the user a token, then
 * watches new mail and forces send/receive while waiting, or it falls back to a username/password
 * prompt. One shared instance holds the current AuthenticationState behind a lock. Each new state
 * stored through CurrentState is cloned, its credentials are saved and AuthenticationChanged is
 * raised. The first authenticated change fetches the customer id. A persisted flag at
 * EmailSentSettingPath marks a pending token email, so a restart can resume waiting instead of
 * starting over.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Bratatra.dQ.Client.Authentication.Credential;
using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.Client.UserNamePasswordAuthenticator;
using Bratatra.dQ.DataContracts;
using Bratatra.dQ.Client.Properties;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Notify.Interface;
using Resources = Bratatra.dQ.Client.Properties.Resources;

namespace Bratatra.dQ.Client.Authentication
{
  internal sealed class AuthenticationManager
  {
    /// <summary>
    /// Lazy creates the single instance on the first read of This. The private constructor keeps
    /// other code from making a second one.
    /// </summary>
    private static readonly Lazy<AuthenticationManager> _this = new Lazy<AuthenticationManager>(() => new AuthenticationManager());

    /// <summary>
    /// Guards _currentState in both accessors of CurrentState.
    /// </summary>
    private readonly object _lockObject = new object();

    /// <summary>
    /// Kept as CustomerId until the server returns a value that parses as an integer.
    /// </summary>
    private const string UnknownCustomerId = "0";

    private const string EmailSentSettingPath = "directQuarantine.EmailSent";

    /// <summary>
    /// Seconds between forced send/receives. It is multiplied by 1000 for Task.Delay, so with 30
    /// seconds and 6 attempts the wait lasts at most about three minutes.
    /// </summary>
    [Setting("directQuarantine.SendAndReceive.Interval",
             Comment = "Time interval in seconds")]
    private static int SettingSendReceiveInterval = 30;

    [Setting("directQuarantine.SendAndReceive.Attempts",
             Comment = "Number of times dQ forces send and receive")]
    private static int SettingSendReceiveAttempts = 6;

    /// <summary>
    /// Bound to the same setting path that ManageEmailEventHandlers writes: true after handlers
    /// were attached for a sent token email, false after they were detached.
    /// </summary>
    [Setting(EmailSentSettingPath,
             ReadOnly = true)]
    public static bool SettingEmailSent { get; private set; } = false;

    public delegate void AuthenticationManagerDelegate(AuthenticationManager pAuthenticationManager);

    private AuthenticationState _currentState = new AuthenticationState();

    /// <summary>
    /// Copied from SettingEmailSent when the instance is built and set to true after a successful
    /// send. Once true, ValidateCredentials goes straight to the manual prompt instead of emailing
    /// again.
    /// </summary>
    private bool _hasAlreadySendEmail = SettingEmailSent;

    public static AuthenticationManager This { get { return _this.Value; } }

    public event AuthenticationManagerDelegate AuthenticationChanged;

    public AuthenticationState CurrentState
    {
      get
      {
        // Monitor.Enter sets _lock only if the lock was really taken, so the finally block exits
        // only a lock it holds.
        bool _lock = false;
        AuthenticationState _clone;

        try
        {
          Monitor.Enter(_lockObject,
                        ref _lock);

          _clone = _currentState.Clone();
        }
        finally
        {
          if (_lock)
            Monitor.Exit(_lockObject);
        }

        return _clone;

      }
      private set
      {
        bool _lock = false;

        try
        {
          Monitor.Enter(_lockObject,
                        ref _lock);

          // Assigning a state equal to the stored one does nothing: no server call, no save, no
          // event.
          if (_currentState == value)
            return;

          if (value.Authenticated)
          {

            // Only authenticated states tell the server to disable volatile, and not for the
            // SpamReporter brand or the cloud variant. Any failure is logged as info, and
            // authentication goes on anyway.
            try
            {
              // if we're not using a special version of the client that is not dependent on server support
              if (!(ClientManager.SettingBrand == BrandType.SpamReporter ||
                    ClientManager.IsSpamReporterCloud))
              {
                // stop executing now if we know for sure that the server doesn't support it
                var client = new dQClientBase<IModusQuarantine>();
                // The handlers rethrow each reported error, with link errors wrapped as
                // CommunicationException, so a failure of this call ends in the catch below.
                client.OnAnyException += (pException) => { throw pException; };
                client.OnFaultException += (pException) => { throw pException; };
                client.OnLinkException += (pException) => { throw new System.ServiceModel.CommunicationException(pException.ToString()); };

                client.sendRequest<bool>(pClient =>
                                           pClient.DisableVolatile(value.Credentials.Token,
                                                                   value.Credentials.UserName));
              }
            }
            catch (System.Exception ex)
            {
              LogManager.This.PostInfo(LogCategoryType.Authentication,
                                       string.Format("Failed to disable volatile, check server version: {0}",
                                                     ex.Message));
            }


            // Runs while the lock is held and before the new state is stored. A read of
            // CurrentState on this thread re-enters the lock and still sees the previous state,
            // while other threads wait.
            ClientManager.This.PeriodicCheck();
          }

          // A clone is stored so that callers cannot swap the state after assigning it. The clone
          // is shallow, so it shares the Credentials object that UpdateFromEmail edits.
          _currentState = value.Clone();

          // Also saves unauthenticated states, such as the address-only credentials stored before
          // a token email is sent.
          _currentState.Credentials.TrySave();

          // Subscribers run on this thread with the lock still held, so they can read CurrentState
          // but other threads block until they return.
          if (AuthenticationChanged != null)
            AuthenticationChanged(this);
        }
        finally
        {
          if (_lock)
            Monitor.Exit(_lockObject);
        }
      }
    }

    /// <summary>
    /// Starts as UnknownCustomerId and is replaced by GetCustomerIdAsync or CheckLicence.
    /// </summary>
    public string CustomerId { get; private set; }

    private AuthenticationManager()
    {
      CustomerId = UnknownCustomerId;

      // The first authenticated state triggers the one-time customer id lookup.
      AuthenticationChanged +=
          HandleAuthenticationChanged;
    }

    public void Dispose()
    {
      // Removes every subscriber, the internal HandleAuthenticationChanged too, and resets the
      // state without taking the lock or raising the event.
      AuthenticationChanged = null;

      _currentState = new AuthenticationState();
    }

    public async Task InitializeAuthenticationAsync()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "InitializeAuthenticationAsync");

      // When a token email is pending, validation waits for the token to arrive through
      // UpdateFromEmail after InitializeEventHandlers.
      if (!SettingEmailSent)
      {
        await ValidateCredentials(Credentials.Default);
      }
    }

    private static void ShowNoAddressMessage(string pMessage, string pTitle)
    {
      MessageBox.Show(pMessage, pTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }

    /// <summary>
    /// Tries these in order: a valid token ends the check; an email already sent leads to the
    /// manual prompt; with no default address a message box is shown; otherwise a token email is
    /// sent, and if sending fails the manual prompt follows.
    /// </summary>
    private async Task ValidateCredentials(Credentials pCredentials)
    {
      string lDestinationAddress;
      LogManager.This.PostDebug(LogCategoryType.Network, "ValidateCredentials");

      if (await IsTokenValidAsync(pCredentials))
      {
        return;
      }

      if (_hasAlreadySendEmail)
      {
        AuthenticateManually();
        return;
      }

      lDestinationAddress = ClientManager.This.MapiProxy.GetDefaultAccountSmtpAddress();
      if (string.IsNullOrWhiteSpace(lDestinationAddress))
      {
        string lMessage = "directQuarantine cannot detect a default email address:" +
                          "\n\nPlease check your Account Settings to verify that you have a primary email account." +
                          " If missing, please create the account and restart Outlook." +
                          "\n\nOr verify if “Work Offline” is enabled. If yes, uncheck it and restart Outlook.";
        string lTitle = "Cannot Detect Email Address";

        ShowNoAddressMessage(lMessage, lTitle);
        return;
      }

      if (await SendAuthenticationEmailAsync(lDestinationAddress) == ServerResponse.Success)
      {
        _hasAlreadySendEmail = true;
        NotifyManager.This.Debug("Authentication", "The authentication email has just been sent");
      }
      else
      {
        AuthenticateManually();
      }
    }

    /// <summary>
    /// Returns false without contacting the server when there is no token text. A token the server
    /// accepts becomes the authenticated state; a rejected one shows an error and is logged.
    /// </summary>
    private async Task<bool> IsTokenValidAsync(Credentials pCredentials)
    {
      LogManager.This.PostDebug(LogCategoryType.Authentication, "IsTokenValidAsync");
      if (pCredentials == null ||
          pCredentials.Token == null ||
          string.IsNullOrWhiteSpace(pCredentials.Token.Token))
      {
        return false;
      }

      if (await pCredentials.IsValidAsync())
      {
        CurrentState = new AuthenticationState(true,
                                               pCredentials);

        return true;
      }

      NotifyManager.This.Error(ClientManager.This.ResolveResourceText(Resources.ErrorConnection),
                               ClientManager.This.ResolveResourceText(Resources.ErrorQuarantineUnavailable));
      LogManager.This.PostError(LogCategoryType.Authentication, $"Failed to authenticate with account: {pCredentials.UserName}");
      return false;
    }

    public void AuthenticateDefault()
    {
      // Marks the default credentials as authenticated without checking them with the server.
      CurrentState = new AuthenticationState(true, Credentials.Default);
    }

    /// <summary>
    /// Unlike ValidateCredentials, sends even when no default address was found. Returns true only
    /// for ServerResponse.Success.
    /// </summary>
    public async Task<bool> ForceEmailResend()
    {
      string lDestinationAddress = ClientManager.This.MapiProxy.GetDefaultAccountSmtpAddress();

      if (await SendAuthenticationEmailAsync(lDestinationAddress) == ServerResponse.Success)
      {
        _hasAlreadySendEmail = true;
        NotifyManager.This.Debug("Authentication", "The authentication email has just been sent");
        return true;
      }
      return false;
    }

    private void AuthenticateManually()
    {
      string lDefaultEmailAddress = ClientManager.This.MapiProxy.GetDefaultAccountSmtpAddress();

      // The placeholder in the balloon text is replaced by the default account address before the
      // prompt opens.
      NotifyManager.This.Error(Resources.AuthenticateTitle, Resources.AuthenticateBalloonText.Replace(Resources.ReplaceDefaultEmailAddress,
                                                                                                       lDefaultEmailAddress));

      DoManuallyAuthenticate(lDefaultEmailAddress);
    }

    public void DoManuallyAuthenticate(string pUserName = null)
    {
      // Detach any email event handler for this user account just in case the user
      // verified his email but failed to authenticate manually
      DetachEmailEventHandlers();

      string lUsername = (pUserName == null) ? ClientManager.This.MapiProxy.GetDefaultAccountSmtpAddress() : pUserName;

      // A null result means the user gave up: the state is left as it was.
      var lManuallyAuthenticatedCredentials = UserNamePasswordAuthentication.PromptUserForCredentialsUntilAuthenticated(lUsername);
      if (lManuallyAuthenticatedCredentials == null)
      {
        LogManager.This.PostError(LogCategoryType.Authentication, "Giving up on manual ");
        //Giving up
        return;
      }

      LogManager.This.PostInfo(LogCategoryType.Authentication, $"Manually authenticated: {lManuallyAuthenticatedCredentials.UserName}");
      // Refresh the authentication state with these new credentials
      CurrentState = new AuthenticationState(true, lManuallyAuthenticatedCredentials);
    }

    /// <summary>
    /// Runs on the thread pool. It persists the email-sent flag before the request, then stores an
    /// unauthenticated state carrying the address with an empty password; the request encrypts
    /// those credentials. On success the send/receive loop starts; on any other response the
    /// handlers are detached and the flag is cleared.
    /// </summary>
    private Task<ServerResponse> SendAuthenticationEmailAsync(string pUserName)
    {
      var lTask = Task.Run(() =>
      {
        AttachEmailEventHandlers();

        LogManager.This.PostDebug(LogCategoryType.Network, "SendAuthenticationEmailAsync");

        // Raises AuthenticationChanged with Authenticated false, so HandleAuthenticationChanged
        // does nothing and stays subscribed.
        CurrentState = new AuthenticationState(false, new Credentials(pUserName, "", null));

        var client = new dQClientBase<IUserNamePasswordAuthenticator>();

        return client.sendRequest(pClient =>
        {
          LogManager.This.PostDebug(LogCategoryType.Authentication, $"Try to send Authentication email sent to: {CurrentState.Credentials.UserName}");
          // send information about the mail address to the server
          var lEncryptedCredentials = CredentialsEncryptorManager.This.EncryptCredentials(CurrentState.Credentials);

          ServerResponse lResponse = pClient.sendAuthenticationEmail(lEncryptedCredentials);

          if (lResponse == ServerResponse.Success)
          {
            LogManager.This.PostInfo(LogCategoryType.Authentication, $"Authentication email sent to: {CurrentState.Credentials.UserName}");
            // Not awaited: the loop returns at its first delay, so the response goes back at once
            // while the polling goes on.
            WaitForAuthenticationEmailAsync();
          }
          else
          {
            // If the account got deleted in the server's temporary list, there's no point in waiting for an email
            DetachEmailEventHandlers();
            LogManager.This.PostError(LogCategoryType.Authentication, $"The Email account {CurrentState.Credentials.UserName} is not known on the server prompt for credentials");
          }
          return lResponse;
        });
      });

      return lTask;
    }

    /// <summary>
    /// Resumes waiting for an email sent in an earlier run, without sending a new one. Attaching
    /// writes the flag as true again.
    /// </summary>
    public void InitializeEventHandlers()
    {
      if (SettingEmailSent)
      {
        AttachEmailEventHandlers();
        WaitForAuthenticationEmailAsync();
      }
    }

    /// <summary>
    /// Async void, so the caller cannot observe failures of ValidateCredentials. Detaching first
    /// stops more mail from being handled and clears the persisted flag.
    /// </summary>
    public async void UpdateFromEmail(string pToken,
                                      string pAuthenticator)
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "Update Credentials from email");
      DetachEmailEventHandlers();

      // CurrentState returns a shallow clone on every read; each one shares the same Credentials,
      // so these lines fill in the credentials that ValidateCredentials below checks.
      CurrentState.Credentials.Source = CredentialsSource.Email;
      // A fresh TokenCredentials replaces any earlier token before its fields are filled.
      CurrentState.Credentials.Token = new TokenCredentials();
      CurrentState.Credentials.Token.Token = pToken;
      CurrentState.Credentials.Token.Authenticator = pAuthenticator;

      await ValidateCredentials(CurrentState.Credentials);
    }

    /// <summary>
    /// Unsubscribes itself on the first authenticated state, so the customer id is fetched once per
    /// instance. It is called from inside the setter's lock, but the fetch runs on the thread pool.
    /// </summary>
    private async void HandleAuthenticationChanged(AuthenticationManager pAuthenticationManager)
    {
      LogManager.This.PostDebug(LogCategoryType.Network, $"HandleAuthenticationChanged, Authenticated: {pAuthenticationManager.CurrentState.Authenticated} with account: {pAuthenticationManager.CurrentState.Credentials.UserName}");
      if (pAuthenticationManager.CurrentState.Authenticated)
      {
        pAuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;

        await GetCustomerIdAsync();
      }
    }

    private Task GetCustomerIdAsync()
    {
      return Task.Run(() =>
      {
        LogManager.This.PostDebug(LogCategoryType.Network, "GetCustomerIdAsync");
        // The SpamReporter brand uses a fixed id and makes no server call.
        if (ClientManager.SettingBrand == BrandType.SpamReporter)
        {
          CustomerId = "99999";
          return;
        }

        try
        {
          string lValue = ServerPropertiesAccessor.GetString(ServerProperty.CustomerId);
          int lCompanyId;

          // A missing or non-numeric value leaves CustomerId unchanged. Parsing also normalises
          // the text: " 042" becomes "42".
          if (int.TryParse(lValue, out lCompanyId))
          {
            CustomerId = lCompanyId.ToString();
          }
          LogManager.This.PostDebug(LogCategoryType.Network, $"GetCustomerIdAsync, CustomerId: {CustomerId}");
        }
        catch (System.Exception ex)
        {
          // On failure CustomerId keeps its previous value.
          LogManager.This.PostError(LogCategoryType.Network, "Failed to retrieve customer Id from dQ Server", ex);
        }
      });
    }

    /// <summary>
    /// Periodically forces a send and receive until the authentication email has been processed
    /// or the number of attempts is exhausted
    /// </summary>
    private async void WaitForAuthenticationEmailAsync()
    {
      // Authentication is checked before and after each delay, so a token that arrives during the
      // wait skips the next send/receive.
      for (int i = 0; i < SettingSendReceiveAttempts; i++)
      {
        if (CurrentState.Authenticated)
          break;

        // await this so we don't keep sending send and receive messages
        await Task.Delay(SettingSendReceiveInterval * 1000);

        if (CurrentState.Authenticated)
          break;

        // This loop runs without a synchronisation context, where an exception would end the process.
        try
        {
          ForceSendAndReceive();
        }
        catch (Exception lException)
        {
          LogManager.This.PostError(LogCategoryType.Network, "ForceSendAndReceive failed", lException);
        }
      }
    }

    public void AuthenticateManuallyIfNotAlready()
    {
      // Prompts only when the stored state has no credentials at all.
      if (CurrentState.Credentials != null)
        return;

      AuthenticateManually();
    }

    private void ForceSendAndReceive()
    {
      LogManager.This.PostDebug(LogCategoryType.Network, "ForceSendAndReceive");

      // Outlook 2003 starts a sync object instead of calling SendAndReceive.
      if (ClientManager.This.Version == VersionType.Outlook2003)
      {
        Force2003SendAndReceive();

        return;
      }

      Microsoft.Office.Interop.Outlook.NameSpace lMapiNamespace = ClientManager.This.Application.GetNamespace("MAPI");
      // Logon with no profile and no dialog uses the running session; SendAndReceive(false) shows
      // no progress dialog.
      lMapiNamespace.Logon(null, null, false, false);
      lMapiNamespace.SendAndReceive(false);
    }

    private void Force2003SendAndReceive()
    {
      var lMapiNamespace = ClientManager.This.Application.GetNamespace("MAPI");
      lMapiNamespace.Logon(null, null, false, false);

      // hardcode the constant value as it is not defined in the Outlook 11+ library as folder number does not seem to matter
      SyncObject lSyncObject = lMapiNamespace.SyncObjects[1];
      // Starts synchronising the first send/receive group; Outlook's SyncObjects collection is
      // indexed from 1.
      lSyncObject.Start();
    }

    /// <summary>
    /// Parses the customer id the same way as GetCustomerIdAsync, but without the SpamReporter
    /// shortcut.
    /// </summary>
    private Task CheckLicence()
    {
      return Task.Run(() =>
      {
        LogManager.This.PostDebug(LogCategoryType.Network, "CheckLicence");
        try
        {
          string lValue = ServerPropertiesAccessor.GetString(ServerProperty.CustomerId);
          int lCompanyId;

          if (int.TryParse(lValue, out lCompanyId))
          {
            CustomerId = lCompanyId.ToString();
          }
          LogManager.This.PostDebug(LogCategoryType.Network, $"GetCustomerIdAsync, CustomerId: {CustomerId}");
        }
        catch (System.Exception ex)
        {
          LogManager.This.PostError(LogCategoryType.Network, "Failed to retrieve customer Id from dQ Server", ex);
        }
      });
    }

    private void AttachEmailEventHandlers()
    {
      ManageEmailEventHandlers(true);
    }

    private void DetachEmailEventHandlers()
    {
      ManageEmailEventHandlers(false);
    }

    private void ManageEmailEventHandlers(bool pIsAttached)
    {
      // Attaching hooks the new-mail handler and persists the flag as true; detaching unhooks it
      // and persists false.
      if (pIsAttached)
      {
        // attach the new email event handler which will further attach the specific item's event handler
        ClientManager.This.AttachNewEmailEventHandler();
        // Set this setting so we won't prompt the user next time directQuarantine runs successfully
        ConfigurationInterop.SetSettingValue(EmailSentSettingPath, true, true);
      }
      else
      {
        ClientManager.This.DetachNewEmailEventHandler();
        // reset the setting so we can prompt the user next time directQuarantine runs
        ConfigurationInterop.SetSettingValue(EmailSentSettingPath, false, true);
      }
    }
  }
}
