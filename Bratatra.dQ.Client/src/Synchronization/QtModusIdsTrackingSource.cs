using System.Reflection;

namespace Bratatra.dQ.Client.Synchronization
{
	/// <summary>
	/// Shows how the quarantine message identifiers were obtained
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum QtModusIdsTrackingSource
	{
		/// <summary>
		/// Obtained from the settings
		/// </summary>
		Cached,
		/// <summary>
		/// Computed from the quarantine
		/// </summary>
		Computed
	}
}
