namespace Bratatra.dQ.Client.UI
{
	/// <summary>
	/// Define elements which might be displayed in context menus
	/// </summary>
	internal interface IContextMenu
	{
		/// <summary>
		/// Read-only here; each implementer decides when it reports true.
		/// </summary>
		bool FromContextMenu { get; }
	}
}
