/*
 * List of proxy records with lookups by channel factory (reference equality), by service instance
 * (object.Equals) and by host. Each lookup returns the first match or null, and returns null at
 * once for a null or empty key.
 */
using System.Linq;
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.WCF.Proxy.MultipleServices
{
    internal class BratatraProxyInfos<TServiceContract> : System.Collections.Generic.List<BratatraProxyInfo<TServiceContract>> where TServiceContract : IBratatraServiceContract
    {
        public BratatraProxyInfo<TServiceContract> this[BratatraChannelFactory<TServiceContract> pChannelFactory]
        {
            get
            {
                return pChannelFactory == null ? null : this.Where(lProxyInfo => lProxyInfo != null && lProxyInfo.ChannelFactory == pChannelFactory).FirstOrDefault();
            }
        }

        public BratatraProxyInfo<TServiceContract> this[TServiceContract pServiceInstance]
        {
            get
            {
                return pServiceInstance == null ? null : this.Where(lProxyInfo => lProxyInfo != null && object.Equals(lProxyInfo.ServiceInstance, pServiceInstance)).FirstOrDefault();
            }
        }

        public BratatraProxyInfo<TServiceContract> this[string pHost]
        {
            get
            {
                // Only the given host is lowercased before comparing. For example, "Server1" finds
                // a record whose host is "server1", but not one stored as "Server1".
                return string.IsNullOrEmpty(pHost) ? null : this.Where(lProxyInfo => lProxyInfo != null && lProxyInfo.Host == pHost.ToLower()).FirstOrDefault();
            }
        }
    }
}
