/*
 * Wraps opening, closing and aborting of WCF communication objects so that each outcome is posted
 * to the framework log manager under the WCF log category. Open failures are logged as errors and
 * rethrown. Close falls back to abort on every failure path: communication and timeout failures
 * end as warnings, and any other exception is logged as an error and rethrown. Abort logs its own
 * failures and does not rethrow them, so the close handlers that call it add no second exception.
 * Open also replaces the static WCF asynchronous exception handler, which is state shared by every
 * caller in the application domain.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.WCF.Service.ErrorHandler;

namespace Bratatra.Framework.WCF.Extensions
{
    /// <summary>
    /// Open, close and abort helpers that log each outcome under the Communication category.
    /// </summary>
    internal static class ICommunicationObjectExtension
    {
        #region Connection

        public static void OpenConnection(this ICommunicationObject pCommunicationObject)
        {
            if (pCommunicationObject == null)
            {
                throw new ArgumentException("Null communication object.");
            }

            // Only objects still in Created state are opened; already opened or faulted objects
            // are skipped without logging.
            if (pCommunicationObject.State != CommunicationState.Created)
            {
                return;
            }

            // The type name is taken before the try block so that the catch handler can still name
            // the object in its log entry.
            var lCommunicationObjectTypeName = GetCommunicationObjectTypeName(pCommunicationObject);

            try
            {
                // The asynchronous exception handler is replaced with a new instance on every
                // open.
                InitializeExceptionHandler();

                pCommunicationObject.Open();

                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Info, string.Format("The connection of '{0}' has been successfully opened.", lCommunicationObjectTypeName));
            }
            catch (Exception pException)
            {
                PostErrorWarningLog(LogSeverityType.Error, lCommunicationObjectTypeName, "open", pException);
                // A failed open is only logged and rethrown. The object is not aborted here, so
                // cleanup is left to the caller, for example through CloseConnection.
                throw;
            }
        }

        public static void CloseConnection(this ICommunicationObject pCommunicationObject)
        {
            if (pCommunicationObject == null)
            {
                throw new ArgumentException("Null communication object.");
            }

            var lCommunicationObjectTypeName = GetCommunicationObjectTypeName(pCommunicationObject);

            try
            {
                // A faulted object cannot close cleanly, so it is aborted instead.
                if (pCommunicationObject.State != CommunicationState.Faulted)
                {
                    pCommunicationObject.Close();
                }
                else
                {
                    // AbortConnection posts its own success entry, so closing a faulted object
                    // logs both an aborted message and the closed message below.
                    pCommunicationObject.AbortConnection();
                }

                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Info, string.Format("The connection of '{0}' has been successfully closed.", lCommunicationObjectTypeName));
            }
            catch (CommunicationException pCommunicationException)
            {
                PostErrorWarningLog(LogSeverityType.Warning, lCommunicationObjectTypeName, "close", pCommunicationException);
                // Communication and timeout failures are not rethrown after the abort, so the
                // caller sees a normal return.
                pCommunicationObject.AbortConnection();
            }
            catch (TimeoutException pTimeoutException)
            {
                PostErrorWarningLog(LogSeverityType.Warning, lCommunicationObjectTypeName, "close", pTimeoutException);
                pCommunicationObject.AbortConnection();
            }
            catch (Exception pException)
            {
                PostErrorWarningLog(LogSeverityType.Error, lCommunicationObjectTypeName, "close", pException);
                pCommunicationObject.AbortConnection();
                // Any other exception is rethrown after the abort, so the object is torn down
                // either way.
                throw;
            }
        }

        private static void AbortConnection(this ICommunicationObject pCommunicationObject)
        {
            if (pCommunicationObject == null)
            {
                throw new ArgumentException("Null communication object.");
            }

            var lCommunicationObjectTypeName = GetCommunicationObjectTypeName(pCommunicationObject);

            try
            {
                // An exception from Abort is caught and logged as an error, so this method returns
                // normally after a failed abort.
                pCommunicationObject.Abort();

                FrameworkLogManager.This.PostLog(LogCategoryType.WCF, LogSeverityType.Info, string.Format("The connection of '{0}' has been successfully aborted.", lCommunicationObjectTypeName));
            }
            catch (Exception pException)
            {
                PostErrorWarningLog(LogSeverityType.Error, lCommunicationObjectTypeName, "abort", pException);
            }
        }

        private static string GetCommunicationObjectTypeName(ICommunicationObject pCommunicationObject)
        {
            // Only the short runtime type name is used, so a generic type appears with its arity
            // suffix, for example "ChannelFactory`1".
            return pCommunicationObject == null ? string.Empty : pCommunicationObject.GetType().Name;
        }

        private static void PostErrorWarningLog(LogSeverityType pLogSeverity, string pCommunicationObjectTypeName, string pVerb, Exception pException)
        {
            // With the verb "abort" and the type name "ServiceHost", this posts "Unable to abort
            // the connection for ServiceHost." together with the exception.
            FrameworkLogManager.This.PostLog(LogCategoryType.WCF, pLogSeverity, string.Format("Unable to {0} the connection for {1}.", pVerb, pCommunicationObjectTypeName), pException);
        }

        private static void InitializeExceptionHandler()
        {
            // AsynchronousThreadExceptionHandler is a static setting in WCF, so each assignment
            // applies to the whole application domain and not only to the object being opened.
            ExceptionHandler.AsynchronousThreadExceptionHandler = new Service.ErrorHandler.BratatraServiceErrorHandler();
        }
        #endregion
    }
}
