/*
 * Extension methods that fetch collections from a loaded serviceModel section group: behavior,
 * binding element and binding extensions, service and endpoint behaviors, services and client
 * endpoints. For a null group the getters throw ArgumentException. When a section or collection
 * they check is missing, they throw a plain Exception naming the XML element, so callers get
 * either a collection or an exception. The client section is handled differently: when it is
 * missing, the endpoint getter returns null instead of throwing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.WCF.Service;
using Bratatra.Framework.WCF.Service.ErrorHandler;

namespace Bratatra.Framework.WCF.Extensions
{
    internal static class ServiceModelSectionGroupExtension
    {
        /// <summary>
        /// Shared by the three extension getters so the null-group and missing-section checks live
        /// in one place.
        /// </summary>
        private static ExtensionsSection GetExtensionsSection(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceModelSectionGroup == null)
            {
                throw new ArgumentException("Null ServiceModelSectionGroup.");
            }

            var lExtensionsSection = pServiceModelSectionGroup.Extensions;
            if (lExtensionsSection == null)
            {
                throw new Exception("Error in parsing <extensions>.");
            }

            return lExtensionsSection;
        }

        public static ExtensionElementCollection GetBehaviorExtensionElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            // The message names the XML element that failed, which makes a malformed config easy
            // to locate from the exception alone.
            var lBehaviorExtensions = GetExtensionsSection(pServiceModelSectionGroup).BehaviorExtensions;
            if (lBehaviorExtensions == null)
            {
                throw new Exception("Error in parsing <behaviorExtensions>.");
            }

            return lBehaviorExtensions;
        }

        public static ExtensionElementCollection GetBindingElementExtensionElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            var lBindingElementExtensions = GetExtensionsSection(pServiceModelSectionGroup).BindingElementExtensions;
            if (lBindingElementExtensions == null)
            {
                throw new Exception("Error in parsing <bindingElementExtensions>.");
            }

            return lBindingElementExtensions;
        }

        public static ExtensionElementCollection GetBindingExtensionElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            var lBindingExtensions = GetExtensionsSection(pServiceModelSectionGroup).BindingExtensions;
            if (lBindingExtensions == null)
            {
                throw new Exception("Error in parsing <bindingExtensions>.");
            }

            return lBindingExtensions;
        }


        /// <summary>
        /// Shared by the service and endpoint behavior getters, with the same null-group and
        /// missing-section rules as the extensions accessor.
        /// </summary>
        private static BehaviorsSection GetBehaviorsSection(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceModelSectionGroup == null)
            {
                throw new ArgumentException("Null ServiceModelSectionGroup.");
            }

            var lBehaviorsSection = pServiceModelSectionGroup.Behaviors;
            if (lBehaviorsSection == null)
            {
                throw new Exception("Error in parsing <behaviors>.");
            }

            return lBehaviorsSection;
        }

        public static ServiceBehaviorElementCollection GetServiceBehaviorElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            var lServiceBehaviors = GetBehaviorsSection(pServiceModelSectionGroup).ServiceBehaviors;
            if (lServiceBehaviors == null)
            {
                throw new Exception("Error in parsing <serviceBehaviors>.");
            }

            return lServiceBehaviors;
        }

        public static EndpointBehaviorElementCollection GetEndpointBehaviorElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            var lEndpointBehaviors = GetBehaviorsSection(pServiceModelSectionGroup).EndpointBehaviors;
            if (lEndpointBehaviors == null)
            {
                throw new Exception("Error in parsing <endpointBehaviors>.");
            }

            return lEndpointBehaviors;
        }


        /// <summary>
        /// Does its own checks instead of using a private accessor. The inner Services collection
        /// is returned as is.
        /// </summary>
        public static ServiceElementCollection GetServiceElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceModelSectionGroup == null)
            {
                throw new ArgumentException("Null ServiceModelSectionGroup.");
            }

            var lServicesSection = pServiceModelSectionGroup.Services;
            if (lServicesSection == null)
            {
                throw new Exception("Error in parsing <services>.");
            }

            return lServicesSection.Services;
        }


        /// <summary>
        /// Unlike the other section accessors, a missing client section is not treated as an error.
        /// GetClientEndpointElements turns it into a null result.
        /// </summary>
        private static ClientSection GetClientSection(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            if (pServiceModelSectionGroup == null)
            {
                throw new ArgumentException("Null ServiceModelSectionGroup.");
            }

            return pServiceModelSectionGroup.Client;
        }

        /// <summary>
        /// Returns null for a missing client section. The channel factory treats null and an empty
        /// collection alike, as having no configured endpoints.
        /// </summary>
        public static ChannelEndpointElementCollection GetClientEndpointElements(this ServiceModelSectionGroup pServiceModelSectionGroup)
        {
            var lClientSection = GetClientSection(pServiceModelSectionGroup);
            if (lClientSection == null)
            {
                return null;
            }

            return lClientSection.Endpoints;
        }
    }
}
