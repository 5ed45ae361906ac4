using Bratatra.Framework.Core.Configuration;
using Bratatra.dQ.Client.Extensions;


namespace Bratatra.dQ.Client.Authentication
{
	/// <summary>
	/// Credentials stored in the settings
	/// </summary>
	[Setting("Credential")]
	internal struct CredentialContainer
	{
		/// <summary>
		/// Authenticator to load
		/// </summary>
		[Setting("Authenticator")]
		public string Authenticator;
		/// <summary>
		/// UserName for the authenticator
		/// </summary>
		[Setting("UserName")]
		public string UserName;
		/// <summary>
		/// Password used to authenticate
		/// </summary>
		[Setting("Password")]
		public byte[] Password;
		/// <summary>
		/// In some authentication models, we do not get clear password but a token
		/// </summary>
		[Setting("Token")]
		public byte[] Token;
	}
}
