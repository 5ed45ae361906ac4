using System.Reflection;


namespace Bratatra.dQ.Client.Authentication.Credential
{
	/// <summary>
	/// Shows how the NetworkCredential was obtained
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum CredentialsSource
	{
		/// <summary>
		/// Obtained through the cached informations in the settings file (regular)
		/// </summary>
		Cached,
		/// <summary>
		/// Obtained after a prompt
		/// </summary>
		Prompt,
		/// <summary>
		/// Obtained through an email
		/// </summary>
		Email
	}
}
