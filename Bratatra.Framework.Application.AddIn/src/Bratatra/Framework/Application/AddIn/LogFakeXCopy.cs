using Bratatra.Framework.Log.FakeXCopy;

namespace Bratatra.Framework.Application.AddIn
{
    /// <summary>
    /// Wraps FakeXCopy so that the copy references are consumed internally so that no external assemblies depend on it.
    /// </summary>
    internal class LogFakeXCopy
    {
        /// <summary>
        /// Creating an instance keeps a real reference to the logging companion assembly, so it is
        /// deployed alongside the add-in.
        /// </summary>
        private FakeXCopy _fakeXCopy = new FakeXCopy();
    }
}
