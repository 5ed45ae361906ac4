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
        private readonly string _configurationPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientChannelFactory{T}"/> class.
        /// </summary>
        /// <param name="pConfigurationPath">The full path of the WCF configuration file.</param>
        public ClientChannelFactory(string pConfigurationPath)
            : base(typeof(T))
        {
            _configurationPath = pConfigurationPath;
            InitializeEndpoint((string)null, null);
        }

        protected override ServiceEndpoint CreateDescription()
        {
            ServiceEndpoint lServiceEndpoint = base.CreateDescription();
            System.Configuration.Configuration lConfiguration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = _configurationPath }, ConfigurationUserLevel.None);
            ServiceModelSectionGroup lServiceModel = ServiceModelSectionGroup.GetSectionGroup(lConfiguration);

            foreach (ChannelEndpointElement lEndpoint in lServiceModel.Client.Endpoints)
            {
                if (lEndpoint.Contract != lServiceEndpoint.Contract.ConfigurationName)
                    continue;

                BindingCollectionElement lBindings = lServiceModel.Bindings[lEndpoint.Binding];
                Binding lBinding = (Binding)Activator.CreateInstance(lBindings.BindingType);
                foreach (IBindingConfigurationElement lBindingConfiguration in lBindings.ConfiguredBindings)
                {
                    if (lBindingConfiguration.Name == lEndpoint.BindingConfiguration)
                        lBindingConfiguration.ApplyConfiguration(lBinding);
                }
                lServiceEndpoint.Binding = lBinding;
                lServiceEndpoint.Address = new EndpointAddress(lEndpoint.Address);
                return lServiceEndpoint;
            }

            throw new InvalidOperationException(string.Format("No endpoint for {0} in {1}", lServiceEndpoint.Contract.ConfigurationName, _configurationPath));
        }
    }
}
