using System;

namespace Bratatra.Framework.WCF.Proxy
{
    /// <summary>
    /// Common interface of the Bratatra proxies.
    /// </summary>
    public interface IBratatraProxyBase : IDisposable
    {
    }
}
