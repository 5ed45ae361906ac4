namespace Bratatra.dQ.Client.Commands
{
    using Microsoft.Office.Interop.Outlook;
    using System.Reflection;
    using Bratatra.dQ.Client.Synchronization;

    /// <summary>
    /// Removes all entries from a quarantine user's account with a single command.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class EmptyQuarantineCommand : ModusCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyQuarantineCommand"/> class.
        /// </summary>
        public EmptyQuarantineCommand()
        {
            // set the icon and label
            this._icon = CommandImages.Empty;
            // The label comes from resources so it follows the UI language.
            this._labelText = Properties.Resources.CaptionEmpty;

            // commands must be visible when we move to the quarantine and that the quarantine folder is not empty
            this.EnableType |= EnableType.InQTFolder | EnableType.QTFolderNotEmpty;

            this._visibleType |= VisibleType.InQTFolder;
        }

        /// <summary>
        /// Executes the specified p client.
        /// </summary>
        /// <param name="pClient">The client.</param>
        /// <returns>
        /// A ServerResponse.
        /// </returns>
        protected override DataContracts.ServerResponse OnExec(ModusQuarantine.IModusQuarantine pClient)
        {
            // The work is delegated to the synchronization manager; Success is returned without a
            // server response of its own.
            SynchronizationManager.This.EmptyQuarantine();
            return DataContracts.ServerResponse.Success;
        }
    }
}
