using System;

namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// An interface provided to product developers to access the log.
    /// </summary>
    public interface ILogInterface
    {
        /// <summary>
        /// Posts a standard log message.
        /// </summary>
        /// <param name="pSource">The object that raised the event.</param>
        /// <param name="pCategory">The category of the logging message.</param>
        /// <param name="pLogSeverity">The severity of the logging message.</param>
        /// <param name="pMessage">The text of the logging message.</param>
        void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage);

        /// <summary>
        /// Posts a log message with an attached  exception.
        /// </summary>
        /// <param name="pSource">The object that raised the event.</param>
        /// <param name="pCategory">The category of the logging message.</param>
        /// <param name="pLogSeverity">The severity of the logging message.</param>
        /// <param name="pMessage">The text of the logging message.</param>
        /// <param name="pException">The exception object that generated the event.</param>
        void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException);

        /// <summary>
        /// Show the log control panel, if any.
        /// </summary>
        void ViewLogFile();
    }
}
