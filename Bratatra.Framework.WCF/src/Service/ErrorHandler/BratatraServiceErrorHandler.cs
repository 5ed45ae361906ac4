/*
 * Service-side error handling that logs each error and sends the client a fault whose detail is a
 * BratatraFaultDetail. A service behavior adds one shared handler to every channel dispatcher of
 * the host, and a behavior extension element lets configuration name that behavior. WCF calls
 * HandleError and ProvideFault on the handler. HandleException, inherited from ExceptionHandler,
 * converts an exception into the same fault type and throws it.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.WCF.Service.ErrorHandler
{
    /// <summary>
    /// Logs each error and turns it into a BratatraFaultDetail fault for the client.
    /// </summary>
    class BratatraServiceErrorHandler : ExceptionHandler, IErrorHandler
    {
        /// <summary>
        /// Rather than reporting the exception as handled, it rethrows it as a
        /// FaultException&lt;BratatraFaultDetail&gt;, so control leaves through that throw.
        /// </summary>
        public override bool HandleException(Exception pException)
        {
            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.DebugInfo,
                "BratatraServiceErrorHandler.HandleException : " + pException.Message);

            BratatraFaultDetail.Throw(pException);

            return true;
        }

        /// <summary>
        /// Returning true tells WCF the error has been dealt with, so it does not abort the session
        /// or instance context because of it.
        /// </summary>
        public bool HandleError(Exception pError)
        {

            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.DebugInfo,
                "BratatraServiceErrorHandler.HandleError : " + pError.Message);

            return true;
        }

        /// <summary>
        /// Replaces whatever fault WCF prepared. The error is converted, and the fault's
        /// MessageFault and Action become the body and action of a new message in the channel's
        /// message version.
        /// </summary>
        public void ProvideFault(Exception pError, MessageVersion pVersion, ref Message pFault)
        {
            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.DebugInfo,
                "BratatraServiceErrorHandler.ProvideFault: " + pError.Message);

            FaultException<BratatraFaultDetail> lFaultExceptionDetail = BratatraFaultDetail.Convert(pError);
            MessageFault lMessageFault = null;
            string lFaultAction = null;
            if (lFaultExceptionDetail != null)
            {
                lMessageFault = lFaultExceptionDetail.CreateMessageFault();
                lFaultAction = lFaultExceptionDetail.Action;
            }

            pFault = Message.CreateMessage(pVersion, lMessageFault, lFaultAction);
        }
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    class BratatraServiceErrorHandlerServiceBehavior : IServiceBehavior
    {
        public void AddBindingParameters(ServiceDescription pServiceDescription, ServiceHostBase pServiceHostBase,
            System.Collections.ObjectModel.Collection<ServiceEndpoint> pEndpoints, BindingParameterCollection pBindingParameters)
        {
        }

        /// <summary>
        /// Runs when the host opens. A null host or a null dispatcher collection leaves error
        /// handling unchanged, and null dispatchers or handler lists are skipped.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription pServiceDescription, ServiceHostBase pServiceHostBase)
        {
            if (pServiceHostBase == null ||
                pServiceHostBase.ChannelDispatchers == null)
            {
                return;
            }

            // Install the custom error handler.

            BratatraServiceErrorHandler lServiceErrorHandler = new BratatraServiceErrorHandler();

            foreach (ChannelDispatcher lChannelDispatcher in pServiceHostBase.ChannelDispatchers)
            {
                if (lChannelDispatcher != null &&
                    lChannelDispatcher.ErrorHandlers != null)
                {
                    lChannelDispatcher.ErrorHandlers.Add(lServiceErrorHandler);
                }
            }
        }

        public void Validate(ServiceDescription pServiceDescription, ServiceHostBase pServiceHostBase)
        {
        }
    }

    [global::System.Reflection.Obfuscation(Exclude = true)]
    class BratatraServiceErrorHandlerBehaviorExtension : BehaviorExtensionElement
    {
        /// <summary>
        /// Tells the configuration system which behavior type this element stands for;
        /// CreateBehavior builds a new instance each time it is asked.
        /// </summary>
        public override Type BehaviorType
        {
            get { return typeof(BratatraServiceErrorHandlerServiceBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new BratatraServiceErrorHandlerServiceBehavior();
        }
    }
}
