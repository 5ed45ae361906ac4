/*
 * Owns one host's WCF channel factory and the channel created from it, and rebuilds them when
 * either one faults. Update creates the factory for the lowercased host and then a channel,
 * recording success in WasConnectedLastTry. Close tears down the channel before the factory. Fault
 * handlers subscribed to both objects rebuild under _faultLock and then call the owner's callback,
 * so the owner can pick up the new channel. The owning proxy also sets WasConnectedLastTry around
 * each call it makes.
 */
using System;
using System.ServiceModel;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.WCF;
using Bratatra.Framework.WCF.Extensions;

namespace Bratatra.Framework.WCF.Proxy
{
    public class BratatraProxyInfo<TServiceContract>
        where TServiceContract : IBratatraServiceContract
    {
        // ATTRIBUTE(S):
        // -------------

        private static Object __lock = new Object();
        /// <summary>
        /// Starts true, so a proxy reads as connected until an update or a call says otherwise.
        /// </summary>
        private Boolean __wasConnectedLastTry = true;
        private String _configurationFilePath;
        /// <summary>
        /// Held by the fault handlers, so that a channel and its factory faulting together are
        /// rebuilt one after the other.
        /// </summary>
        private readonly Object _faultLock = new Object();
        private Action<BratatraProxyInfo<TServiceContract>> _onProxyFaulted;

        // ACCESSOR(S):
        // ------------

        internal TServiceContract ServiceInstance
        {
            get;
            private set;
        }

        internal BratatraChannelFactory<TServiceContract> ChannelFactory
        {
            get;
            private set;
        }

        /// <summary>
        /// Taken from the factory rather than from the argument, and kept after Close, so fault
        /// handling can rebuild for the same host.
        /// </summary>
        public String Host
        {
            get;
            private set;
        }

        /// <summary>
        /// Guarded by a static lock that is shared by every instance with the same contract type;
        /// the owning proxy writes it around each invoke.
        /// </summary>
        public Boolean WasConnectedLastTry
        {
            get
            {
                lock (__lock)
                {
                    return __wasConnectedLastTry;
                }
            }

            internal set
            {
                lock (__lock)
                {
                    __wasConnectedLastTry = value;
                }
            }
        }

        /// <summary>
        /// Null when there is no channel or the channel isn't a communication object. It is used to
        /// subscribe to and unsubscribe from the channel's Faulted event.
        /// </summary>
        private ICommunicationObject ComunicationObject
        {
            get
            {
                if (ServiceInstance != null)
                {
                    return ServiceInstance as ICommunicationObject;
                }

                return null;
            }
        }

        private IDisposable DisposableServiceInstance
        {
            get
            {
                if (ServiceInstance != null)
                {
                    return ServiceInstance as IDisposable;
                }

                return null;
            }
        }

        // METHOD(S): Constructor
        // ----------------------

        internal BratatraProxyInfo(String pConfigurationFilePath, Action<BratatraProxyInfo<TServiceContract>> pOnProxyFaulted)
        {
            _configurationFilePath = pConfigurationFilePath;
            _onProxyFaulted = pOnProxyFaulted;
        }

        // METHOD(S): Internal Inspect
        // ---------------------------

        internal void Update(String pHost)
        {
            // Initialize the channel factory.

            if (!UpdateChannelFactory(pHost))
            {
                // A failed factory step leaves no half-built state: Close clears the channel and
                // the factory and marks the host as disconnected.
                Close();
                return;
            }

            // Initialize the service instance.

            WasConnectedLastTry = UpdateServiceInstance();
        }

        /// <summary>
        /// Throws ArgumentException for a null host. Example: host "Srv01" is passed to the factory
        /// as "srv01". On success, HandleChannelFactoryFaulted is subscribed, and
        /// CloseChannelFactory removes it again.
        /// </summary>
        private Boolean UpdateChannelFactory(String pHost)
        {
            if (pHost == null)
            {
                throw new ArgumentException("Null host.");
            }

            string lHost = pHost.ToLower();

            ChannelFactory = new BratatraChannelFactory<TServiceContract>(_configurationFilePath, lHost);
            if (ChannelFactory == null)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                    string.Format("WCF proxy channel factory '{0}' couldnot be initialized.", lHost));
                return false;
            }

