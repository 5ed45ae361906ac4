using System.Reflection;

using Bratatra.dQ.Client.Extensions;


namespace Bratatra.dQ.Client.Branding
{
	/// <summary>
	/// Branded features which might be activated on install/upgrade only
	/// </summary>
	[Obfuscation(Exclude = true)]
	public enum BrandType
	{
		/// <summary>
		/// Default branding
		/// </summary>
		Bratatra,
		/// <summary>
		/// Zenbetor branding
		/// </summary>
		Zenbetor,
		/// <summary>
		/// Hosted bundles
		/// </summary>
		BratatraHosted,
		/// <summary>
		/// SpamReporter branding
		/// </summary>
		SpamReporter,
		/// <summary>
		/// SpamReporter Cloud branding
		/// </summary>
		SpamReporterCloud,
		/// <summary>
		/// GarteNo branding
		/// </summary>
		GarteNo,
		/// <summary>
		/// Zentalix branding
		/// </summary>
		Zentalix
	}
}
