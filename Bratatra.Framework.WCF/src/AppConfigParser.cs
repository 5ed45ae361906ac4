/*
 * Loads the WCF serviceModel configuration from a given config file path and edits it in memory so
 * that the error-handler behavior extension is registered and attached to service behaviors. The
 * section group is read lazily on first access and then cached. Parse handles extensions before
 * behaviors because the behavior step uses the extension element that the extension step stores.
 * The edits are made on the opened configuration objects only, and nothing here saves them back to
 * the file. Lookups such as GetServiceServiceElement read the same cached section group.
 */
using System;
using System.Configuration;
using System.ServiceModel.Configuration;
using Bratatra.Framework.WCF.Extensions;
using Bratatra.Framework.WCF.Service;

namespace Bratatra.Framework.WCF
{
    internal class AppConfigParser
    {
        /// <summary>
        /// Cached section group. It stays null while no path is set, and in that case each read of
        /// the property tries to load it again.
        /// </summary>
        private ServiceModelSectionGroup __serviceModelSectionGroup;
        private string _configurationFilePath;


        public ServiceModelSectionGroup ServiceModelSectionGroup
        {
            get
            {
                // Loads only on first use. Once a non-null group is cached, later changes to the
                // file are not seen by this instance.
                if (__serviceModelSectionGroup == null)
                {
                    if (string.IsNullOrEmpty(_configurationFilePath))
                    {
                        __serviceModelSectionGroup = null;
                    }
                    else
                    {
                        var lExeConfigurationFileMap = new ExeConfigurationFileMap { ExeConfigFilename = _configurationFilePath };
                        if (lExeConfigurationFileMap == null)
                        {
                            __serviceModelSectionGroup = null;
                        }
                        else
                        {
                            // Opens the given file rather than the running process's own config,
                            // so an assembly's separate .config can be read.
                            var lConfiguration = ConfigurationManager.OpenMappedExeConfiguration(lExeConfigurationFileMap, ConfigurationUserLevel.None);

                            __serviceModelSectionGroup = lConfiguration == null ? null : ServiceModelSectionGroup.GetSectionGroup(lConfiguration);
                        }
                    }
                }

                return __serviceModelSectionGroup;
            }
        }

        /// <summary>
        /// Set by ParseBehaviorExtensions, either to an existing registration or to a newly added
        /// one. It stays null until Parse runs.
        /// </summary>
        public ExtensionElement BratatraServiceErrorHandlerBehaviorExtension { get; private set; }


        public AppConfigParser(string pConfigurationFilePath)
        {
            _configurationFilePath = pConfigurationFilePath;
        }


        /// <summary>
        /// Linear search that returns the first service whose Name equals the given configuration
        /// name exactly. It returns null when there are no services or no match, and throws through
        /// GetServiceElements when no section group could be loaded.
        /// </summary>
        public ServiceElement GetServiceServiceElement(string pServiceConfigurationName)
        {
            var lServiceElementCollection = ServiceModelSectionGroup.GetServiceElements();
            if (lServiceElementCollection == null || lServiceElementCollection.Count <= 0)
            {
                return null;
            }

            foreach (ServiceElement lServiceElement in lServiceElementCollection)
            {
                if (lServiceElement != null && lServiceElement.Name == pServiceConfigurationName)
                {
                    return lServiceElement;
                }
            }

            return null;
        }

        public void Parse()
        {
            // ParseExtensions returns true in every case as written, so behaviors are parsed after
            // extensions on each call.
            if (this.ParseExtensions())
            {
                this.ParseBehaviors();
            }
        }

        private bool ParseExtensions()
        {
            this.ParseBehaviorExtensions();
            this.ParseBindingElementExtensions();
            this.ParseBindingExtensions();

            return true;
        }

        private void ParseBehaviorExtensions()
        {
            var lBehaviorExtensionElements = ServiceModelSectionGroup.GetBehaviorExtensionElements();
            if (lBehaviorExtensionElements == null)
            {
                return;
            }

            foreach (ExtensionElement lBehaviorExtensionElement in lBehaviorExtensionElements)
            {
                // Matching is on the assembly-qualified type name, so a registration of the same
                // type from a different assembly version does not count as present.
                if (lBehaviorExtensionElement != null && lBehaviorExtensionElement.Type == BratatraServiceHostUtility.BratatraErrorHandlerBehaviorExtensionType.AssemblyQualifiedName)
                {
                    BratatraServiceErrorHandlerBehaviorExtension = lBehaviorExtensionElement;
                    return;
                }
            }

            // Reached only when no matching registration exists, because the loop returns as soon
            // as one is found.
            AddBratatraServiceErrorHanderBehaviorExtension(lBehaviorExtensionElements);
        }

        private void AddBratatraServiceErrorHanderBehaviorExtension(ExtensionElementCollection pBehaviorExtensionElements)
        {
            if (pBehaviorExtensionElements == null)
            {
                return;
            }

            // The new registration is named by the type's short name, and ParseServiceBehaviors
            // later uses that name for a behavior it creates.
            BratatraServiceErrorHandlerBehaviorExtension = new ExtensionElement(BratatraServiceHostUtility.BratatraErrorHandlerBehaviorExtensionType.Name, BratatraServiceHostUtility.BratatraErrorHandlerBehaviorExtensionType.AssemblyQualifiedName);

            pBehaviorExtensionElements.Add(BratatraServiceErrorHandlerBehaviorExtension);
        }

        private void ParseBindingElementExtensions()
        {
            // Nothing to do, skip it.
        }

        private void ParseBindingExtensions()
        {
            // Nothing to do, skip it.
        }

        private void ParseBehaviors()
        {
            ParseServiceBehaviors();
            ParseEndpointBehaviors();
        }

        private void ParseServiceBehaviors()
        {
            var lServiceBehaviorElements = ServiceModelSectionGroup.GetServiceBehaviorElements();
            // When no service behaviors are configured, one named after the extension is created,
            // so the loop below has at least one element to attach the handler to.
            if (lServiceBehaviorElements.Count <= 0)
            {
                lServiceBehaviorElements.Add(new ServiceBehaviorElement(BratatraServiceErrorHandlerBehaviorExtension.Name));
            }

            foreach (ServiceBehaviorElement lServiceBehaviorElement in lServiceBehaviorElements)
            {
                // Adding the behavior only when its type is absent keeps repeated passes from
                // inserting duplicates (Mono implements ContainsKey by type, not by name).
                if (lServiceBehaviorElement != null && !lServiceBehaviorElement.ContainsKey(BratatraServiceHostUtility.BratatraErrorHandlerBehaviorExtensionType))
                {
                    lServiceBehaviorElement.Add(new Service.ErrorHandler.BratatraServiceErrorHandlerBehaviorExtension());
                }
            }
        }

        private void ParseEndpointBehaviors()
        {
            // Nothing to do, skip it.
        }
    }
}
