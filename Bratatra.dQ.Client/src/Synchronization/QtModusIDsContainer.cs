using Bratatra.Framework.Core.Configuration;

namespace Bratatra.dQ.Client.Synchronization
{
	/// <summary>
	/// Quarantine message identifiers stored in the settings
	/// </summary>
	[Setting("Credential")]
	internal struct QtModusIDsContainer
	{
		/// <summary>
		/// Identifiers of the quarantined messages
		/// </summary>
		[Setting("QtModusIDs")]
		public string[] QtModusIDs;
	}
}
