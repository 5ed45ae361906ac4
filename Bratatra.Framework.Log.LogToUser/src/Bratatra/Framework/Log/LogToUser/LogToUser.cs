/*
 * Passes log entries that are allowed to ask the user on to a LogToUserThreaded worker. The worker
 * is created on the first such entry and released on Dispose.
 */
using System;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.Log.LogToUser
{
    sealed class LogToUser : ILogServiceContract, IBratatraServiceContract
    {
        #region Privates
        LogToUserThreaded _logToUserThreaded = null;
        #endregion

        #region Accessors
        public String LogFileName { get { return null; } }
        #endregion

        #region ILogServiceContract
        public void PostLog(LogContent pLogContent)
        {
            if (pLogContent == null || !pLogContent.CanAskUser)
            {
                return;
            }

            // The worker is created lazily, so none exists until the first entry that may be shown
            // to the user.
            if (_logToUserThreaded == null)
            {
                _logToUserThreaded = new LogToUserThreaded();
            }

            _logToUserThreaded.Enqueue(pLogContent);
        }
        #endregion

        #region IDispose

        public void Dispose()
        {
            if (_logToUserThreaded!=null)
                _logToUserThreaded.Dispose();

            // Cleared so that a later PostLog builds a fresh worker instead of reusing the
            // disposed one.
            _logToUserThreaded = null;
        }
        #endregion
    }
}
