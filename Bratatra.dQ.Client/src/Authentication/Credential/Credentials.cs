/*
 * Keeps a user name, password and server token. Stores them encrypted in a single-entry
 * configuration setting and asks the server whether the token is valid. Default loads the setting
 * on first access through TryLoad and Load, which decrypt either the token or the password.
 * TrySave and Save write one container back and prefer the token over the password. Load and save
 * failures are logged instead of thrown. Equality compares password, user name and token but not
 * Source.
 */
namespace Bratatra.dQ.Client.Authentication.Credential {
	using System;


	using System.Threading.Tasks;

	using Bratatra.Framework.Core.Log.Interface;
	using Bratatra.Framework.Core.Notify.Interface;
	using Bratatra.Framework.Core.Cryptography;

	using Bratatra.Framework.Core.Configuration;

	using Bratatra.dQ.Client.Extensions;
	using Bratatra.dQ.Client.UserNamePasswordAuthenticator;
	using Bratatra.Framework.Core.Public.WCF.ClientBase;

	internal class Credentials {
		#region Members
		private const string CryptDescription      = "Quarantine Password";
		/// <summary>
		/// Encrypt and Decrypt use the same entropy, so changing it makes previously saved values
		/// unreadable.
		/// </summary>
		private const string CryptEntropy          = "Bratatra.Lookout.1";

		/// <summary>
		/// Read through the SettingCredential attribute and written by Save, so both sides use the
		/// same setting.
		/// </summary>
		private const string CredentialSettingPath = "directQuarantine.Credentials";
		#endregion
		#region Fields
		public string UserName;

		public string Password;

		public CredentialsSource Source;

		private static Credentials _default;
		#endregion
		#region Properties
		public static Credentials Default {
			get {
				// Null also marks "not loaded", so when no credentials are stored, every access
				// calls TryLoad again.
				if (_default == default(Credentials)) {
					_default = TryLoad();
				}

				return _default;
			}
		}

		public dQ.DataContracts.TokenCredentials Token { get; set; }
		#endregion
		#region Init
		public Credentials() {
		}

		public Credentials(
		  string pUserName,
		  string pPassword            = "",
		  dQ.DataContracts.TokenCredentials pToken = null) {
			UserName = pUserName;
			Password = pPassword;

			Token = pToken;
		}
		#endregion

		public void Update(dQ.DataContracts.TokenCredentials pToken) {
			Token    = pToken;
		}

		/// <summary>
		/// With no token, this returns false without contacting the server. Otherwise the result is
		/// the server's isValidToken answer for this token and user name, computed on a thread-pool
		/// task. The exception handlers throw whatever exception they are given.
		/// </summary>
		public Task<bool> IsValidAsync() {
			return Task.Run(() => {
				if (Token == default(dQ.DataContracts.TokenCredentials)) {
					return false;
				}

				var lClient = new dQClientBase<IUserNamePasswordAuthenticator>();
				lClient.OnFaultException += lException => { throw lException; };
				lClient.OnAnyException   += lException => { throw lException; };

				return lClient.sendRequest(pClient => pClient.isValidToken(
				  Token,
				  UserName
				));
			});
		}

		#region Loading
		/// <summary>
		/// Returns null on any load failure after logging it, so callers see the same result as
		/// "nothing stored".
		/// </summary>
		private static Credentials TryLoad() {
			Credentials lResult = null;
			try {
				lResult = Load();
			} catch (Exception lException) {
				LogManager.This.PostError(
				  LogCategoryType.Authentication,
				  "LoadCredentials",
				  lException
				);
			}

			return lResult;
		}

		/// <summary>
		/// Starts as an empty array, which Load treats as no stored credentials.
		/// </summary>
		private static CredentialContainer[] _settingCredential = new CredentialContainer[0];
		[Setting(
		  CredentialSettingPath,
		  ReadOnly = true)]
		private static CredentialContainer[] SettingCredential  {
			get { return _settingCredential; }
			set { _settingCredential = value; }
		}

