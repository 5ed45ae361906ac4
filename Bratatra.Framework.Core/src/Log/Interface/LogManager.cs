/*
 * Exposes the framework log manager as an ILogInterface through the static This property, and each
 * instance method forwards its call unchanged to This. The constructor is private, so only code
 * inside this class can create an instance.
 */
using System;

namespace Bratatra.Framework.Core.Log.Interface
{
    public sealed class LogManager : ILogInterface
    {
        public static ILogInterface This
        {
            get { return FrameworkLogManager.This; }
        }

        private LogManager()
        {
        }

        public void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage)
        {
            This.PostLog(pSource, pCategory, pLogSeverity, pMessage);
        }

        public void PostLog(object pSource, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
        {
            This.PostLog(pSource, pCategory, pLogSeverity, pMessage, pException);
        }

        public void ViewLogFile()
        {
            This.ViewLogFile();
        }
    }
}
