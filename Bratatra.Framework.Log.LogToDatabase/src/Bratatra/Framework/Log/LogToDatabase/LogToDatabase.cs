/*
 * Implements the log and service contracts as a sink that discards each posted entry, while
 * LogFileName stays null.
 */
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.WCF;
namespace Bratatra.Framework.Log.LogToDatabase
{
    internal sealed class LogToDatabase : ILogServiceContract, IBratatraServiceContract
    {
        public string LogFileName { get; }
        public void PostLog(LogContent pLogContent)
        { }
        public void Dispose()
        { }
    }
}
