/*
 * Shows log entries to the user in message boxes, taking them from a queue that Enqueue fills and
 * AskUserRun drains. Enqueue adds an entry and signals an AutoResetEvent; the loop handles queued
 * entries one at a time and waits on the event only when the queue is empty. Debug entries get
 * dialogs for fatal errors and errors, while release entries get a dialog only for fatal errors. A
 * fatal error dialog can end the process.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Utility.Collections;

namespace Bratatra.Framework.Log.LogToUser
{
    class LogToUserThreaded
    {
        #region Constants
        const int MaxQueueSize = 20;
        #endregion

        #region __logContentQueue
        SafeQueue<LogContent> __logContentQueue;
        SafeQueue<LogContent> LogContentQueue
        {
            get
            {
                if (__logContentQueue == null)
                {
                    __logContentQueue = new SafeQueue<LogContent>(MaxQueueSize);
                }
                return __logContentQueue;
            }
        }
        #endregion

        #region Privates
        AutoResetEvent _logEvent = new AutoResetEvent(false);
        Thread _thread;
        /// <summary>
        /// Starts true and only becomes false when the user clicks OK in a debug Error dialog;
        /// after that, debug Error entries are skipped.
        /// </summary>
        bool _showErrorsEnabled = true;
        #endregion 

        #region Constructors
        public LogToUserThreaded()
        {
            // Passes AskUserRun as the work loop, named after the LogToUser log type.
            _thread = ThreadExtension.Initialize(AskUserRun, LogToFactory.LogToType.LogToUser.ToString());
        }
        #endregion

        #region Methods 
        public void Enqueue(LogContent pLogContent)
        {
            LogContentQueue.Enqueue(pLogContent);
            // If the loop is not waiting yet, the event stays signaled, so its next WaitOne
            // returns at once and the new entry is not missed.
            _logEvent.Set();
        }

        public void Dispose()
        {
            ThreadExtension.Dispose(ref _thread);
        }
        #endregion 

        #region Privates

        void AskUserRun()
        {
            while (true)
            {
                // Drains every queued entry before blocking, because one Set can cover several
                // Enqueue calls, and waiting after each entry could leave items sitting in the
                // queue.
                if (LogContentQueue.Count > 0)
                {
                    LogContent lLogContent = LogContentQueue.Dequeue();

                    if (lLogContent.IsDebug)
                    {
                        AskUserInDebugMode(lLogContent);
                    }
                    else
                    {
                        AskUserInReleaseMode(lLogContent);
                    }

                }
                else
                {
                    _logEvent.WaitOne();
                }
            }
        }

        void AskUserInDebugMode(LogContent pContent)
        {
            String text = String.Empty;
            text += "Error from " + pContent.ProcessName + "\n\n";
            text += (String.IsNullOrEmpty(pContent.Message) ? "Unknown error" : pContent.Message) + "\n\n";
            text += String.IsNullOrEmpty(pContent.ExceptionMessage) ? String.Empty : pContent.ExceptionMessage + "\n\n";

            // Severities other than FatalError and Error show nothing in debug mode.
            switch (pContent.Severity)
            {
                case LogSeverityType.FatalError:
                    text += "Do you want to exit the application?";
                    if (MessageBox.Show(text, pContent.AssemblyName + " Fatal Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand) == DialogResult.OK)
                    {
                        ExitApplication();
                    }
                    break;


                case LogSeverityType.Error:
                    if (!_showErrorsEnabled)
                    {
                        return;
                    }
                    text += "Do you want to disable future error messages?";
                    if (MessageBox.Show(text, pContent.AssemblyName + " Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        _showErrorsEnabled = false;
                    }
                    break;

                default:
                    break;
            }
        }
        void AskUserInReleaseMode(LogContent pContent)
        {
            // In release mode, every non-fatal entry is dropped without a dialog.
            if(pContent.Severity != LogSeverityType.FatalError)
            {
                return;
            }

            String text = String.Empty;
            text += (String.IsNullOrEmpty(pContent.Message) ? "Unknown error" : pContent.Message) + "\n\n";
            text += "Press OK to close the application. Please contact customer support.";

            MessageBox.Show(text, pContent.AssemblyName + " Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            // Runs once the OK-only dialog closes, so a release fatal error always ends the
            // process.
            ExitApplication();
        }

        void ExitApplication()
        {
                Application.Exit();
                // Application.Exit only asks message loops to close; Environment.Exit then ends
                // the process with exit code 0 regardless.
                Environment.Exit(0);            
        }
        #endregion
    }
}
