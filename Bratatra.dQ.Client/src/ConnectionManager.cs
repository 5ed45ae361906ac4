/*
 * Keeps one shared connection state and reacts when it changes. A real change of Connected first
 * shows an error if the state became false while the active explorer shows a quarantine folder. It
 * then queues the ConnectedChanged event on the client dispatcher, so handlers run later rather
 * than inside the setter.
 */
using System;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Notify.Interface;
using Bratatra.dQ.Client.Extensions;

namespace Bratatra.dQ.Client
{
    internal class ConnectionManager : IDisposable
    {
        public delegate void ConnectionManagerDelegate( ConnectionManager pConnectionManager );

        public event ConnectionManagerDelegate ConnectedChanged;

        /// <summary>
        /// Lazy creates the single instance on the first read of This.
        /// </summary>
        private static readonly Lazy<ConnectionManager> _this = new Lazy<ConnectionManager>( () => new ConnectionManager() );
        /// <summary>
        /// Null until first set, so a first assignment of false counts as a change and can notify.
        /// </summary>
        private bool? _connected;

        /// <summary>
        /// Disable the use of the default constructor
        /// </summary>
        private ConnectionManager()
        {
        }

        public static ConnectionManager This
        {
            get{ return _this.Value;}
        }

        /// <summary>
        /// Notify an error when the connection is lost while a quarantine folder is displayed.
        /// </summary>
        internal bool? Connected
        {
            get { return _connected; }
            set
            {
                // Setting the same value again is ignored, so a repeated report of one state
                // raises no second error or event.
                if(_connected == value)
                    return;

                _connected = value;
                HandleConnectedChanged();
            }
        }

        private void HandleConnectedChanged()
        {
            try
            {
                if ( _connected == false && ClientManager.This.Application.ActiveExplorer().CurrentFolder.IsQuarantineFolder() )
                {
                    NotifyManager.This.Error( ClientManager.This.ResolveResourceText( Properties.Resources.ErrorConnection ), ClientManager.This.ResolveResourceText( Properties.Resources.ErrorQuarantineUnavailable ) );
                }
            }
            catch ( Exception vException )
            {
               // A failure while reading the explorer or folder is only logged, so the event below
               // is still queued.
               LogManager.This.PostError( LogCategoryType.Folder, "Cannot notify the connection error", vException );
            }

            // BeginInvoke returns at once. Handlers get the manager itself and must read
            // Connected, which may have changed again by the time they run.
            ClientManager.This.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action( () =>
            {
                if ( ConnectedChanged != null )
                {
                    ConnectedChanged( this );
                }
            }) );
        }

        public void Dispose()
        {
            // Writes the field directly and skips the setter, so disposing raises no error and no
            // event.
            _connected = false;
        }
    }
}
