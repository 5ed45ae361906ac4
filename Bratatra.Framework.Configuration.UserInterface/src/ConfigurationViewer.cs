namespace Bratatra.Framework.Configuration.UserInterface
{
    /// <summary>
    /// Opens the configuration window.
    /// </summary>
    public static class ConfigurationViewer
    {
        /// <summary>
        /// Shows the configuration window of every loaded setting until it is closed.
        /// </summary>
        public static void Show()
        {
            using (SettingsForm lSettingsForm = new SettingsForm())
                lSettingsForm.ShowDialog();
        }
    }
}
