/*
 * Contract for a proxy bound to one host, reporting its last connection attempt.
 */
namespace Bratatra.Framework.WCF.Proxy.SingleService
{
    public interface IBratatraProxySingleService : IBratatraProxyBase
    {
        string Host { get; }

        bool WasConnectedLastTry { get; }
    }
}
