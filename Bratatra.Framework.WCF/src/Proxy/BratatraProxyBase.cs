/*
 * Base for WCF client proxies that keep one BratatraProxyInfo per host listed by SettingHosts,
 * each holding a channel factory and a channel, and that call contract methods on them by name
 * through reflection. The constructor caches the contract's public instance methods and then
 * builds a proxy for each host, logging and skipping any host that throws. Invoke looks up the
 * host's proxy, matches a method by name and arguments, and records in WasConnectedLastTry whether
 * the call went through. It retries once on a communication error that is not a fault. Each
 * BratatraProxyInfo calls OnProxyFaulted after rebuilding a faulted channel, and Dispose closes
 * every proxy and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Reflection;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.WCF;
using Bratatra.Framework.WCF.Proxy.MultipleServices;

namespace Bratatra.Framework.WCF.Proxy
{
    [Obsolete("Do not use this abstract class directly. Use instead BratatraProxySingleService or BratatraProxyMultipleServices.")]
    public abstract class BratatraProxyBase<TServiceContract> :
        IBratatraProxyBase,
        IDisposable
        where TServiceContract : IBratatraServiceContract
    {
        // ATTRIBUTE(S):
        // -------------

        private string __configurationFilePath;
        /// <summary>
        /// Holds the channel of the last host added, or of the last proxy that reported a rebuilt
        /// channel. Every access takes a static lock, so reads and writes are serialized across
        /// every proxy with the same contract type.
        /// </summary>
        private TServiceContract __serviceInstanceToInvoke;

        // ACCESSOR(S):
        // ------------

        protected abstract string[] SettingHosts { get; }
        
        /// <summary>
        /// Resolved from the runtime type on first use and then cached; a null result is fetched
        /// again on the next access.
        /// </summary>
        private string ConfigurationFilePath
        {
            get
            {
                if (__configurationFilePath == null)
                {
                    __configurationFilePath = BratatraWcfUtility.GetConfigurationFilePath(GetType());
                }

                return __configurationFilePath;
            }
        }

        private TServiceContract ServiceInstanceToInvoke
        {
            get
            {
                lock (_serviceInstanceToInvokeLock)
                {
                    return __serviceInstanceToInvoke;
                }
            }

            set
            {
                lock (_serviceInstanceToInvokeLock)
                {
                    __serviceInstanceToInvoke = value;
                }
            }
        }

        /// <summary>
        /// The live, mutable list, handed to derived classes as is; it becomes null once Dispose
        /// has run.
        /// </summary>
        internal BratatraProxyInfos<TServiceContract> ProxyInfosBase
        {
            get
            {
                return _proxyInfos;
            }
        }

        // ATTRIBUTE(S):
        // -------------

        private static object _serviceInstanceToInvokeLock = new object();

        /// <summary>
        /// Looked up by host through its string indexer. After Dispose sets it to null, Invoke
        /// throws ArgumentException for any host.
        /// </summary>
        private BratatraProxyInfos<TServiceContract> _proxyInfos = new BratatraProxyInfos<TServiceContract>();

        /// <summary>
        /// Cached once per instance, so each Invoke only matches a name and arguments against this
        /// array instead of reflecting on the contract again.
        /// </summary>
        private MethodInfo[] _serviceContractMethods;

        // METHOD(S): Constructor
        // ----------------------

        public BratatraProxyBase()
        {
            InitializeContractMethods();
            // Any throw during host setup is logged inside InitializeProxies, so construction
            // itself doesn't fail because of a bad host.
            InitializeProxies();
        }

        // METHOD(S): Private
        // ------------------

        private void InitializeContractMethods()
        {
            _serviceContractMethods = typeof(TServiceContract).GetPublicInstanceMemberInfos<MethodInfo>();
        }

        private void InitializeProxies()
        {
            // The outer catch covers failures outside the per-host loop, such as SettingHosts
            // throwing or returning null. That ends setup with no proxies but still lets the
            // constructor finish. The debug message below is posted even when some hosts failed.
            try
            {
                // A throw for one host is logged, and the hosts after it are still added.
                foreach (string lHost in SettingHosts)
                {
                    try
                    {
                        AddServiceInstance(lHost);
                    }
                    catch (Exception lException)
                    {
                        FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                            string.Format("WCF proxy '{0}' could not be initialized for host '{1}'.", GetType().Name, lHost), lException);
                    }
                }

                // Log a message.

                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.DebugInfo,
                    string.Format("WCF proxy service instance '{0}' initialized.", GetType().Name));
            }
            catch (Exception lException)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                    string.Format("WCF proxy '{0}' could not be initialized.", GetType().Name), lException);
            }
        }

        /// <summary>
        /// A null host is ignored, but an empty host is passed on, which is how the single-service
        /// proxy gets its one entry. The new proxy's channel becomes ServiceInstanceToInvoke and
        /// the proxy is appended to the list; no duplicate check is made here.
        /// </summary>
        internal void AddServiceInstance(string pHost)
        {
            if (pHost == null)
            {
                return;
            }

            // Initialize proxy information.

            BratatraProxyInfo<TServiceContract> lProxyInfo = InitializeProxyInfo(pHost);
            if (lProxyInfo == null)
            {
                return;
            }

            // Set host's service instance to invoke.

            ServiceInstanceToInvoke = lProxyInfo.ServiceInstance;

            // Keep the host's proxy.

            if (_proxyInfos != null)
            {
                _proxyInfos.Add(lProxyInfo);
            }
        }

        /// <summary>
        /// Update builds the factory and the channel for the host. Exceptions from it, such as the
        /// one for a null host, propagate to the caller, and InitializeProxies logs them per host.
        /// </summary>
        private BratatraProxyInfo<TServiceContract> InitializeProxyInfo(string pHost)
        {
            BratatraProxyInfo<TServiceContract> lProxyInfo = new BratatraProxyInfo<TServiceContract>(ConfigurationFilePath, OnProxyFaulted);
            if (lProxyInfo != null)
            {
                lProxyInfo.Update(pHost);
            }
            
            return lProxyInfo;
        }
        
        /// <summary>
        /// A null or empty host, or an empty list, ends the call quietly. The proxy found by host
        /// has its channel and factory closed before it leaves the list, so no open channel is left
        /// without an owner.
        /// </summary>
        internal void RemoveServiceInstance(string pHost)
        {
            if (string.IsNullOrEmpty(pHost))
            {
                return;
            }

            // Remove the proxy if it exists.

            if (_proxyInfos == null ||
                _proxyInfos.Count <= 0)
            {
                return;
            }

            // Find the proxy by host so that we remove it from the list.

            if (_proxyInfos[pHost] == null)
            {
                return;
            }
            _proxyInfos[pHost].Close();
            _proxyInfos.Remove(_proxyInfos[pHost]);
        }

        /// <summary>
        /// Uses string as the type argument only to satisfy the class constraint; the returned
        /// value is dropped.
        /// </summary>
        protected void Invoke(string pHost, string pMethodName, params object[] pParameters)
        {
            Invoke<string>(pHost, pMethodName, pParameters);
        }
        
        /// <summary>
        /// Throws ArgumentException when the host has no proxy; any other failure is logged and
        /// yields null. Example: if the first call throws a TargetInvocationException wrapping a
        /// channel error and the second call succeeds, that result is returned and
        /// WasConnectedLastTry ends true. If both calls fail, it ends false and null is returned.
        /// </summary>
        protected TResult Invoke<TResult>(string pHost, string pMethodName, params object[] pParameters)
            where TResult : class
        {
            BratatraProxyInfo<TServiceContract> lProxyInfo = _proxyInfos == null ? null : _proxyInfos[pHost];
            if (lProxyInfo == null)
            {
                throw new ArgumentException(string.Format("No proxy exists with the host: '{0}'.", pHost));
            }

            MethodInfo lMethodInfo = null;
            TResult lResult = null;
            try
            {
                // Matching uses both the method name and the supplied arguments. No match is
                // treated as an error, which the general catch logs while setting
                // WasConnectedLastTry to false.
                lMethodInfo = _serviceContractMethods == null ? null : _serviceContractMethods.GetMethodInfoFromNameAndParameters(pMethodName, pParameters);
                if (lMethodInfo == null)
                {
                    throw new Exception("Null method info.");
                }

                // Cleared before the call, so a throw from inside leaves the flag false unless a
                // catch below sets it again.
                lProxyInfo.WasConnectedLastTry = false;
                lResult = lMethodInfo.InvokePublicInstance<TResult>(lProxyInfo.ServiceInstance, pParameters);
                lProxyInfo.WasConnectedLastTry = true;
            }
            catch (TargetInvocationException lTargetInvocationException)
            {
                // A FaultException means the service answered with a fault. The host therefore
                // counts as reachable, no retry is made, and the caller gets null.
                if (IsFaultException(pMethodName, lTargetInvocationException))
                {
                    lProxyInfo.WasConnectedLastTry = true;
                    return lResult;
                }

                try
                {
                    // A single retry on the host's channel, which a fault handler may have replaced in
                    // the meantime. Exceptions other than TargetInvocationException escape the method.
                    lResult = lMethodInfo.InvokePublicInstance<TResult>(lProxyInfo.ServiceInstance, pParameters);
                    lProxyInfo.WasConnectedLastTry = true;
                }
                catch (TargetInvocationException lSecondTargetInvocationException)
                {
                    lProxyInfo.WasConnectedLastTry = false;
                    FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                        string.Format("WCF proxy second invoke failed for method: {0}.", pMethodName), lSecondTargetInvocationException.InnerException);
                }
            }
            catch (Exception lException)
            {
                // Reached when no method matched, or when the first call throws something other
                // than a TargetInvocationException.
                lProxyInfo.WasConnectedLastTry = false;
                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                    lException.Message, lException);
            }

            return lResult;
        }

        /// <summary>
        /// Only a FaultException inside the TargetInvocationException counts. Other communication
        /// errors return false without a log here, and non-communication errors are logged and also
        /// return false; both lead to the retry in Invoke.
        /// </summary>
        private static bool IsFaultException(string pMethodName, TargetInvocationException pTargetInvocationException)
        {
            if (pTargetInvocationException == null)
            {
                return false;
            }

            CommunicationException lCommunicationException = pTargetInvocationException.InnerException as CommunicationException;
            if (lCommunicationException == null)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                    string.Format("WCF proxy invoke failed for method: '{0}'. It is not a communication exception.", pMethodName), pTargetInvocationException.InnerException);
                return false;
            }

            FaultException lFaultException = lCommunicationException as FaultException;
            bool lIsFaultException = lFaultException != null;
            if (lIsFaultException)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                    string.Format("WCF proxy invoke failed for mehod: '{0}' because of a faulted exception.", pMethodName), lFaultException);
            }

            return lIsFaultException;
        }

        /// <summary>
        /// Given to every BratatraProxyInfo as its callback; it points ServiceInstanceToInvoke at
        /// that proxy's rebuilt channel.
        /// </summary>
        private void OnProxyFaulted(BratatraProxyInfo<TServiceContract> pProxyInfo)
        {
            if (pProxyInfo != null)
            {
                ServiceInstanceToInvoke = pProxyInfo.ServiceInstance;
            }
        }

        /// <summary>
        /// Each non-null proxy is closed and its slot cleared before the list itself is dropped. A
        /// second call returns at once because the list is then null.
        /// </summary>
        public void Dispose()
        {
            if (_proxyInfos == null ||
                _proxyInfos.Count <= 0)
            {
                return;
            }

            // Loop from last to first.
            
            for (int lIndex = _proxyInfos.Count - 1; lIndex >= 0; lIndex--)
            {
                if (_proxyInfos[lIndex] != null)
                {
                    _proxyInfos[lIndex].Close();
                }
                
                _proxyInfos[lIndex] = null;
            }

            _proxyInfos = null;
        }
    }
}
