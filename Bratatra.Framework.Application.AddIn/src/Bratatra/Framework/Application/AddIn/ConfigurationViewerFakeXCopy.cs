using Bratatra.Framework.Configuration.Viewer;

namespace Bratatra.Framework.Application.AddIn
{
    /// <summary>
    /// Wraps FakeXCopy so that the copy references are consumed internally so that no external assemblies depend on it.
    /// </summary>
    internal class ConfigurationViewerFakeXCopy
    {
        /// <summary>
        /// Creating an instance keeps a real reference to the configuration viewer assembly, so it
        /// ships with the add-in.
        /// </summary>
        private FakeXCopy _fakeXCopy = new FakeXCopy();
    }
}
