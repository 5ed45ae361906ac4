/*
 * Client proxy over several hosts of one contract, letting hosts be added or removed while running
 * and keeping them in step with the configured list. AddHost and RemoveHost forward to the base
 * class's per-host add and remove. The same operations are exposed as delegates for callers that
 * update a setting. When the configured hosts change, the handler adds hosts that are configured
 * but not open, removes open hosts that are no longer configured, and then writes the configured
 * list back to the setting path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.WCF;
using Bratatra.Framework.WCF.Proxy.MultipleServices;

namespace Bratatra.Framework.WCF.Proxy.MultipleServices
{
    public abstract class BratatraProxyMultipleServices<TServiceContract> :
        BratatraProxyBase<TServiceContract>,
        IBratatraProxyMultipleServices<TServiceContract>
        where TServiceContract : IBratatraServiceContract
    {
        // CONST(S):
        // ---------

        protected const string SettingSettingHostsComment =
            @"The list of services hosts so that one client could connect through its proxy to servers sharing the same service and contract but on different hosts (IPs, DNS, ...). All entries will automatically be converted to lowercases and doublons are not allowed.";

        // ACCESSOR(S):
        // ------------

        protected static Action<string> SettingHostsChanged
        {
            // Static, so it holds the handler of the most recently constructed instance with the
            // same contract type.
            get;
            private set;
        }
        
        /// <summary>
        /// Bound to the private add and remove methods, not to the virtual AddHost and RemoveHost,
        /// so overrides of those are bypassed when these delegates are called.
        /// </summary>
        protected Action<string> AddHostAction
        {
            get;
            private set;
        }

        protected Action<string> RemoveHostAction
        {
            get;
            private set;
        }

        // METHOD(S): Constructor
        // ----------------------

        public BratatraProxyMultipleServices()
        {
            // Runs after the base constructor, so the hosts from SettingHosts are already open
            // when these are set.
            InitializeHostActions();
            InitializeSettingHosts();
        }    
        
        // METHOD(S): Private
        // ------------------

        private void InitializeHostActions()
        {
            AddHostAction = AddHostActionMethod;
            RemoveHostAction = RemoveHostActionMethod;
        }

        private void InitializeSettingHosts()
        {
            SettingHostsChanged = HandleSettingHostsChanged;
        }

        /// <summary>
        /// Both sides are compared with Except, a case-sensitive set difference that also drops
        /// duplicates. Example: setting {a, b} and current {b, c} adds a and removes c. Nothing
        /// happens if either list is null.
        /// </summary>
        private void CompareSettingAndCurrentHosts()
        {
            string[] lSettingHosts = SettingHosts;
            string[] lCurrentHosts = Hosts;
            if (lSettingHosts == null ||
                lCurrentHosts == null)
            {
                return;
            }

            // Post hosts that are in the setting but are not in the proxy's current ones.

            IEnumerable<string> lHostFromSetting = lSettingHosts.Except(lCurrentHosts);
            // Post hosts that are in the proxy's current ones but are not in the setting.

            IEnumerable<string> lHostFromCurrent = lCurrentHosts.Except(lSettingHosts);

            // Post the difference from setting to current.

            if (lHostFromSetting != null)
            {
                foreach (string lHost in lHostFromSetting)
                {
                    AddHost(lHost);
                }
            }

            // Post the difference from current to setting.

            if (lHostFromCurrent != null)
            {
                foreach (string lHost in lHostFromCurrent)
                {
                    RemoveHost(lHost);
                }
            }
        }
        
        private void HandleSettingHostsChanged(string pSettingHostsPath)
        {
            CompareSettingAndCurrentHosts();
            // Written after the hosts are updated, with SettingHosts read again, so the stored
            // value matches the list just applied.
            ConfigurationInterop.SetSettingValue(pSettingHostsPath, SettingHosts, true);
        }

        public string[] Hosts
        {
            get
            {
                // Null entries in the list are skipped, and hosts come back in list order.
                if (ProxyInfos != null)
                {
                    return ProxyInfos
                        .Where(lProxyInfo => lProxyInfo != null)
                        .Select(lProxyInfo => lProxyInfo.Host).ToArray();
                }

                return null;
            }
        }

        public ReadOnlyBratatraProxyInfos<TServiceContract> ProxyInfos
        {
            get
            {
                // Builds a new read-only wrapper around the live list on each access, so it
                // reflects later adds and removes.
                return new ReadOnlyBratatraProxyInfos<TServiceContract>(ProxyInfosBase);
            }
        }
        
        public virtual void AddHost(string pHost)
        {
            AddHostActionMethod(pHost);
        }

        private void AddHostActionMethod(string pHost)
        {
            AddServiceInstance(pHost);
        }
        
        public virtual void RemoveHost(string pHost)
        {
            RemoveHostActionMethod(pHost);
        }

        private void RemoveHostActionMethod(string pHost)
        {
            RemoveServiceInstance(pHost);
        }
    }
}
