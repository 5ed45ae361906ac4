/*
 * A log sink that writes each non-null entry to its own LogFile and reports that file's name; its
 * Dispose releases nothing.
 */
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.Core.Log.LogToFile
{
    internal sealed class LogToFile : ILogServiceContract, IBratatraServiceContract
    {
        private LogFile _logFile = new LogFile();

        #region ILogContractImplemenation

        public string LogFileName
        {
            get { return _logFile == null ? null : _logFile.FileName; }
        }

        public void PostLog(LogContent pLogContent)
        {
            // Null entries are dropped and never reach LogFile.
            if (pLogContent != null)
                _logFile.WriteLogContent(pLogContent);
        }

        public void Dispose()
        { }

        #endregion  
    }
}
