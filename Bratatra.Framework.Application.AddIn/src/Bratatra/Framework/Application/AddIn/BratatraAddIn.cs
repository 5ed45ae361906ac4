using System;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Bratatra.Framework.Core;
using Bratatra.Framework.Core.Application;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Application.AddIn
{
    /// <summary>
    /// Base class for all Windows Desktop Front Bratatra Standalone Application AddIns to inherit from
    /// </summary>
    public abstract class BratatraAddIn
    {
        /// <summary>
        /// Current BratatraApplication target type
        /// </summary>
        public ApplicationType BratatraApplication
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Create a Windows Desktop Front Bratatra Standalone Application AddIn
        /// </summary>
        /// <param name="pApplicationType">Bratatra Application Type this AddIn Targets</param>
        public BratatraAddIn(ApplicationType pApplicationType)
        {
            // Set only here, so the target type stays fixed for the add-in's lifetime.
            BratatraApplication = pApplicationType;
        }

        /// <summary>
        /// Called when the Bratatra Application has completed its startup
        /// </summary>
        /// <param name="custom">Output array of parameters to pass to the Bratatra Application</param>
        public virtual void OnStartupComplete(ref Array custom)
        {
            // GetCallingAssembly reports the caller of this method, so a derived add-in that calls
            // base passes its own assembly. Wrapping this line in a helper method would change
            // which assembly is passed.
            CoreApplication.InitializeCore(BratatraApplication, Assembly.GetCallingAssembly());
            Dispatcher.CurrentDispatcher.UnhandledException += HandleUnhandledExceptions;
        }

        /// <summary>
        /// Called when the Bratatra Application is about to shut down
        /// </summary>
        /// <param name="custom">Output array of parameters that were passed by the Bratatra Application</param>
        public virtual void OnBeginShutdown(ref Array custom)
        {
            // Release logging last, so a derived override should do its own logging before calling
            // base.
            Dispatcher.CurrentDispatcher.UnhandledException -= HandleUnhandledExceptions;
            DisposeLog();
        }

        /// <summary>
        /// When called, properly disposes of native Log resources
        /// </summary>
        private static void DisposeLog()
        {
            CoreApplication.DisposeLog();
        }

        /// <summary>
        /// Logs unhandled exceptions to the Framework Log
        /// </summary>
        /// <param name="sender">Windows Dispatcher that raised the unhandled exception</param>
        /// <param name="e">UI exception that was raised</param>
        private void HandleUnhandledExceptions(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Nothing to record without event data, and the exception is left for other handlers.
            if (e == null)
                return;

            FrameworkLogManager.This.PostLog(LogCategoryType.Application, LogSeverityType.Error, "AddIn unhandled exception", e.Exception);

            // Marking the exception handled keeps the dispatcher running instead of ending the
            // host after it is logged.
            e.Handled = true;
        }        
    }
}
