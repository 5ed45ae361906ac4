using Bratatra.Framework.Notify.FakeXCopy;

namespace Bratatra.Framework.Application.AddIn
{
    /// <summary>
    /// Wraps FakeXCopy so that the copy references are consumed internally so that no external assemblies depend on it.
    /// </summary>
    internal class NotifyFakeXCopy
    {
        /// <summary>
        /// Creating an instance keeps a real reference to the notify companion assembly, so it
        /// ships with the add-in.
        /// </summary>
        private FakeXCopy _fakeXCopy = new FakeXCopy();
    }
}
