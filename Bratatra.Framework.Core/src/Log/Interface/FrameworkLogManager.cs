using System;
using System.Diagnostics;
using System.Reflection;
using Bratatra.Framework.Core.Factory;

namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// Summary of FrameworkLogManager.
    /// </summary>
    internal sealed class FrameworkLogManager : IFrameworkLogInterface, IInternalLogInterface, IDisposable, ILogInterface
    {
        /// <summary>
        /// Lazy gives a single instance created on first use, thread-safely by default.
        /// </summary>
        private static readonly Lazy<FrameworkLogManager> _This = new Lazy<FrameworkLogManager>(() => new FrameworkLogManager());
        public static FrameworkLogManager This { get { return _This.Value; } }

        /// <summary>
        /// Null until InitializeLog runs and again after Dispose; every post checks it and drops
        /// entries while it is null.
        /// </summary>
        private LogAdapter _logAdapter;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameworkLogManager"/> class.
        /// </summary>
        private FrameworkLogManager()
        {
        }


        /// <summary>
        /// Posts the log.
        /// </summary>
        /// <param name="pSource">The p source.</param>
        /// <param name="pBratatraApplication">The p bratatra application.</param>
        /// <param name="pCategory">The p category.</param>
        /// <param name="pLogSeverity">The p log severity.</param>
        /// <param name="pMessageFormat">The format of the message.</param>
        /// <param name="pException">The p exception.</param>
        private void PostLog(object pSource, ApplicationType pBratatraApplication, string pCategory, LogSeverityType pLogSeverity, string pMessageFormat, Exception pException)
        {
            // The source's assembly is recorded, not the source object; a null source gives a null
            // assembly.
            var lLogAdapter = _logAdapter;
            if (lLogAdapter != null)
            {
                lLogAdapter.PostLog(new LogContent( 
                                    pSource == null ? null : pSource.GetType().Assembly,
                                    pBratatraApplication, pCategory, pLogSeverity,
                                    pMessageFormat, pException));
            }
        }

        /// <summary>
        /// Gets the bratatra application.
        /// </summary>
        public ApplicationType BratatraApplication { get; private set; }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        public Version ApplicationVersion { get; private set; }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        /// <param name="pApplication">The p application.</param>
        /// <param name="pVersion">The version of the application.</param>
        public void InitializeLog(ApplicationType pApplication, Version pVersion)
        {
            BratatraApplication = pApplication;
            ApplicationVersion = pVersion;
            // Calling this again replaces the adapter without disposing the previous one.
            _logAdapter = new LogAdapter();            
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Posts after Dispose are silently dropped since the adapter is null.
            if (_logAdapter != null)
                _logAdapter.Dispose();
            _logAdapter = null;
        }


        #region IFrameworkLogInterface Members

        /// <summary>
        /// Posts the log.
        /// </summary>
        /// <param name="pSource">The source of the log.</param>
        /// <param name="pCategory">The category.</param>
        /// <param name="pSeverity">The severity.</param>
        /// <param name="pMessage">The message.</param>
        public void PostLog(object pSource, LogCategoryType pCategory, LogSeverityType pSeverity,
                            string pMessage)
        {
            PostLog(pSource, pCategory, pSeverity, pMessage, null);
        }

        /// <summary>
        /// Posts the framework log.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        /// <param name="pSeverity">The severity.</param>
        /// <param name="pMessage">The message.</param>
        internal void PostLog(LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage)
        {
            // GetCallingAssembly reports the assembly that called this method, so it must stay a
            // direct call from the posting code.
            var lLogAdapter = _logAdapter;
            if (lLogAdapter != null)
            {
                lLogAdapter.PostLog
                    (new LogContent(Assembly.GetCallingAssembly(), ApplicationType.Framework, pCategory.ToString(),
                                    pSeverity, pMessage));
            }
        }

        /// <summary>
        /// Posts the log.
        /// </summary>
        /// <param name="pSource">The source of the log.</param>
        /// <param name="pCategory">The category.</param>
        /// <param name="pSeverity">The severity.</param>
        /// <param name="pMessage">The message.</param>
        /// <param name="pException">The exception.</param>
        public void PostLog(object pSource, LogCategoryType pCategory, LogSeverityType pSeverity,
                            string pMessage, Exception pException)
        {
            // Framework overloads always tag entries as the framework application, whatever
            // InitializeLog set.
            PostLog(pSource, ApplicationType.Framework, pCategory.ToString(),
                    pSeverity, pMessage, pException);
        }

        /// <summary>
        /// Posts the log.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        /// <param name="pSeverity">The severity.</param>
        /// <param name="pMessage">The message.</param>
        /// <param name="pException">The exception.</param>
        internal void PostLog(LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage, Exception pException)
        {
            var lLogAdapter = _logAdapter;
            if (lLogAdapter != null)
            {
                lLogAdapter.PostLog
                    (new LogContent(Assembly.GetCallingAssembly(), ApplicationType.Framework, pCategory.ToString(),
                                    pSeverity, pMessage, pException));
            }
        }

        /// <summary>
        /// Posts the log.
        /// </summary>
        /// <param name="pSource">The source of the log.</param>
        /// <param name="pCategory">The category.</param>
        /// <param name="pLogSeverity">The log severity.</param>
        /// <param name="pMessage">The message.</param>
        public void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage)
        {
            PostLog(pSource, pCategory, pLogSeverity, pMessage, null);
        }

        /// <summary>
        /// Posts the log.
        /// </summary>
        /// <param name="pSource">The source of the log.</param>
        /// <param name="pCategory">The category.</param>
        /// <param name="pLogSeverity">The log severity.</param>
        /// <param name="pMessage">The message.</param>
        /// <param name="pException">The exception.</param>
        public void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
        {
            // String-category overloads tag entries with the application given to InitializeLog.
            PostLog(pSource, BratatraApplication, pCategory, pLogSeverity, pMessage, pException);
        }

        /// <summary>
        /// Views the log file.
        /// </summary>
        public void ViewLogFile()
        {
            string logFileName = _logAdapter == null ? null : _logAdapter.LogFileName;
            // Nothing opens when no adapter exists or it reports no file.
            if (string.IsNullOrEmpty(logFileName))
                return;

            try
            {
                Process.Start("notepad.exe", logFileName);
            }
            catch (Exception pException)
            {
                // Failure to launch the viewer is logged as a warning and not rethrown.
                PostLog(LogCategoryType.Log, LogSeverityType.Warning, "ViewLogFile", pException);
            }
        }

        #endregion
    }
}