            Host = ChannelFactory.Host;

            ChannelFactory.Faulted += HandleChannelFactoryFaulted;

            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.DebugInfo,
                string.Format("WCF proxy channel factory '{0}' initialized.", Host));

            return true;
        }

        /// <summary>
        /// Returns false, with ServiceInstance left at default, when there is no factory or the
        /// factory gives no channel. On success the channel's Faulted event is hooked, so a broken
        /// channel gets rebuilt.
        /// </summary>
        private Boolean UpdateServiceInstance()
        {
            ServiceInstance = ChannelFactory == null ? default(TServiceContract) : ChannelFactory.CreateChannel();
            if (ServiceInstance == null)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Error,
                    "WCF proxy service instance could not be initialized.");
                return false;
            }

            if (ComunicationObject != null)
            {
                ComunicationObject.Faulted += HandleServiceInstanceFaulted;
            }

            return true;
        }

        // METHOD(S): Internal Actions
        // ---------------------------

        internal void Close()
        {
            // CloseServiceInstance always returns true, so the factory is closed every time, and
            // only after its channel.
            if (CloseServiceInstance())
            {
                CloseChannelFactory();
            }

            WasConnectedLastTry = false;
        }

        /// <summary>
        /// Unhooking Faulted before closing keeps a fault from the discarded channel from reaching
        /// HandleServiceInstanceFaulted and rebuilding a channel again.
        /// </summary>
        private Boolean CloseServiceInstance()
        {
            // Dispose the communication object.

            if (ComunicationObject != null)
            {
                ComunicationObject.Faulted -= HandleServiceInstanceFaulted;
                ComunicationObject.CloseConnection();
            }

            // Dispose the object.

            if (DisposableServiceInstance != null)
            {
                DisposableServiceInstance.Dispose();
            }

            ServiceInstance = default(TServiceContract);

            return true;
        }

        /// <summary>
        /// Unhooks the factory's Faulted event before closing, for the same reason as the channel,
        /// then disposes the factory and clears the reference.
        /// </summary>
        private void CloseChannelFactory()
        {
            // Dispose the communication object.

            if (ChannelFactory != null)
            {
                ChannelFactory.Faulted -= HandleChannelFactoryFaulted;
                ChannelFactory.CloseConnection();

                if (ChannelFactory != null)
                {
                    ((IDisposable)ChannelFactory).Dispose();
                }
            }

            ChannelFactory = null;
        }

        // METHOD(S): Private
        // ------------------

        private void HandleChannelFactoryFaulted(object sender, EventArgs e)
        {
            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Warning,
                string.Format("WCF proxy channel factory '{0}' faulted.", Host));

            // Under _faultLock, a full Close and Update rebuild both the factory and the channel
            // for the kept Host before the owner is told. A channel fault arriving meanwhile waits
            // for this to finish.
            lock (_faultLock)
            {
                // Close connection.

                Close();

                // Update both channel and service.

                Update(Host);

                // Call back the proxy.

                OnProxyFaulted();
            }
        }

        private void HandleServiceInstanceFaulted(object sender, EventArgs e)
        {
            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Warning,
                string.Format("WCF proxy service instance '{0}' faulted.", Host));
            
            // Only the channel is replaced, on the existing factory. If the factory is gone,
            // UpdateServiceInstance logs and leaves no channel, and the owner is still called
            // back.
            lock (_faultLock)
            {
                // Close connection.

                CloseServiceInstance();

                // Update the service.

                UpdateServiceInstance();

                // Call back the proxy.

                OnProxyFaulted();
            }
        }

        private void OnProxyFaulted()
        {
            if (_onProxyFaulted != null)
            {
                _onProxyFaulted(this);
            }
        }
    }
}
