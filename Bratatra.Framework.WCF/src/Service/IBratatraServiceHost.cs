/*
 * Contract for a service host that can be opened, closed and disposed, and that reports its state
 * and resolved service instance.
 */
using System;
using System.ServiceModel;

using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.WCF.Service
{
	public interface IBratatraServiceHost<TServiceContract> : IDisposable

		where TServiceContract : IBratatraServiceContract

	{
		CommunicationState State { get; }
		
		void Open();
		
		void Close();
		
		TServiceContract ServiceInstance { get; }
	}
}
