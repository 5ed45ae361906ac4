namespace Bratatra.dQ.Client.AttachmentView
{
	/// <summary>
	/// A view able to render itself as html
	/// </summary>
	internal interface IView
	{
		/// <summary>
		/// Render html to be displayed
		/// </summary>
		/// <returns>The generated Rendered HTML</returns>
		string render();
	}
}
