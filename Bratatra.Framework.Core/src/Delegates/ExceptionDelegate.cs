using System;

namespace Bratatra.Framework.Core.Delegates
{
    /// <summary>
    /// A generic delegate for handling exceptions caught in some method.
    /// </summary>
    /// <param name="pException">Any exception caught in a method call.</param>
    public delegate void ExceptionDelegate(Exception pException);
}
