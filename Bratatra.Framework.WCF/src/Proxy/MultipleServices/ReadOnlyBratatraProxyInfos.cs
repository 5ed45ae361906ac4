/*
 * Read-only view of a proxy list that adds lookup by host, passing it through to the wrapped
 * BratatraProxyInfos' own host indexer.
 */
using System.Collections.Generic;
using Bratatra.Framework.Core.Utility.Collections;
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.WCF.Proxy.MultipleServices
{
    public class ReadOnlyBratatraProxyInfos<TServiceContract> : ReadOnlyList<BratatraProxyInfo<TServiceContract>>
        where TServiceContract : IBratatraServiceContract
    {
        // ACCESSOR(S):
        // ------------
        
        private BratatraProxyInfos<TServiceContract> ReadOnlyList
        {
            get
            {
                // Null when the wrapped list is not a BratatraProxyInfos, which makes the host
                // indexer return null.
                return base.List as BratatraProxyInfos<TServiceContract>;
            }
        }

        /// <summary>
        /// Whatever the wrapped list's indexer returns for the host is passed back unchanged.
        /// </summary>
        public BratatraProxyInfo<TServiceContract> this[string pHost]
        {
            get
            {
                if (ReadOnlyList != null)
                {
                    return ReadOnlyList[pHost];
                }

                return null;
            }
        }

        // METHOD(S): Constructor
        // ----------------------

        internal ReadOnlyBratatraProxyInfos(BratatraProxyInfos<TServiceContract> pProxyInfos)
            : base(pProxyInfos)
        {
        }
    }
}
