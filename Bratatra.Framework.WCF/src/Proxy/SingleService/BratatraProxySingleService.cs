/*
 * Client proxy for a contract served at a single place, built on the multi-host base by declaring
 * one empty host. Invoke and Invoke<TResult> pass the resolved host of that one proxy to the
 * base's invoke, and Host and WasConnectedLastTry report on that proxy.
 */
using System;
using System.Linq;
using Bratatra.Framework.Core.WCF;
using Bratatra.Framework.WCF.Proxy.MultipleServices;

namespace Bratatra.Framework.WCF.Proxy.SingleService
{
    public abstract class BratatraProxySingleService<TServiceContract> :
        BratatraProxyBase<TServiceContract>,
        IBratatraProxySingleService
        where TServiceContract : IBratatraServiceContract
    {
        // ACCESSOR(S):
        // ------------

        [Obsolete("Do not override SettingHosts in the context of BratatraProxySingleService.", true)]
        protected override string[] SettingHosts
        {
            get
            {
                // One empty host makes the base constructor create exactly one proxy. The empty
                // string is lowercased and given to the channel factory, whose own Host value is
                // then used for lookups.
                return new string[] { string.Empty };
            }
        }

        private BratatraProxyInfo<TServiceContract> ProxyInfo
        {
            // Yields a proxy only when the list has exactly one entry. After Dispose, or with none
            // or more than one entry, it is null.
            get
            {
                BratatraProxyInfos<TServiceContract> lProxyInfos = ProxyInfosBase;
                if (lProxyInfos != null &&
                    lProxyInfos.Count == 1)
                {
                    return lProxyInfos
                        .Where(lProxyInfo => lProxyInfo != null)
                        .FirstOrDefault();
                }

                return null;
            }
        }
        
        // METHOD(S): Protected
        // --------------------
        
        protected void Invoke(string pMethodName, params object[] pParameters)
        {
            // Uses string as the type argument only to satisfy the class constraint; the result is
            // dropped.
            Invoke<string>(pMethodName, pParameters);
        }

        protected TResult Invoke<TResult>(string pMethodName, params object[] pParameters)
            where TResult : class
        {
            // When no proxy is present, Host is null and the base lookup receives a null host.
            return base.Invoke<TResult>(Host, pMethodName, pParameters);
        }

        public string Host
        {
            get
            {
                BratatraProxyInfo<TServiceContract> lProxyInfo = ProxyInfo;
                if (lProxyInfo != null)
                {
                    return lProxyInfo.Host;
                }

                return null;
            }
        }

        public bool WasConnectedLastTry
        {
            get
            {
                BratatraProxyInfo<TServiceContract> lProxyInfo = ProxyInfo;
                // False when there is no proxy, so a disposed proxy reads as disconnected.
                return lProxyInfo != null && lProxyInfo.WasConnectedLastTry;
            }
        }
    }
}
