/*
 * Queues error and debug notifications onto a WPF Dispatcher so that an adapter shows them on that
 * dispatcher's thread. One lazily created instance owns the adapter. Initialize must be called
 * with the dispatcher before Error or Debug, which otherwise throw. SetImages goes straight to the
 * adapter without the dispatcher.
 */
using System;
using System.Drawing;
using System.Windows.Threading;
using Bratatra.Framework.Core.Notify.Interface;

namespace Bratatra.Framework.Core.Notify
{
    internal sealed class FrameworkNotifyManager : INotifyInterface
    {
        /// <summary>
        /// Matches the adapter's Error and Debug signatures so that BeginInvoke can pass the title
        /// and message as its arguments.
        /// </summary>
        private delegate void NotificationDelegate(String pTitle, String pMessage);

        private readonly NotifyAdapter _notifyAdapter;
        /// <summary>
        /// Null until Initialize runs, and Error and Debug check it first.
        /// </summary>
        private Dispatcher _dispatcher;

        public static FrameworkNotifyManager This { get { return __this.Value; } }
        /// <summary>
        /// Lazy builds the instance on the first read of This and, by default, does so
        /// thread-safely.
        /// </summary>
        static readonly Lazy<FrameworkNotifyManager> __this = new Lazy<FrameworkNotifyManager>(() => new FrameworkNotifyManager());

        private FrameworkNotifyManager()
        {
            this._notifyAdapter = new NotifyAdapter();
        }

        public void Initialize(Dispatcher pDispatcher)
        {
            this._dispatcher = pDispatcher;
            // The adapter gets the same dispatcher this class posts to.
            this._notifyAdapter.Initialize(pDispatcher);
        }

        /// <summary>
        /// Show Error Notification
        /// </summary>
        /// <param name="pTitle">Notification title</param>
        /// <param name="pMessage">Notification message</param>
        public void Error(String pTitle, String pMessage)
        {
            if (this._dispatcher == null) { throw new Exception("Dispatcher not initialized"); }

            if (this._notifyAdapter != null)
            {
                // BeginInvoke posts the call at Normal priority and returns without waiting, so
                // adapter exceptions surface on the dispatcher thread, not to this caller.
                this._dispatcher.BeginInvoke(DispatcherPriority.Normal, new NotificationDelegate(this._notifyAdapter.Error), pTitle, pMessage);
            }
        }

        /// <summary>
        /// Show Debug Notification
        /// </summary>
        /// <param name="pTitle">Notification title</param>
        /// <param name="pMessage">Notification message</param>
        public void Debug(String pTitle, String pMessage)
        {
            if (this._dispatcher == null) { throw new Exception("Dispatcher not initialized"); }

            if (this._notifyAdapter != null)
            {
                this._dispatcher.BeginInvoke(DispatcherPriority.Normal, new NotificationDelegate(this._notifyAdapter.Debug), pTitle, pMessage);
            }
        }

        /// <summary>
        /// Set Notifications Images
        /// </summary>
        /// <param name="pErrorImage">Error Notification Image</param>
        /// <param name="pDebugImage">Debug Notification Image</param>
        public void SetImages(Image pErrorImage, Image pDebugImage)
        {
            if (this._notifyAdapter != null)
            {
                // Runs on the calling thread, unlike Error and Debug.
                this._notifyAdapter.SetImages(pErrorImage, pDebugImage);
            }
        }
    }
}
