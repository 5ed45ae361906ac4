/*
 * Gathers a snapshot of this client for an inventory record. It collects the host's IP addresses,
 * the executing assembly version, the current time, the OS description, the Outlook version and
 * the signed-in user's name. The user name is read from the current authentication credentials, so
 * those credentials must be set before Create is called.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using Bratatra.dQ.Client.ModusQuarantine;
using Bratatra.dQ.DataContracts;

namespace Bratatra.dQ.Client.Authentication
{
    class InventoryElementFactory
    {
        public static InventoryElement Create()
        {
            return new InventoryElement
            {
                ClientIp = LocalHostIp(),
                DqVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                LastConnectedDate = DateTime.Now,
                OperatingSystem = string.Format("{0} {1}", Environment.OSVersion, Environment.Is64BitOperatingSystem ? "x64" : string.Empty),
                OutlookVersion = Is64BitsOutlook() ? InventoryShared.Set64BitsVersion(ClientManager.This.Application.Version) : ClientManager.This.Application.Version,
                UserEmail = AuthenticationManager.This.CurrentState.Credentials.UserName
            };
        }

        static string LocalHostIp()
        {
            // All resolved addresses of the local host name are joined with " / ", covering both
            // IPv4 and IPv6 entries.
            return string.Join(" / ", Dns.GetHostAddresses(Dns.GetHostName()).ToList());
        }

        static bool Is64BitsOutlook()
        {
            // Pointer size is 8 only in a 64-bit process, and that is taken to mean the hosting
            // Outlook is 64-bit.
            return IntPtr.Size == 8;
        }
    }
}
