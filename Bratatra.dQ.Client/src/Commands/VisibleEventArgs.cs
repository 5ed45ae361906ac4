using System;

namespace Bratatra.dQ.Client.Commands
{
    /// <summary>
    /// Contains information about the visibility change of a client element.
    /// </summary>
    class VisibleEventArgs : EventArgs
    {
        /// <summary>
        /// Gets whether or not the subject is visible.
        /// </summary>
        public bool Visible { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisibleEventArgs" /> class.
        /// </summary>
        /// <param name="pVisible">if set to <see langword="true" />, the subject is visible.</param>
        public VisibleEventArgs(bool pVisible)
        {
            // Set once here; the private setter keeps the value fixed for the life of the event
            // arguments.
            Visible = pVisible;
        }
    }
}
