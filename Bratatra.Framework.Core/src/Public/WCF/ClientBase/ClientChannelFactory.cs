using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace Bratatra.Framework.Core.Public.WCF.ClientBase
{
    /// <summary>
    /// A channel factory whose endpoint comes from the client section of the given WCF
    /// configuration file: the endpoint whose contract is the contract's configuration name.
    /// </summary>
    /// <typeparam name="T">The contract.</typeparam>
    public class ClientChannelFactory<T> : ChannelFactory<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ClientChannelFactory{T}"/> class.
        /// </summary>
        /// <param name="pConfigurationPath">The full path of the WCF configuration file.</param>
        public ClientChannelFactory(string pConfigurationPath)
            : base(CreateEndpoint(pConfigurationPath))
        {
        }

        private static ServiceEndpoint CreateEndpoint(string pConfigurationPath)
        {
            ContractDescription lContract = ContractDescription.GetContract(typeof(T));
            System.Configuration.Configuration lConfiguration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = pConfigurationPath }, ConfigurationUserLevel.None);
            ServiceModelSectionGroup lServiceModel = ServiceModelSectionGroup.GetSectionGroup(lConfiguration);

            foreach (ChannelEndpointElement lEndpoint in lServiceModel.Client.Endpoints)
            {
                if (lEndpoint.Contract != lContract.ConfigurationName)
                    continue;

                BindingCollectionElement lBindings = lServiceModel.Bindings[lEndpoint.Binding];
                Binding lBinding = (Binding)Activator.CreateInstance(lBindings.BindingType);
                foreach (IBindingConfigurationElement lBindingConfiguration in lBindings.ConfiguredBindings)
                {
                    if (lBindingConfiguration.Name == lEndpoint.BindingConfiguration)
                        lBindingConfiguration.ApplyConfiguration(lBinding);
                }
                return new ServiceEndpoint(lContract, lBinding, new EndpointAddress(lEndpoint.Address));
            }

            throw new InvalidOperationException(string.Format("No endpoint for {0} in {1}", lContract.ConfigurationName, pConfigurationPath));
        }
    }
}
