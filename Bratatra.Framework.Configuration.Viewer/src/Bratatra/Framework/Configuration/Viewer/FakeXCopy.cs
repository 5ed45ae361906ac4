using Bratatra.Framework.Configuration.UserInterface;

namespace Bratatra.Framework.Configuration.Viewer
{
    /// <summary>
    /// Keeps a real reference to the configuration window's assembly, so it ships with the add-in.
    /// </summary>
    public class FakeXCopy
    {
        private System.Type _configurationViewer = typeof(ConfigurationViewer);
    }
}