		private static Credentials Load() {
			// The SpamReporter brand ignores stored settings and always gets fixed anonymous
			// credentials marked as cached.
			if (ClientManager.SettingBrand == Branding.BrandType.SpamReporter) {
				return new Credentials {
				  UserName = "anonymous",
				  Password = "anonymous",
				  Source = CredentialsSource.Cached
				};
			}

			const int INDEX = 0;
			// Exactly one container is accepted; zero, several or a null array all yield null.
			if ((SettingCredential == null) || (SettingCredential.Length != 1)) {
				NotifyManager.This.Debug("LoadCredentials", "No Credentials Stored");

				return null;
			}

			var lResult = new Credentials();

			if (string.IsNullOrWhiteSpace(SettingCredential[INDEX].UserName)) {
				NotifyManager.This.Debug("LoadCredentials", "UserName empty");

				return null;
			}
			lResult.UserName = SettingCredential[INDEX].UserName;
			
			// A non-empty token takes priority and the password is then left unread. When both are
			// empty, the result carries only the user name.
			if ((SettingCredential[INDEX].Token != null) && (0 < SettingCredential[INDEX].Token.Length)) {
				lResult.Token = new dQ.DataContracts.TokenCredentials {
				  Authenticator = SettingCredential[INDEX].Authenticator,
				  Token         = Crypt32.Decrypt(SettingCredential[INDEX].Token, CryptEntropy)
				};
			} else if ((SettingCredential[INDEX].Password != null) && (0 < SettingCredential[INDEX].Password.Length)) {
				// Without a token, the stored password is the secret that Save kept.
				lResult.Password = Crypt32.Decrypt(SettingCredential[INDEX].Password, CryptEntropy);
			}

			lResult.Source = CredentialsSource.Cached;

			return lResult;
		}
		#endregion
		#region Saving
		public void TrySave() {
			try {
				Save();
			} catch (Exception lException) {
				LogManager.This.PostError(
				  LogCategoryType.Authentication,
				  "SaveCredentials",
				  lException
				);
			}
		}

		/// <summary>
		/// Writes a one-element array, replacing whatever was stored before. A token is saved
		/// instead of the password when present. A blank password is not stored, so the container
		/// then holds only the user name.
		/// </summary>
		private void Save() {
			try {
				var lContainer = new CredentialContainer();
				lContainer.UserName = UserName;

				if (Token != default(dQ.DataContracts.TokenCredentials)) {
					lContainer.Authenticator = Token.Authenticator;
					var lToken       = Crypt32.Encrypt(
					  Token.Token,
					  CryptEntropy
					  ,
					  CryptDescription
					);
					lContainer.Token = lToken;
				} else if (!string.IsNullOrWhiteSpace(Password)) {
					var lPassword = Crypt32.Encrypt(
					  Password,
					  CryptEntropy,
					  CryptDescription
					);
					lContainer.Password = lPassword;
				}

				ConfigurationInterop.SetSettingValue(
				  CredentialSettingPath,
				  new [] {lContainer},
				  true
				);
			} catch (Exception e) {
				NotifyManager.This.Debug("Credentials", "Unable to save Credentials");
				
				LogManager.This.PostError(
				  LogCategoryType.Authentication,
				  "Unable to save Credentials",
				  e
				);
			}
		}
		#endregion
		#region Operators
		public static bool operator ==(
		  Credentials pOne,
		  Credentials pTwo) {
			if (System.Object.ReferenceEquals(pOne, pTwo)) {
				return true;
			}

			if (((object)pOne == null) || ((object)pTwo == null)) {
				return false;
			}

			// Source is ignored, so cached and freshly entered credentials with equal values
			// compare equal.
			return ((pOne.Password     == pTwo.Password)     &&
			        (pOne.UserName     == pTwo.UserName)     &&
			        (pOne.Token        == pTwo.Token));
		}

		public static bool operator !=(
		  Credentials pOne,
		  Credentials pTwo) {
			return !(pOne == pTwo);
		}

		public override bool Equals(
		  object pObject) {
			if ((pObject == null) || !(pObject is Credentials)) {
				return false;
			}

			return this == (Credentials)pObject;
		}

		public override int GetHashCode() {
			// Uses the same three fields as equality, so equal credentials hash alike. Null fields
			// contribute 0.
			return ((UserName             == null)     ? 0 : UserName.GetHashCode())                    ^
			       ((Password             == null)     ? 0 : Password.GetHashCode())                    ^
			       ((Token                == default(dQ.DataContracts.TokenCredentials)) ? 0 : Token.GetHashCode());
		}
		#endregion
	}
}
