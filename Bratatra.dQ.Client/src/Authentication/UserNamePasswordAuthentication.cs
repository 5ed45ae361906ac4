/*
 * Runs a login loop that shows a dialog, sends the entered credentials to the authenticator
 * service and returns Credentials that carry the issued token. The password goes through
 * CredentialsEncryptorManager, so its key must already be loaded. The loop repeats after each
 * failed attempt and stops only when a token arrives or the user gives no credentials. In that
 * case, or after an error, it returns null.
 */
#region

using System;
using Bratatra.dQ.Client.Authentication.Credential;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.UI;
using Bratatra.dQ.Client.UserNamePasswordAuthenticator;
using Bratatra.dQ.DataContracts;
using Bratatra.Framework.Core.Public.WCF.ClientBase;
using Bratatra.Framework.Core.Log.Interface;

#endregion

namespace Bratatra.dQ.Client.Authentication
{
  internal static class UserNamePasswordAuthentication
  {
    public static Credentials PromptUserForCredentialsUntilAuthenticated(string pUserName)
    {
      Credentials returnValue = null;
      // Only the first dialog receives true, and every retry after a failed attempt receives
      // false.
      var isFirstTime = true;

      void HandleCommunicationException(Exception pException)
      {
        LogManager.This.PostError(LogCategoryType.Authentication,
          $"Try to connect to IP: {ClientManager.This.ServerIPAddress}", pException);
      }

      try
      {
        do
        {
          Credentials credentials = PromptUserForCredentials(pUserName, isFirstTime);
          isFirstTime = false;

          // A null result means the user cancelled, so the loop ends with returnValue still null.
          if (credentials == null) break;

          returnValue = AuthenticateAndGetToken(credentials);
        } while (returnValue == null);
      }
      catch (Exception e)
      {
        // Logs the error and swallows it, so the caller gets whatever returnValue holds at that
        // point.
        HandleCommunicationException(e);
      }

      return returnValue;
    }

    private static Credentials PromptUserForCredentials(string pUserName, bool pIsFirstTime)
    {
      using (AuthenticateForm authenticateForm = new AuthenticateForm(pUserName, pIsFirstTime))
      {
        authenticateForm.ShowDialog();

        if (authenticateForm.Credentials != null)
        {
          // Marking the source as Prompt makes EncryptCredentials encrypt this password.
          authenticateForm.Credentials.Source = CredentialsSource.Prompt;
        }

        var returnValue = authenticateForm.Credentials;
        // A missing password is treated the same as a cancelled dialog.
        return returnValue == null || returnValue.Password == null ? null : returnValue;
      }
    }

    private static Credentials AuthenticateAndGetToken(Credentials pCredentials)
    {
      try
      {
        dQClientBase<IUserNamePasswordAuthenticator> tokenManager
          = new dQClientBase<IUserNamePasswordAuthenticator>();

        // This handler does nothing on a fault, which the code treats as a wrong user name or
        // password.
        tokenManager.OnFaultException += pException =>
        {
          //user or password is wrong
        };
        // Any exception rethrown here reaches the catch below, which logs it and returns null, so
        // the loop asks again.
        tokenManager.OnAnyException += pException => throw pException;

        TokenCredentials tokenCredentials =
          tokenManager.sendRequest(
            client => client.authenticate(CredentialsEncryptorManager.This.EncryptCredentials(pCredentials)));
        if (!tokenManager.Successful)
        {
          //the service can't be reached
          return null;
        }

        if (tokenCredentials == null)
        {
          //fail to authenticate
          return null;
        }

        // Only the user name and a copy of the token are kept, and the password is left out of the
        // returned credentials.
        Credentials outCredential = new Credentials
        {
          UserName = pCredentials.UserName,
          Token = new TokenCredentials {Authenticator = tokenCredentials.Authenticator, Token = tokenCredentials.Token}
        };

        return outCredential;
      }
      catch (Exception e)
      {
        LogManager.This.PostError(LogCategoryType.Authentication,
          $"Unable to authenticate manually with the server at {ClientManager.This.ServerIPAddress}", e);

        return null;
      }
    }
  }
}
