/*
 * Keeps one process-wide RSA public key fetched from the server and uses it to encrypt passwords
 * the user typed before they are sent for authentication. InitializeEncryptorAsync must load the
 * key before EncryptCredentials is called, or EncryptCredentials throws. The key is requested from
 * the authenticator service on a thread-pool task.
 */
#region

using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Bratatra.dQ.Client.Authentication.Credential;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.UserNamePasswordAuthenticator;
using Bratatra.Framework.Core.Public.WCF.ClientBase;
using Bratatra.Framework.Core.Log.Interface;

#endregion

namespace Bratatra.dQ.Client.Authentication
{
  internal class CredentialsEncryptorManager
  {
    #region Private data members

    /// <summary>
    /// Lazy builds the single instance the first time This is read.
    /// </summary>
    private static readonly Lazy<CredentialsEncryptorManager> _this = new Lazy<CredentialsEncryptorManager>(() =>
    {
      return new CredentialsEncryptorManager();
    });

    private CredentialsEncryptorManager()
    {
    }

    /// <summary>
    /// Stays null until a non-blank key is received, and IsAvailable is derived from it.
    /// </summary>
    private RSACryptoServiceProvider _RSA;

    #endregion

    #region Public properties

    public static CredentialsEncryptorManager This => _this.Value;

    #endregion

    #region Public properties

    public bool IsAvailable => _RSA != null;

    #endregion

    #region Public methods

    /// <summary>
    /// Only passwords with source Prompt are encrypted, and passwords from any other source are
    /// passed on unchanged.
    /// </summary>
    public UserNamePasswordCredentials EncryptCredentials(Credentials pCredentials)
    {
      if (!IsAvailable)
      {
        throw new ArgumentException("Cannot encrypt without having established the first connection");
      }

      UserNamePasswordCredentials returnValue = new UserNamePasswordCredentials
      {
        Username = pCredentials.UserName,
        Password = pCredentials.Source == CredentialsSource.Prompt
          ? Encrypt(pCredentials.Password)
          : pCredentials.Password
      };

      return returnValue;
    }

    /// <summary>
    /// Returns false both when a key is already loaded and when the server sends back a blank key,
    /// so false alone does not mean failure.
    /// </summary>
    public async Task<bool> InitializeEncryptorAsync()
    {
      if (IsAvailable)
      {
        return false;
      }

      return await GetServerPublicKeyAsync();
    }

    #endregion

    #region Private methods

    private Task<bool> GetServerPublicKeyAsync()
    {
      return Task.Run(() =>
      {
        dQClientBase<IUserNamePasswordAuthenticator> tokenManager = new dQClientBase<IUserNamePasswordAuthenticator>();
        tokenManager.OnAnyException += HandleCommunicationException;

        var publicKey = tokenManager.sendRequest(client => client.getPublicKey());
        // A blank key leaves _RSA null, so IsAvailable stays false and a later call tries again.
        if (string.IsNullOrWhiteSpace(publicKey))
        {
          return false;
        }

        _RSA = new RSACryptoServiceProvider();
        // The key must be in the XML format of an RSA key.
        _RSA.FromXmlString(publicKey);

        return true;
      });
    }

    private string Encrypt(string pDataToEncrypt)
    {
      byte[] dataToEncrypt = Encoding.UTF8.GetBytes(pDataToEncrypt);
      // Passing false selects PKCS#1 v1.5 padding instead of OAEP.
      byte[] encryptedData = _RSA.Encrypt(dataToEncrypt, false);

      // Base64 lets the encrypted bytes travel in the string Password field.
      return Convert.ToBase64String(encryptedData);
    }

    private void HandleCommunicationException(Exception pException)
    {
      LogManager.This.PostError(LogCategoryType.Network,
        $"Cannot access the server at {ClientManager.This.ServerIPAddress}", pException);

      // Rethrows after logging, and "throw pException" resets the exception's stack trace.
      throw pException;
    }

    #endregion
  }
}
