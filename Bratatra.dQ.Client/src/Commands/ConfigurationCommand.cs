namespace Bratatra.dQ.Client.Commands
{
    using System.Windows;
    using Bratatra.dQ.Client.Branding;
    using Bratatra.dQ.Client.Extensions;
    using Bratatra.Framework.Configuration.UserInterface;

    /// <summary>
    /// Displays the configuration window of the add-in to Outlook.
    /// </summary>
    internal class ConfigurationCommand : DqCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationCommand"/> class.
        /// </summary>
        public ConfigurationCommand()
        {
            // Enabled in every state so the configuration window stays reachable even when
            // disconnected or signed out.
            this.EnableType = EnableType.All;
            // Adds the Debug and InQTFolder visibility flags to those already set by the base.
            this._visibleType |= VisibleType.Debug | VisibleType.InQTFolder;
            this._icon = Branding.Resources.Logo;
            this._labelText = Properties.Resources.CaptionConfigure;
        }

        /// <summary>
        /// Shows the configuration viewer.
        /// </summary>
        /// <param name="pObject">This parameter is not used.</param>
        protected override void DoExecute(object pObject)
        {
            // Opens the window directly; no server call is made.
            ConfigurationViewer.Show();
        }
    }
}
