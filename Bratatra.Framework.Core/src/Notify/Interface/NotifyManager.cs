namespace Bratatra.Framework.Core.Notify.Interface
{
    /// <summary>
    /// A static forwarder to FrameworkNotifyManager; the private constructor means no instance is
    /// ever created.
    /// </summary>
    public sealed class NotifyManager
    {
        public static INotifyInterface This
        {
            get { return FrameworkNotifyManager.This; }
        }

        private NotifyManager()
        {
        }
    }
}
