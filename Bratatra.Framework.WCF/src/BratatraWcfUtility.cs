/*
 * Holds helpers shared by proxies and hosts: finding an assembly's own .config file, and creating
 * an empty Binding of the kind that matches a binding configuration element. Callers then fill
 * that binding in from the same element.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using System.Reflection;
using System;
using System.Collections.Concurrent;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.WCF.Extensions;
using System.Security.Principal;

namespace Bratatra.Framework.WCF
{
    internal static class BratatraWcfUtility
    {
        /// <summary>
        /// The contract namespace that proxies and service hosts both set.
        /// </summary>
        internal const string ContractNamespace = "http://bratatra.com";

        /// <summary>
        /// Builds the path by appending ".config" to the assembly's file location, so
        /// C:\app\Client.dll gives C:\app\Client.dll.config. It returns null for a null type and
        /// throws FileNotFoundException when that file does not exist.
        /// </summary>
        internal static string GetConfigurationFilePath(Type pProxyType)
        {
            if (pProxyType == null)
            {
                return null;
            }

            var lConfigurationFilePath = Assembly.GetAssembly(pProxyType).Location + ".config";
            if (string.IsNullOrEmpty(lConfigurationFilePath) || !File.Exists(lConfigurationFilePath))
            {
                throw new FileNotFoundException("The file '" + lConfigurationFilePath + "' is missing.");
            }

            return lConfigurationFilePath;
        }

        /// <summary>
        /// Returns a new binding with default settings, or null for a null element or for a kind
        /// not listed here. None of the element's settings are applied in this method.
        /// </summary>
        internal static Binding GetBinding(IBindingConfigurationElement pBindingConfigurationElement)
        {
            if (pBindingConfigurationElement == null)
            {
                return null;
            }

            if (pBindingConfigurationElement is CustomBindingElement)
            {
                return new CustomBinding();
            }
            else if (pBindingConfigurationElement is BasicHttpBindingElement)
            {
                return new BasicHttpBinding();
            }
            else if (pBindingConfigurationElement is NetMsmqBindingElement)
            {
                return new NetMsmqBinding();
            }
            else if (pBindingConfigurationElement is NetNamedPipeBindingElement)
            {
                return new NetNamedPipeBinding();
            }
            else if (pBindingConfigurationElement is NetPeerTcpBindingElement)
            {
                return new NetPeerTcpBinding();
            }
            else if (pBindingConfigurationElement is NetTcpBindingElement)
            {
                return new NetTcpBinding();
            }
            else if (pBindingConfigurationElement is WSDualHttpBindingElement)
            {
                return new WSDualHttpBinding();
            }
            else if (pBindingConfigurationElement is WSHttpBindingElement)
            {
                // The 2007 element derives from the WSHttpBinding element, so it is tested inside
                // this branch to return the more specific binding instead of a plain
                // WSHttpBinding.
                if (pBindingConfigurationElement is WS2007HttpBindingElement)
                {
                    return new WS2007HttpBinding();
                }
                else
                {
                    return new WSHttpBinding();
                }
            }
            else if (pBindingConfigurationElement is WSFederationHttpBindingElement)
            {
                // The same ordering applies here: the 2007 federation element derives from the
                // federation element, so it is checked first within this branch.
                if (pBindingConfigurationElement is WS2007FederationHttpBindingElement)
                {
                    return new WS2007FederationHttpBinding();
                }
                else
                {
                    return new WSFederationHttpBinding();
                }
            }

            return null;
        }
    }
}
