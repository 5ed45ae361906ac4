namespace Bratatra.Framework.Core.Delegates
{
    /// <summary>
    /// A delegate handling a single integer value.
    /// </summary>
    /// <param name="pInt">An integer.</param>
    public delegate void IntDelegate(int pInt);
}
