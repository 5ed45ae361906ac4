using Bratatra.Framework.Core.Delegates;
using System;
using System.ServiceModel;

namespace Bratatra.Framework.Core.Public.WCF.ClientBase
{
    /// <summary>
    /// Class providing base functionality for a WCF client channel object. This allows
    /// simple connection and creation of service client channels with configurable
    /// settings (timeout, binding, etc.)
    /// </summary>
    /// <typeparam name="ClientClass">
    /// WCF service client object type that is to be connected to and utilized.
    /// </typeparam>
    public class BratatraClientBase<ClientClass>
    {
        #region Members

        /// <summary>
        /// Handler for perfoming actions when a fault exception has been thrown
        /// within the actions of sendRequest. See BratatraClientBase.OnFaultException
        /// </summary>
        public ExceptionHandler OnFaultException;

        /// <summary>
        /// Handler for perfoming actions when a link exception has been thrown
        /// within the actions of sendRequest. See BratatraClientBase.OnLinkException
        /// </summary>
        public ExceptionHandler OnLinkException;

        /// <summary>
        /// Handler for perfoming actions when any exception has been thrown
        /// within the actions of sendRequest. See BratatraClientBase.OnAnyException
        /// </summary>
        public ExceptionHandler OnAnyException;

        /// <summary>
        /// Generic handler for a successful service request call.
        /// </summary>
        public event NoParamDelegate SuccessfulConnection
        {
            add { _successfulConnection += value; }
            remove { _successfulConnection -= value; }
        }

        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check even when no
        /// subscriber is attached.
        /// </summary>
        private NoParamDelegate _successfulConnection = delegate { };

        private readonly string _configurationPath;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new BratatraClientBase.
        /// </summary>
        /// <param name="pConfigurationPath">
        /// Name/path of the default configuration to use while connecting to a WCF service object.
        /// Connection to an external WCF service using this BratatraClient, such as through
        /// the sendRequest method, shall by default use settings specified in this settings
        /// file; such as the name, timeout, and model name of the desired WCF object.
        /// </param>
        public BratatraClientBase(string pConfigurationPath)
        {
            if (string.IsNullOrWhiteSpace(pConfigurationPath))
            {
                // Whitespace-only paths are rejected here as well, with the same exception type as
                // null.
                throw new ArgumentNullException();
            }

            _configurationPath = pConfigurationPath;
            // Successful is false until the first call completes, so a client that has never sent
            // reads as failed.
            resetFailureDescriptionStates();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True if the last WCF service object method call was successful;
        /// has the value False if it was unsuccesful. See sendRequest and
        /// LastReceivedException.
        /// </summary>
        public bool Successful { get; private set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// This property receives assignment of the last exception object thrown
        /// by the client channel while attempting a service object method call. See
        /// sendRequest and Successful property.
        /// </summary>
        private Exception LastReceivedException { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Establish a connection with a WCF service object and call one of
        /// its methods autonomously. (The client channel connection is established
        /// and brought down within the execution of the method.)
        /// </summary>
        /// <typeparam name="ReturnType">
        /// The specific type of object that is to be returned from the call
        /// to an external WCF service object.
        /// </typeparam>
        /// <param name="performRemoteCallWithClientFunc">
        /// Function to be called on the client channel connected to the
        /// external WCF service object. The function that is passed in must
        /// return an object of the same type as specified in the ReturnType
        /// argument.
        /// </param>
        /// <returns>
        /// The object returned from the call to an external WCF service object.
        /// Its return type is the same as the specified ReturnType. If it is
        /// called upon to return an object that should logically have no value
        /// (null), or it's substance is unknown due to a failure in establishing
        /// a connection or an error within the service itself, it will return
        /// the default value of the ReturnType type. See the Successful property
        /// and BratatraClientBase.LastReceivedException for details upon determining
        /// the reason in the failure of a service call.
        /// </returns>
        public ReturnType sendRequest<ReturnType>(Func<ClientClass, ReturnType> performRemoteCallWithClientFunc)
        {
            ReturnType returnObject = default(ReturnType);

            if (performRemoteCallWithClientFunc == null)
            {
                // A null function is reported through Successful and the return value instead of
                // an exception.
                updateFailureDescriptionStates(false, new BratatraClientBaseInvalidArgumentsException());
                return returnObject;
            }

            // Each call builds its own factory from the configuration path, so no channel state
            // carries over between calls.
            ClientChannelFactory<ClientClass> channelFactory = new ClientChannelFactory<ClientClass>(_configurationPath);
            try
            {
                try
                {
                    ClientClass client = channelFactory.CreateChannel();
                    // Reset before the remote call, so an exception thrown inside it leaves
                    // Successful false.
                    resetFailureDescriptionStates();
                    returnObject = performRemoteCallWithClientFunc(client);
                    // Success handlers run before Close. If a handler or Close throws, the call
                    // counts as failed, but the value already returned by the remote call is still
                    // returned.
                    _successfulConnection();
                    channelFactory.Close();
                    // Successful becomes true only once the call, the handlers and Close have all
                    // finished without an exception.
                    updateFailureDescriptionStates(true, null);
                }
                catch (Exception exception)
                {
                    updateFailureDescriptionStates(false, exception);
                    // The state is updated first so handlers can read Successful. An exception
                    // thrown by a handler still passes through the finally block and then
                    // propagates to the caller.
                    callExceptionHandler(exception);
                }
            }
            finally
            {
                // Runs on every path, including after a normal Close, so the factory is never left
                // open.
                channelFactory.Abort();
            }

            return returnObject;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Call a handler for the type of exception specified by its argument.
        /// </summary>
        /// <param name="pException">
        /// The exception raised while attempting to call a service method
        /// on an external WCF service object.
        /// </param>
        private void callExceptionHandler(Exception pException)
        {
            // FaultException derives from CommunicationException, so it must be tested before the
            // link case. Without a fault handler, a fault falls through to OnLinkException.
            if (pException is FaultException && OnFaultException != null)
            {
                OnFaultException(pException);
                return;
            }

            if ((pException is CommunicationException || pException is TimeoutException) && OnLinkException != null)
            {
                OnLinkException(pException);
                return;
            }

            // Catches every other exception, and also any kind whose specific handler is unset. At
            // most one handler runs per failure.
            if (OnAnyException != null)
            {
                OnAnyException(pException);
            }
        }

        /// <summary>
        /// Update the state of the BratatraClientBase with the result of the
        /// call to the external WCF service object.
        /// </summary>
        /// <param name="pIsSuccessful">
        /// The state of success of the call to the external WCF service object.
        /// </param>
        /// <param name="pException">
        /// The exception raised while attempting to call a service method
        /// on an external WCF service object.
        /// </param>
        private void updateFailureDescriptionStates(bool pIsSuccessful, Exception pException)
        {
            Successful = pIsSuccessful;
            LastReceivedException = pException;
        }

        /// <summary>
        /// Reset the update description states to their default values.
        /// </summary>
        private void resetFailureDescriptionStates()
        {
            updateFailureDescriptionStates(false, null);
        }

        #endregion

        #region Public Types
        /// <summary>
        /// A delegate for handling exceptions thrown by a client channel
        /// while attempting a service method call; as encapsulated in the
        /// BratatraClientBase.sendRequest method.
        /// </summary>
        /// <param name="ex">
        /// The exception raised while attempting to call a service method
        /// on an external WCF service object.
        /// </param>
        public delegate void ExceptionHandler(Exception ex);
        #endregion
    }
}
