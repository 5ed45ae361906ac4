using System.Reflection;

namespace Bratatra.dQ.Client.Extensions
{
	/// <summary>
	/// Types of logging available
	/// Provides readability
	/// </summary>
	[Obfuscation(Exclude=true)]
	internal enum LogCategoryType
	{
		/// <summary>
		/// Members have no explicit values, so inserting one renumbers every later member.
		/// </summary>
		Command,
		Authentication,
		Mapi,
		Synchronization,
		AddIn,
		Explorer,
		Inspector,
		Folder,
		Network,
		License
	}
}
