namespace Bratatra.dQ.Client.Commands
{
    using Microsoft.Office.Core;

    /// <summary>
    /// Base class for the Microsoft Office strongly typed commands.
    /// </summary>
    internal class OfficeCommand : CommandBase
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int IdNumber
        {
            get { return this.Control.Id; }
        }

        /// <summary>
        /// Gets the CommandBar control.
        /// </summary>
        /// <value>
        /// The control.
        /// </value>
        public CommandBarButton Control { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OfficeCommand"/> class.
        /// </summary>
        /// <param name="pControl">The control.</param>
        /// <param name="pEnableType">Type of the enable.</param>
        public OfficeCommand(CommandBarButton pControl, EnableType pEnableType = Commands.EnableType.OutAnyQTFolder)
        {
            // The control is assigned first because the EnableType setter and the UI init below
            // write to this.Control.
            this.Control = pControl;
            this.EnableType = pEnableType;

            // init UI
            this.Control.Enabled = Enabled;
            this.Control.Visible = Visible;
        }

        /// <summary>
        /// Executes the specified p object.
        /// </summary>
        /// <param name="pObject">This parameter it not used.</param>
        public override void Execute(object pObject) { }

        /// <summary>
        /// Called when enabled changed.
        /// </summary>
        protected override void OnEnabledChanged()
        {
            // Keeps the Office button in step with the command state whenever the base raises an
            // enabled change.
            this.Control.Enabled = Enabled;
        }

        /// <summary>
        /// Called when visible changed.
        /// </summary>
        protected override void OnVisibleChanged()
        {
            // Mirrors the visible state onto the Office button on every change.
            this.Control.Visible = Visible;
        }
    }
}
