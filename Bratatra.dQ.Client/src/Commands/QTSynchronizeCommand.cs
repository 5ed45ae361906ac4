namespace Bratatra.dQ.Client.Commands
{
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.dQ.Client.Synchronization;
    using Bratatra.dQ.Client.UI;

    /// <summary>
    /// When user logs in syncronize with server to become emails fromuser's quarantine account.
    /// </summary>
    internal class QTSynchronizeCommand : DqCommandBase
    {
        /// <summary>
        /// Gets a value indicating whether [is previous folder qt].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is previous folder qt]; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreviousFolderQT { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QTSynchronizeCommand"/> class.
        /// </summary>
        public QTSynchronizeCommand()
        {
            this.EnableType |= EnableType.Authenticated;
            this.TriggerType |= TriggerType.FolderChanged | TriggerType.AuthenticatedChanged;
        }

        /// <summary>
        /// Checks if QTSynchronizeCommand can be executed.
        /// </summary>
        /// <param name="pObject">Used to checked if the explorer's folder is a quarantine folder.</param>
        protected override void DoExecute(object pObject)
        {
            // A sync runs when leaving a quarantine folder, so changes made there are sent before
            // the flag is cleared.
            if (this.IsPreviousFolderQT)
            {
                SynchronizationManager.This.Synchronize();

                this.IsPreviousFolderQT = false;
            }

            // Any folder change to a non-quarantine folder stops here after that leave-sync.
            if (pObject is DqExplorer && !((DqExplorer)pObject).OlExplorer.CurrentFolder.IsQuarantineFolder())
            {
                return;
            }

            // Records that the quarantine folder is current so the next folder change syncs again.
            if (pObject is DqExplorer && ((DqExplorer)pObject).OlExplorer.CurrentFolder.IsQuarantineFolder())
            {
                this.IsPreviousFolderQT = true;
            }

            // Reached for the quarantine folder and for any non-explorer trigger such as
            // authentication changes.
            SynchronizationManager.This.Synchronize();
        }
    }
}
