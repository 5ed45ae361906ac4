using System;

namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// An interface which is used by internal Framework processes to access the log object.
    /// </summary>
    internal interface IFrameworkLogInterface : IInternalLogInterface, IDisposable
    {
        /// <summary>
        /// Posts a standard log message.
        /// </summary>
        /// <param name="pSource">The object that raised the event.</param>
        /// <param name="pCategory">The category of the logging message.</param>
        /// <param name="pSeverity">The severity of the logging message.</param>
        /// <param name="pMessage">The text of the logging message.</param>
        void PostLog(object pSource, LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage);
        /// <summary>
        /// Posts a log message with an attached  exception.
        /// </summary>
        /// <param name="pSource">The object that raised the event.</param>
        /// <param name="pCategory">The category of the logging message.</param>
        /// <param name="pSeverity">The severity of the logging message.</param>
        /// <param name="pMessage">The text of the logging message.</param>
        /// <param name="pException">The exception object that generated the event.</param>
        void PostLog(object pSource, LogCategoryType pCategory, LogSeverityType pSeverity, string pMessage, Exception pException);


    }
}
