using System;
using System.Globalization;
using System.Threading;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="Thread"/> class.
    /// </summary>
    public static class ThreadExtension
    {
        /// <summary>
        /// Gets the current culture for UI and data value processing.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            // Reads the culture of whichever thread calls it, not of any thread created here.
            get { return Thread.CurrentThread.CurrentCulture; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thread"/>, starts its in background when calls this method
        /// and logs the action.
        /// </summary>
        /// <param name="pThreadRun">The action to execute.</param>
        /// <param name="pExplanation">The explanation of the thread action.</param>
        public static Thread Initialize(Action pThreadRun, string pExplanation)
        {
            // By default the thread is a background thread, so it does not keep the process alive,
            // and it starts at once.
            return Initialize(pThreadRun, pExplanation, true, true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thread"/>, optionally starts it and logs the action.
        /// </summary>
        /// <param name="pThreadRun">The action to execute.</param>
        /// <param name="pExplanation">The explanation of the thread action.</param>
        /// <param name="pStart">Indicates wether the thread should be or not started.</param>
        public static Thread Initialize(Action pThreadRun, string pExplanation, bool pStart)
        {
            return Initialize(pThreadRun, pExplanation, true, pStart);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thread"/>, optionally starts it and logs the action.
        /// </summary>
        /// <param name="pThreadRun">The action to execute.</param>
        /// <param name="pExplanation">The explanation of the thread action.</param>
        /// <param name="pIsBackground">Indicates wether the thread should be or not setted as a background thread.</param>
        /// <param name="pStart">Indicates wether the thread should be or not started.</param>
        public static Thread Initialize(Action pThreadRun, string pExplanation, bool pIsBackground, bool pStart)
        {
            try
            {
                // A null pThreadRun throws here and is caught below, so the method logs the error
                // and returns null.
                Thread lThread = new Thread(pThreadRun.Invoke);

                // A constructor never returns null, so this check always passes.
                if (lThread != null)
                {
                    lThread.IsBackground = pIsBackground;
                    if (pStart) lThread.Start();
                }

                string lMessage = "The thread has been created";
                lMessage += pExplanation == null ? string.Empty : " for " + pExplanation;
                // The text is added when the thread is a background thread.
                lMessage += !pIsBackground ? string.Empty : ", sets as background";
                lMessage += !pStart ? string.Empty : ", started";
                lMessage += ".";

                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.DebugInfo, lMessage);

                return lThread;
            }
            catch (Exception ex)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, "ThreadExtender.Start", ex);
                // Callers must handle null: any failure, including Start, is logged and swallowed.
                return null;
            }
        }

        /// <summary>
        /// Really starts and sets to background the <see cref="Thread"/> instance that calls this method.
        /// </summary>
        /// <param name="pThread">The thread to start.</param>
        public static bool StartInBackground(this Thread pThread)
        {
            // Only a thread that is still Unstarted may be started; any other state logs a warning
            // and returns false.
            if ((pThread.ThreadState & ThreadState.Unstarted) != ThreadState.Unstarted)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Warning, "The thread has already been started.");
                return false;
            }

            // IsBackground is set before Start.
            pThread.IsBackground = true;
            pThread.Start();

            FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.DebugInfo, "The thread has been started.");

            return true;
        }

        /// <summary>
        /// Aborts the specified <see cref="Thread"/> if it is alive.
        /// </summary>
        /// <param name="pThread">The thread instance to abort.</param>
        /// <returns>true if the thread has been aborted; otherwise, false.</returns>
        public static bool AbortIfAlive(this Thread pThread)
        {
            // Any thread that is not alive, including one never started, is reported as already
            // aborted.
            if (!pThread.IsAlive)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Warning, "The thread has already been aborted.");
                return false;
            }

            // Thread.Abort raises ThreadAbortException on the target thread; the target does not
            // stop at once.
            pThread.Abort();
            FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.DebugInfo, "The thread has been aborted.");
            return true;
        }

        /// <summary>
        /// Aborts the specified <see cref="Thread"/>, disposes it and sets it to null.
        /// </summary>
        /// <param name="pThread">The thread instance to abort and dispose.</param>
        public static void Dispose(ref Thread pThread)
        {
            // The thread is not joined: the caller's reference is cleared while the aborted thread
            // may still be running.
            if (pThread != null) pThread.AbortIfAlive();
            pThread = null;

            FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.DebugInfo, "The thread has been disposed.");
        }
    }
}
