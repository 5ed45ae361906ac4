namespace Bratatra.dQ.Client.Commands
{
    using Microsoft.Office.Core;
    using Bratatra.dQ.Client.Authentication;
    using Bratatra.dQ.Client.UI;
    using Bratatra.dQ.DataContracts;

    /// <summary>
    /// Used for Microsoft Office commands.
    /// </summary>
    internal class MsoCommand : CommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MsoCommand"/> class.
        /// </summary>
        /// <param name="pCommandId">An office command ID.</param>
        /// <param name="pMailSelection">The command type.</param>
        public MsoCommand(string pCommandId, MailSelection pMailSelection)
        {
            this.Id = pCommandId;

            // Built from a selection: the Office command is shown and enabled only when the
            // selected mail is not Modus mail.
            this._enabled = this._visible = !pMailSelection.IsModusMail;            // visible and enabled is set from MailSelection -> not Modus Mail
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsoCommand"/> class.
        /// </summary>
        /// <param name="pCommandId">An office command ID.</param>
        /// <param name="pEnableType">Enable type of command.</param>
        public MsoCommand(string pCommandId, EnableType pEnableType = EnableType.OutAnyQTFolder)
        {
            this.Id = pCommandId;

            // This overload leaves visibility to the enable type rather than to a selection.
            this.EnableType = pEnableType;
        }

        /// <summary>
        /// Gets the command Id.
        /// </summary>
        /// <value>
        /// The command identifier.
        /// </value>
        public string Id { get; private set; }

        /// <summary>
        /// Execute logic of command.
        /// </summary>
        /// <param name="pObject">Not used.</param>
        public override void Execute(object pObject)
        {
        }
    }
}
