/*
 * Helpers that run a host action and return an updated copy of a settings host array, for callers
 * that keep the configured list in step with a proxy's open hosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bratatra.Framework.WCF.Proxy.MultipleServices
{
    public static class BratatraProxyMultipleServicesUtility
    {   
        // METHOD(S): Static Public
        // ------------------------

        public static string[] AddSettingHost(Action<string> pHostAction, string[] pSettingHosts, string pHost)
        {
            // Call back the host action.

            InvokeHostAction(pHostAction, pHost);

            // The action runs first, whatever the input. A null array, or a null or empty host,
            // then returns the input array unchanged.
            if (pSettingHosts == null ||
                string.IsNullOrEmpty(pHost))
            {
                return pSettingHosts;
            }

            // To lower the host.

            string lHostLower = pHost.ToLower();

            // Add the host.

            List<string> lSettingHosts = pSettingHosts.ToList();
            // Hosts are stored lowercased and compared case-sensitively, so the lowercased form is
            // what gets checked. Example: {"a"} with "B" gives {"a", "b"}; with "A" it gives
            // {"a"}.
            if (lSettingHosts != null &&
                !lSettingHosts.Contains(lHostLower))
            {
                lSettingHosts.Add(lHostLower);
            }

            // Return an array.

            return lSettingHosts.ToArray();
        }
        
        /// <summary>
        /// Mirrors AddSettingHost: the action runs first, then the lowercased host is taken out of
        /// a copy. Example: {"a", "b"} with "B" gives {"a"}. List.Remove drops only the first
        /// match, and a stored entry in upper case is never matched.
        /// </summary>
        public static string[] RemoveSettingHost(Action<string> pHostAction, string[] pSettingHosts, string pHost)
        {
            // Call back the host action.
            
            InvokeHostAction(pHostAction, pHost);
            
            if (pSettingHosts == null ||
                string.IsNullOrEmpty(pHost))
            {
                return pSettingHosts;
            }

            // To lower the host.

            string lHostLower = pHost.ToLower();

            // Remove if host already exists.

            List<string> lSettingHosts = pSettingHosts.ToList();
            if (lSettingHosts != null &&
                lSettingHosts.Contains(lHostLower))
            {
                lSettingHosts.Remove(lHostLower);
            }

            // Return an array.

            return lSettingHosts.ToArray();
        }

        // METHOD(S): Private Static
        // -------------------------

        private static void InvokeHostAction(Action<string> pHostAction, string pHost)
        {
            // A null action is skipped, so the array can be updated without touching a proxy.
            if (pHostAction != null)
            {
                pHostAction.Invoke(pHost);
            }
        }
    }
}
