/*
 * Builds a client channel factory whose endpoint is described from a given config file rather than
 * from the application's own configuration. The constructor stores the parser and optional host,
 * then calls InitializeEndpoint, which reaches the CreateDescription override. That override sets
 * the contract namespace and picks the first client endpoint whose contract matches the contract's
 * configuration name. It then fills in binding, address, behaviors and name, in that order, from
 * the loaded section group. When a host is given, the configured address host and DNS identity
 * value are replaced with it; otherwise Host is taken from the configured address.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Linq;
using System.Configuration;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.WCF.Extensions;
using System.Security.Principal;

namespace Bratatra.Framework.WCF.Proxy
{
    internal class BratatraChannelFactory<TChannel> : ChannelFactory<TChannel>
    {
        private string _configurationFilePath;


        /// <summary>
        /// Source of the section group that CreateDescription reads. It must be assigned before
        /// InitializeEndpoint runs.
        /// </summary>
        private AppConfigParser _appConfigParser;

        /// <summary>
        /// Host that replaces the configured address host. When it is empty at construction, it is
        /// set to the configured host in lowercase once the address is applied.
        /// </summary>
        public string Host { get; private set; }


        public BratatraChannelFactory(string pConfigurationFilePath, string pHost)
            : base(typeof(TChannel))
        {
            _appConfigParser = new AppConfigParser(_configurationFilePath = pConfigurationFilePath);
            Host = pHost;
            // Builds the endpoint through the CreateDescription override below, so the parser and
            // Host must already be set when this runs.
            InitializeEndpoint((string)null, (EndpointAddress)null);
        }

        /// <summary>
        /// An empty host means the configured address host is kept as it is.
        /// </summary>
        public BratatraChannelFactory(string pConfigurationFilePath)
            : this(pConfigurationFilePath, String.Empty)
        { }


        /// <summary>
        /// Returns null when the base description has no contract. Otherwise it returns the base
        /// description, changed only as far as configuration is found: with no section group, no
        /// client endpoints or no matching endpoint, only the namespace has been set.
        /// </summary>
        protected override ServiceEndpoint CreateDescription()
        {
            var lServiceEndpoint = base.CreateDescription();
            if (lServiceEndpoint == null || lServiceEndpoint.Contract == null)
            {
                return null;
            }

            var lContractDescription = lServiceEndpoint.Contract;
            if (lContractDescription == null)
            {
                return lServiceEndpoint;
            }

            SetServiceEndPointNamespace(lContractDescription);

            // Reading this property loads the config file on first use.
            var lServiceModelSectionGroup = _appConfigParser == null ? null : _appConfigParser.ServiceModelSectionGroup;
            if (lServiceModelSectionGroup == null)
            {
                return lServiceEndpoint;
            }

            var lChannelEndpointElementCollection = lServiceModelSectionGroup.GetClientEndpointElements();
            if (lChannelEndpointElementCollection == null || lChannelEndpointElementCollection.Count <= 0)
            {
                return lServiceEndpoint;
            }

            ChannelEndpointElement lSelectedEndpoint = null;
            // The first match wins. For example, with two client endpoints for the same contract,
            // only the earlier one is used. The comparison is against the contract's
            // ConfigurationName, which is what a client endpoint's contract attribute holds.
            foreach (ChannelEndpointElement lChannelEndpointElement in lChannelEndpointElementCollection)
            {
                if (lChannelEndpointElement != null && lChannelEndpointElement.Contract == lContractDescription.ConfigurationName)
                {
                    lSelectedEndpoint = lChannelEndpointElement;
                    break;
                }
            }

            // A null selection is allowed here, and SetServiceEndPoint then changes nothing.
            SetServiceEndPoint(lServiceEndpoint, lSelectedEndpoint, lServiceModelSectionGroup);

            return lServiceEndpoint;
        }

        private void SetServiceEndPointNamespace(ContractDescription pServiceEndpointContract)
        {
            if (pServiceEndpointContract != null)
            {
                pServiceEndpointContract.Namespace = BratatraWcfUtility.ContractNamespace;
            }
        }

        /// <summary>
        /// The binding, address and behaviors are filled only when the endpoint lacks them, while
        /// the name is always overwritten from the selected element.
        /// </summary>
        private void SetServiceEndPoint(ServiceEndpoint pServiceEndpoint, ChannelEndpointElement pSelectedEndpoint, ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceEndpoint == null || pSelectedEndpoint == null || pServiceModelSectionGroup == null)
            {
                return;
            }

            SetServiceEndpointBinding(pServiceEndpoint, pSelectedEndpoint, pServiceModelSectionGroup);
            SetServiceEndpointAddress(pServiceEndpoint, pSelectedEndpoint);
            SetServiceEndpointBehaviors(pServiceEndpoint, pSelectedEndpoint, pServiceModelSectionGroup);
            SetServiceEndpointName(pServiceEndpoint, pSelectedEndpoint);
        }

        private void SetServiceEndpointBinding(ServiceEndpoint pServiceEndpoint, ChannelEndpointElement pSelectedEndpoint, ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceEndpoint == null || pSelectedEndpoint == null)
            {
                return;
            }

            if (pServiceEndpoint.Binding == null)
            {
                pServiceEndpoint.Binding = CreateBinding(pSelectedEndpoint.Binding, pSelectedEndpoint.BindingConfiguration, pServiceModelSectionGroup);
            }
        }

        /// <summary>
        /// Looks up the section for the endpoint's binding kind, then the named configuration
        /// within it. For example, netTcpBinding with configuration "secure" uses the netTcpBinding
        /// entry named "secure". A configuration name that is not found gives null, which leaves
        /// the endpoint without a binding.
        /// </summary>
        private Binding CreateBinding(string pBindingName, string pBindingConfiguration, ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceModelSectionGroup == null)
            {
                return null;
            }

            var lBindingsSection = pServiceModelSectionGroup.Bindings;
            if (lBindingsSection == null)
            {
                return null;
            }

            var lBindingCollectionElement = lBindingsSection[pBindingName];
            if (lBindingCollectionElement == null)
            {
                return null;
            }

            var lReadOnlyCollection = lBindingCollectionElement.ConfiguredBindings;

            // The configured binding that the endpoint's binding configuration names is used; an
            // endpoint that names none, with no nameless binding of that kind, gets the default one.
            var lBindingConfigurationElement = lReadOnlyCollection == null ? null : lReadOnlyCollection.FirstOrDefault(lElement => lElement != null && lElement.Name == (pBindingConfiguration ?? string.Empty));
            if (lBindingConfigurationElement == null)
            {
                return string.IsNullOrEmpty(pBindingConfiguration) ? (Binding)Activator.CreateInstance(lBindingCollectionElement.BindingType) : null;
            }

            // Creates an empty binding of the matching kind. A kind that GetBinding does not list
            // gives null here.
            var lBinding = BratatraWcfUtility.GetBinding(lBindingConfigurationElement);

            if (lBinding != null)
            {
                // Timeouts and name are copied first, and ApplyConfiguration then puts the rest of
                // the element's settings on the binding.
                lBinding.CloseTimeout = lBindingConfigurationElement.CloseTimeout;
                lBinding.Name = lBindingConfigurationElement.Name;
                // Uses the same value as BratatraWcfUtility.ContractNamespace, written out as a
                // literal.
                lBinding.Namespace = "http://bratatra.com";
                lBinding.OpenTimeout = lBindingConfigurationElement.OpenTimeout;
                lBinding.ReceiveTimeout = lBindingConfigurationElement.ReceiveTimeout;
                lBinding.SendTimeout = lBindingConfigurationElement.SendTimeout;
            }

            if (lBindingConfigurationElement != null)
            {
                lBindingConfigurationElement.ApplyConfiguration(lBinding);
            }

            return lBinding;
        }

        /// <summary>
        /// Sets an address only when the endpoint has none and the configured endpoint has a
        /// headers element. Those headers are carried into the new EndpointAddress.
        /// </summary>
        private void SetServiceEndpointAddress(ServiceEndpoint pServiceEndpoint, ChannelEndpointElement pSelectedEndpoint)
        {
            if (pServiceEndpoint == null || pServiceEndpoint.Address != null || pSelectedEndpoint == null || pSelectedEndpoint.Headers == null)
            {
                return;
            }

            var lAddress = pSelectedEndpoint.Address;

            var lIdentityElement = pSelectedEndpoint.Identity;

            // When a host is given, both the configured URI host and a non-empty DNS identity
            // value are replaced with it.
            if (!string.IsNullOrEmpty(Host))
            {
                ReplaceHostName(ref lAddress);

                ReplaceIdentityDnsValue(lIdentityElement);
            }
            else
            {
                // Without a given host, Host takes the configured address host in lowercase, so it
                // reflects the address actually used.
                Host = lAddress.Host.ToLower();
            }

            // The identity is built after the DNS replacement, so a replaced DNS value ends up in
            // the endpoint identity whenever DNS is the identity kind chosen.
            pServiceEndpoint.Address = new EndpointAddress(lAddress, GetIdentity(lIdentityElement), pSelectedEndpoint.Headers.Headers);
        }

        private void ReplaceHostName(ref Uri pAddress)
        {
            if (string.IsNullOrEmpty(Host))
            {
                return;
            }

            if (pAddress == null || string.IsNullOrEmpty(pAddress.Host))
            {
                return;
            }

            var lHostName = pAddress.Host;
            if (lHostName == Host)
            {
                return;
            }

            var lUriBuilder = new UriBuilder(pAddress);
            if (lUriBuilder == null)
            {
                return;
            }

            lUriBuilder.Host = Host;

            pAddress = lUriBuilder.Uri;
        }

        /// <summary>
        /// Changes the loaded configuration element itself, so the new value stays in the parser's
        /// cached section group for later reads. An empty DNS value, or one that already matches,
        /// is left as is.
        /// </summary>
        private void ReplaceIdentityDnsValue(IdentityElement pIdentityElement)
        {
            if (string.IsNullOrEmpty(Host))
            {
                return;
            }

            if (pIdentityElement == null || pIdentityElement.Dns == null)
            {
                return;
            }

            var lDnsValue = pIdentityElement.Dns.Value;
            if (string.IsNullOrEmpty(lDnsValue) || lDnsValue == Host)
            {
                return;
            }

            pIdentityElement.Dns.Value = Host;
        }

        /// <summary>
        /// Picks the first identity kind, in the order UPN, SPN, DNS, RSA, certificate, that was
        /// set in the config (its value origin is not Default) and has a non-empty value. It
        /// returns null when none applies or when the element carries no property information.
        /// </summary>
        private EndpointIdentity GetIdentity(IdentityElement pIdentityElement)
        {
            if (pIdentityElement == null || pIdentityElement.ElementInformation == null)
            {
                return null;
            }

            var lPropertyInformationCollection = pIdentityElement.ElementInformation.Properties;
            if (
                lPropertyInformationCollection == null ||
                lPropertyInformationCollection.Count <= 0 ||
                lPropertyInformationCollection.Keys == null
                )
            {
                return null;
            }

            EndpointIdentity lEndpointIdentity = null;
            if (lPropertyInformationCollection["userPrincipalName"].ValueOrigin != PropertyValueOrigin.Default && pIdentityElement.UserPrincipalName != null && !string.IsNullOrEmpty(pIdentityElement.UserPrincipalName.Value))
            {
                lEndpointIdentity = EndpointIdentity.CreateUpnIdentity(pIdentityElement.UserPrincipalName.Value);
            }
            else if (lPropertyInformationCollection["servicePrincipalName"].ValueOrigin != PropertyValueOrigin.Default && pIdentityElement.ServicePrincipalName != null && !string.IsNullOrEmpty(pIdentityElement.ServicePrincipalName.Value))
            {
                lEndpointIdentity = EndpointIdentity.CreateSpnIdentity(pIdentityElement.ServicePrincipalName.Value);
            }
            else if (lPropertyInformationCollection["dns"].ValueOrigin != PropertyValueOrigin.Default && pIdentityElement.Dns != null && !string.IsNullOrEmpty(pIdentityElement.Dns.Value))
            {
                lEndpointIdentity = EndpointIdentity.CreateDnsIdentity(pIdentityElement.Dns.Value);
            }
            else if (lPropertyInformationCollection["rsa"].ValueOrigin != PropertyValueOrigin.Default && pIdentityElement.Rsa != null && !string.IsNullOrEmpty(pIdentityElement.Rsa.Value))
            {
                lEndpointIdentity = EndpointIdentity.CreateRsaIdentity(pIdentityElement.Rsa.Value);
            }
            else if (lPropertyInformationCollection["certificate"].ValueOrigin != PropertyValueOrigin.Default)
            {
                // The certificate value is base64 text. The first certificate imported becomes the
                // identity and any others are passed as supporting certificates. Invalid base64
                // throws FormatException, and an import that yields nothing throws
                // InvalidOperationException.
                var lCertificates = new X509Certificate2Collection();
                lCertificates.Import(Convert.FromBase64String(pIdentityElement.Certificate.EncodedValue));
                if (lCertificates.Count == 0)
                {
                    throw new InvalidOperationException("UnableToLoadCertificateIdentity");
                }
                else
                {
                    var lCertificate = lCertificates[0];
                    lCertificates.RemoveAt(0);
                    lEndpointIdentity = EndpointIdentity.CreateX509CertificateIdentity(lCertificate, lCertificates);
                }
            }

            return lEndpointIdentity;
        }

        /// <summary>
        /// Behaviors are added only when the endpoint has none yet and a behavior configuration is
        /// named. This method also returns early when the endpoint element has no headers element.
        /// </summary>
        private void SetServiceEndpointBehaviors(ServiceEndpoint pServiceEndpoint, ChannelEndpointElement pSelectedEndpoint, ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceEndpoint == null || pSelectedEndpoint == null || pSelectedEndpoint.Headers == null)
            {
                return;
            }

            if (pServiceEndpoint.Behaviors != null && pServiceEndpoint.Behaviors.Count == 0 && !string.IsNullOrEmpty(pSelectedEndpoint.BehaviorConfiguration))
            {
                AddBehaviors(pSelectedEndpoint.BehaviorConfiguration, pServiceEndpoint, pServiceModelSectionGroup);
            }
        }

        /// <summary>
        /// Resolves the named endpoint behavior set and turns each extension element in it into a
        /// behavior. An unknown name, or no endpoint behaviors at all, adds nothing.
        /// </summary>
        private void AddBehaviors(string pBehaviorConfiguration, ServiceEndpoint pServiceEndpoint, ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (string.IsNullOrEmpty(pBehaviorConfiguration) || pServiceModelSectionGroup == null || pServiceEndpoint == null)
            {
                return;
            }

            var lEndpointBehaviorElementCollection = pServiceModelSectionGroup.GetEndpointBehaviorElements();
            if (lEndpointBehaviorElementCollection == null || lEndpointBehaviorElementCollection.Count <= 0)
            {
                return;
            }

            var lEndpointBehaviorElement = lEndpointBehaviorElementCollection[pBehaviorConfiguration];
            if (lEndpointBehaviorElement == null)
            {
                return;
            }

            foreach (BehaviorExtensionElement lBehaviorExtensionElement in lEndpointBehaviorElement)
            {
                if (lBehaviorExtensionElement != null)
                {
                    // CreateBehavior is not public on BehaviorExtensionElement, so it is invoked
                    // through reflection with the NonPublic and Instance binding flags.
                    var lBehavior = lBehaviorExtensionElement.GetType().InvokeMember("CreateBehavior", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, lBehaviorExtensionElement, null);
                    if (lBehavior != null)
                    {
                        // The cast throws InvalidCastException if an element in an endpoint
                        // behavior set creates something that is not an endpoint behavior.
                        pServiceEndpoint.Behaviors.Add((IEndpointBehavior)lBehavior);
                    }
                }
            }
        }

        /// <summary>
        /// The endpoint name becomes the configured contract name, not the endpoint element's own
        /// name attribute.
        /// </summary>
        private void SetServiceEndpointName(ServiceEndpoint pServiceEndpoint, ChannelEndpointElement pSelectedEndpoint)
        {
            if (pServiceEndpoint == null)
            {
                return;
            }

            if (pSelectedEndpoint != null)
            {
                pServiceEndpoint.Name = pSelectedEndpoint.Contract;
            }
        }
    }
}
