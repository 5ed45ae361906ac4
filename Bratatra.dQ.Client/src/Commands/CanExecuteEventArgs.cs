namespace Bratatra.dQ.Client.Commands
{
    using System;

    /// <summary>
    /// Argument's event for Enabled changed.
    /// </summary>
    internal class CanExecuteEventArgs : EventArgs
    {
        /// <summary>
        /// Can execute
        /// </summary>
        public bool CanExecute { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CanExecuteEventArgs"/> class.
        /// </summary>
        /// <param name="pCanExecute">A value indicating if the action is executable.</param>
        public CanExecuteEventArgs(bool pCanExecute)
        {
            // Set once here; the property has a private setter so the value never changes after
            // construction.
            this.CanExecute = pCanExecute;
        }
    }
}
