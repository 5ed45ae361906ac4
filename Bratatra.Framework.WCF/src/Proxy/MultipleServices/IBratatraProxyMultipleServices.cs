/*
 * Contract for a proxy that spreads one service contract over several hosts, which can be added or
 * removed at runtime.
 */
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.WCF.Proxy.MultipleServices
{
	public interface IBratatraProxyMultipleServices<TServiceContract> : IBratatraProxyBase

		where TServiceContract : IBratatraServiceContract

	{
		ReadOnlyBratatraProxyInfos<TServiceContract> ProxyInfos { get; }
		
		string[] Hosts { get; }

		void AddHost(string pHost);
		
		void RemoveHost(string pHost);
	}
}
