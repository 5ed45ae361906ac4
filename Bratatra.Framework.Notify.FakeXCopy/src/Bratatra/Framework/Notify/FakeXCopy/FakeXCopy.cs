/*
 * Keeps a private balloon notifier and a private message box notifier for each instance, and
 * declares no members that use either.
 */
using Bratatra.Framework.Notify.BalloonNotifier;
using Bratatra.Framework.Notify.MessageBoxNotifier;

namespace Bratatra.Framework.Notify.FakeXCopy
{
    internal class FakeXCopy
    {
        /// <summary>
        /// Both field initializers run on every construction, so each instance owns its own pair of
        /// notifiers.
        /// </summary>
        Bratatra.Framework.Notify.BalloonNotifier.BalloonNotifier _balloonNotifier = new Bratatra.Framework.Notify.BalloonNotifier.BalloonNotifier();
        Bratatra.Framework.Notify.MessageBoxNotifier.MessageBoxNotifier _messageBoxNotifier = new Bratatra.Framework.Notify.MessageBoxNotifier.MessageBoxNotifier();        
    }
}
