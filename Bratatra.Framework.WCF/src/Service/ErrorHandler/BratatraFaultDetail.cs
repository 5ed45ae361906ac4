/*
 * Data contract for the detail of faults sent to WCF clients. It carries the calling and entry
 * assembly names, plus either a reduced copy of an exception or the action of a message. Convert
 * wraps a new detail in a FaultException<BratatraFaultDetail>, and Throw raises that fault.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Bratatra.Framework.WCF.Service.ErrorHandler
{
    /// <summary>
    /// Sent to the client as the fault detail; the Exception member carries only the exception's
    /// type name and message, not its stack trace or inner exceptions.
    /// </summary>
    [DataContract()]
    public class BratatraFaultDetail
    {
        [DataMember()]
        public string AssemblyName
        {
            get;
            private set;
        }

        [DataMember()]
        public string ExecutingAssembly
        {
            get;
            private set;
        }

        [DataMember()]
        public Exception Exception
        {
            get;
            private set;
        }

        [DataMember()]
        public string MessageAction
        {
            get;
            private set;
        }

        /// <summary>
        /// Example: an InvalidOperationException with message "x" becomes a plain Exception whose
        /// message is "System.InvalidOperationException: x".
        /// </summary>
        public BratatraFaultDetail(Exception pException)
        {
            InitializeAssemblies();
            // The member is declared as Exception, and the serializer knows no derived type.
            Exception = pException == null ? null : new Exception(pException.GetType().FullName + ": " + pException.Message);
        }

        /// <summary>
        /// A null message or header collection leaves MessageAction null; in this form Exception
        /// stays null.
        /// </summary>
        public BratatraFaultDetail(Message pMessage)
        {
            InitializeAssemblies();
            MessageAction = pMessage == null || pMessage.Headers == null ? null : pMessage.Headers.Action;
        }

        /// <summary>
        /// GetCallingAssembly gives the assembly of the method that called InitializeAssemblies,
        /// here this class's constructor. GetEntryAssembly can be null when the process was not
        /// started from a managed executable, and the checks cover that case.
        /// </summary>
        private void InitializeAssemblies()
        {
            AssemblyName = Assembly.GetCallingAssembly() == null ? null : Assembly.GetCallingAssembly().FullName;
            ExecutingAssembly = Assembly.GetEntryAssembly() == null ? null : Assembly.GetEntryAssembly().FullName;
        }

        public static FaultException<BratatraFaultDetail> Convert(Exception pException)
        {
            // The exception's message also becomes the fault reason, so the exception must not be
            // null.
            return new FaultException<BratatraFaultDetail>(new BratatraFaultDetail(pException), new FaultReason(pException.Message));
        }

        public static FaultException<BratatraFaultDetail> Convert(Message pMessage)
        {
            // No fault reason is supplied for a message-based fault.
            return new FaultException<BratatraFaultDetail>(new BratatraFaultDetail(pMessage), default(FaultReason));
        }
        
        public static void Throw(Exception pException)
        {
            // Never returns normally; the converted fault is always thrown.
            throw Convert(pException);
        }
        
        public static void Throw(Message pMessage)
        {
            throw Convert(pMessage);
        }
    }
}
