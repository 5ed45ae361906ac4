namespace Bratatra.Framework.Core.Delegates
{
    /// <summary>
    /// A generic delegate not receiving any parameter nor returning any object.
    /// Useful for callback methods.
    /// </summary>
    public delegate void NoParamDelegate();
}
