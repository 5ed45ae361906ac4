/*
 * Hosts a WCF service whose contract derives from IBratatraServiceContract, and exposes a resolved
 * service instance. When WCF calls ApplyConfiguration, the description's name is set to the
 * service type's namespace and all namespaces are fixed. If a file named after that name plus
 * .dll.config exists, its endpoints and behaviors are loaded from it; otherwise WCF's default
 * configuration is used. After the base constructor finishes, the unknown-message and faulted
 * handlers are attached and ServiceInstance is resolved. A static utility class holds default host
 * state values.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

using Bratatra.Framework.Core.WCF;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log;
using Bratatra.Framework.Core.Log.Interface;

using Bratatra.Framework.WCF.Service.ErrorHandler;
using Bratatra.Framework.WCF.Extensions;

namespace Bratatra.Framework.WCF.Service
{
	public abstract class BratatraServiceHost<TServiceContract> : ServiceHost, IBratatraServiceHost<TServiceContract>
	
		where TServiceContract : class, IBratatraServiceContract

	{
		#region Properties and Attributes

		/// <summary>
		/// Set as the service description's namespace; contracts get
		/// BratatraWcfUtility.ContractNamespace instead.
		/// </summary>
		private const string ServiceNamespace = "http://framework.example";

		/// <summary>
		/// Set during construction; stays null when neither a singleton nor a single public static
		/// property supplies it.
		/// </summary>
		public TServiceContract ServiceInstance { get; private set; }
		
		/// <summary>
		/// Null while Description is not built, and the setter then does nothing; after
		/// ApplyConfiguration it holds the service type's namespace, which also names the
		/// configuration file.
		/// </summary>
		private string ServiceName
		{
			get => Description != null ? Description.Name : null;
			set
			{
				if (Description != null)
				{
					Description.Name = value;
				}
			}
		}

		private string ServiceConfigurationName
		{
			// WCF's default is the service type's full name; Mono leaves the name empty.
			get => Description == null ? null : string.IsNullOrEmpty(Description.ConfigurationName) ? ServiceType?.FullName : Description.ConfigurationName;
		}

		private Type ServiceType
		{
			get => Description != null ? Description.ServiceType : null;
		}

		/// <summary>
		/// Looks beside the assembly holding this class; e.g. with that assembly in /app and
		/// ServiceName My.Orders, the path is /app/My.Orders.dll.config.
		/// </summary>
		private string ConfigurationFilePath
		{
			get
			{
				var executingAssemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
				var directoryName = System.IO.Path.GetDirectoryName(executingAssemblyLocation);
				var fileName = ServiceName + ".dll.config";
				var configurationFilePath = directoryName.Combine(fileName);
				return configurationFilePath;
			}
		}

		/// <summary>
		/// Decides in ApplyConfiguration whether the per-service file or WCF's default
		/// configuration is applied.
		/// </summary>
		private bool ExistsConfigurationFile
		{
			get
			{
				var filePath = ConfigurationFilePath;
				var existsFile = !string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath);
				return existsFile;
			}
		}
		
		/// <summary>
		/// Kept so LoadServiceElement can read the parser's ServiceModelSectionGroup.
		/// </summary>
		private AppConfigParser _appConfigParser;

		private ServiceElement _serviceElement;

		#endregion

		#region Constructors

		/// <summary>
		/// WCF's base constructor builds the description and calls ApplyConfiguration before
		/// Initialize, so ServiceType is already available there.
		/// </summary>
		public BratatraServiceHost(Type pType, params Uri[] pBaseAddresses)

			: base(pType, pBaseAddresses)

		{
			Initialize();
		}

		public BratatraServiceHost(TServiceContract pSingletonInstance, params Uri[] pBaseAddresses)

			: base(pSingletonInstance, pBaseAddresses)

		{
			Initialize();
		}

		#endregion

		#region Others

		private void Initialize()
		{
			AttachEvents();
			SetServiceInstance();
		}

		private void AttachEvents()
		{
			UnknownMessageReceived += HandleUnknownMessageReceived;
			Faulted += HandleServiceHostFaulted;
		}

		/// <summary>
		/// A singleton is cast to the contract, giving null if it does not implement it. Otherwise,
		/// for an interface contract, the service type must implement it and be a sealed class.
		/// Non-interface contracts without a singleton leave ServiceInstance null.
		/// </summary>
		private void SetServiceInstance()
		{
			ServiceInstance = null;
			
			if (SingletonInstance != null)
			{
				ServiceInstance = SingletonInstance as TServiceContract;
			}
			else if (ServiceType != null)
			{
				if (typeof(TServiceContract).IsInterface)
				{
					var tServiceType = ServiceType;
					var tServiceContractFullName = typeof(TServiceContract).FullName;

					var tServiceTypeHasInterface = tServiceType.GetInterface(tServiceContractFullName) != null;
					if (!tServiceTypeHasInterface)
					{
						var exceptionMessage = string.Format("The service type has to implement the interface: {0}.", tServiceContractFullName);
						throw new ArgumentException(exceptionMessage);
					}
					if (tServiceType.IsClass && tServiceType.IsSealed)
					{
						const System.Reflection.BindingFlags bindingFlags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static;
						var tServiceTypeProperties = tServiceType.GetProperties(bindingFlags);
						// No property, or two or more, leaves ServiceInstance null without an
						// error; a sealed class with only a static Instance property yields that
						// property's value.
						if (tServiceTypeProperties != null && tServiceTypeProperties.Length == 1)
						{
							var tServiceTypeProperty = tServiceTypeProperties[0];
							if (tServiceTypeProperty != null)
							{
								ServiceInstance = tServiceTypeProperty.GetValuePublicStatic<TServiceContract>();
							}
						}
					}
					else
					{
						var exceptionMessage = "The service type has to be a selaed class.";
						throw new ArgumentException(exceptionMessage);
					}
				}
			}
		}

		/// <summary>
		/// When the file exists, base.ApplyConfiguration is skipped, so the application's own
		/// configuration is not applied to this service as well.
		/// </summary>
		protected override void ApplyConfiguration()
		{
			// Must run first, because ConfigurationFilePath is built from the ServiceName set
			// here.
			SetServiceDescription();
			if (!ExistsConfigurationFile)
			{
				base.ApplyConfiguration();
				return;
			}
			LoadConfigurationFile();
		}

		private void SetServiceDescription()
		{
			SetServiceName();
			SetServiceNamespace();
		}

		private void SetServiceName()
		{
			if (ServiceType != null)
			{
				// E.g. service type My.Orders.OrderService gets the name My.Orders.
				ServiceName = ServiceType.Namespace;
			}
		}

		private void SetServiceNamespace()
		{
			if (Description != null)
			{
				Description.Namespace = ServiceNamespace;
			}
			// The same contract namespace as the proxies' channel factory sets.
			foreach (var lContractDescription in ImplementedContracts.Values)
			{
				lContractDescription.Namespace = BratatraWcfUtility.ContractNamespace;
			}
		}

		private void LoadConfigurationFile()
		{
			_appConfigParser = new AppConfigParser(ConfigurationFilePath);
			if (_appConfigParser == null)
			{
				return;
			}
			// Looked up by configuration name before parsing; a missing element throws, which
			// stops the host from being set up.
			_serviceElement = _appConfigParser.GetServiceServiceElement(ServiceConfigurationName);
			if (_serviceElement == null)
			{
				var exceptionMessage = "No service exists with this description configuration name: " + ServiceConfigurationName;
				throw new Exception(exceptionMessage);
			}
			// Parsed before LoadServiceElement reads this parser's ServiceModelSectionGroup.
			_appConfigParser.Parse();
			LoadServiceElement(_serviceElement);
		}

		/// <summary>
		/// Adds the element's endpoints and its behavior configuration from the file's own sections;
		/// Mono's LoadConfigurationSection looks them up in the application configuration instead.
		/// </summary>
		private void LoadServiceElement(ServiceElement pServiceElement)
		{
			var lServiceModelSectionGroup = _appConfigParser.ServiceModelSectionGroup;
			// Each endpoint gets a new binding of the configured binding type. The named binding
			// configuration is applied when one matches; otherwise the binding keeps its defaults.
			foreach (ServiceEndpointElement lEndpointElement in pServiceElement.Endpoints)
			{
				var lBindingCollectionElement = lServiceModelSectionGroup.Bindings[lEndpointElement.Binding];
				var lBinding = (Binding)Activator.CreateInstance(lBindingCollectionElement.BindingType);
				lBindingCollectionElement.ConfiguredBindings.FirstOrDefault(lElement => lElement.Name == lEndpointElement.BindingConfiguration)?.ApplyConfiguration(lBinding);
				AddServiceEndpoint(lEndpointElement.Contract, lBinding, lEndpointElement.Address);
			}

			// Without a behavior configuration of the matching name, the description keeps only
			// the behaviors it already had.
			var lServiceBehaviorElement = lServiceModelSectionGroup.Behaviors.ServiceBehaviors.Cast<ServiceBehaviorElement>().FirstOrDefault(lElement => lElement.Name == pServiceElement.BehaviorConfiguration);
			if (lServiceBehaviorElement == null)
			{
				return;
			}
			foreach (BehaviorExtensionElement lBehaviorExtensionElement in lServiceBehaviorElement)
			{
				// CreateBehavior is not public on BehaviorExtensionElement, so it is invoked
				// through reflection and its result is cast to IServiceBehavior.
				Description.Behaviors.Add((IServiceBehavior)lBehaviorExtensionElement.GetType().InvokeMember("CreateBehavior", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod, null, lBehaviorExtensionElement, null));
			}
		}

		private void HandleUnknownMessageReceived(object pSender, UnknownMessageReceivedEventArgs pEventArgs)
		{
			// Passes the unmatched message to BratatraFaultDetail.Throw.
			BratatraFaultDetail.Throw(pEventArgs.Message);
		}

		private void HandleServiceHostFaulted(object pSender, EventArgs pEventArgs)
		{
			// Only logs a fatal WCF entry; the faulted host is not recovered here.
			FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.FatalError, "HandleServiceHostFaulted");
		}

		public void Open()
		{
			this.OpenConnection();
		}

		public void Close()
		{
			this.CloseConnection();
		}

		/// <summary>
		/// Disposing only closes the host through CloseConnection.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
		#endregion
	}

    /// <summary>
    /// Defaults describe a host that is not opened, is closed, and is in the Closed state.
    /// </summary>
    public static class BratatraServiceHostUtility
    {
        internal static Type BratatraErrorHandlerBehaviorExtensionType => typeof(BratatraServiceErrorHandlerBehaviorExtension);

        public static readonly bool DefaultServiceHostOpened = false;
        
        public static readonly bool DefaultServiceHostClosed = true;
        
        public static readonly CommunicationState DefaultCommunicationState = CommunicationState.Closed;
    }
}
