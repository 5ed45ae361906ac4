namespace Bratatra.Framework.Core.Delegates
{
    /// <summary>
    /// A delegate handling a generic sender value as called by a UI element handler.
    /// </summary>
    /// <param name="pSender">The calling object.</param>
    public delegate void SenderDelegate(object pSender);
}
