/*
 * Sends each error or debug notice to a list of notifiers built from the flags of the NotifyMode
 * setting. The setting is static, and its setter calls a static delegate that the latest adapter
 * constructed points at its own LoadNotifiers, so changing the setting rebuilds that adapter's
 * list. Notifiers are only created once Initialize supplies a dispatcher, and images set earlier
 * are kept and handed to each new notifier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Threading;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Notify.Interface;

namespace Bratatra.Framework.Core.Notify
{
    /// <summary>
    /// Forwards each notice to every notifier chosen by the NotifyMode flags and rebuilds the
    /// notifier list when that setting changes.
    /// </summary>
    internal class NotifyAdapter
    {
        private List<INotifyInterface> _notifiers = new List<INotifyInterface>();
        private Dispatcher _dispatcher;
        private Image _errorImage;
        private Image _debugImage;
        /// <summary>
        /// Static and single, like LogAdapter's, so the adapter is rebuilt on a setting change.
        /// </summary>
        private static Action SettingNotifyModeChanged;

        #region setting

        [Setting("Bratatra.Framework.Notify.NotifyMode", Comment = "Show notices in a balloon, a message box, or both")]
        private static NotifyFactory.NotifyType SettingNotifyMode
        {
            get { return _settingNotifyMode; }
            set
            {
                // An unchanged value returns here, so assigning the same mode again does not
                // rebuild the notifiers.
                if (_settingNotifyMode == value)
                    return;

                _settingNotifyMode = value;
                if (SettingNotifyModeChanged != null)
                    SettingNotifyModeChanged();
            }
        }

        /// <summary>
        /// Balloon stays the mode until a different value is assigned.
        /// </summary>
        private static NotifyFactory.NotifyType _settingNotifyMode = NotifyFactory.NotifyType.Balloon;

        #endregion

        public NotifyAdapter()
        {
            // Each new adapter overwrites the delegate, so only the adapter constructed last is
            // rebuilt when the setting changes.
            SettingNotifyModeChanged = LoadNotifiers;
        }

        /// <summary>
        /// Keeps the dispatcher and creates the notifiers on it.
        /// </summary>
        public void Initialize(Dispatcher pDispatcher)
        {
            _dispatcher = pDispatcher;
            LoadNotifiers();
        }

        private void LoadNotifiers()
        {
            List<INotifyInterface> lNotifiers = new List<INotifyInterface>();
            // Before Initialize there is no dispatcher, so the list stays empty and Error and
            // Debug reach no notifier.
            if (_dispatcher != null)
            {
                foreach (NotifyFactory.NotifyType lNotifyType in Enum.GetValues(typeof(NotifyFactory.NotifyType)))
                {
                    // Each enum value whose bits are all set in the mode gets a notifier; for
                    // example, a mode of Balloon alone yields only a balloon notifier.
                    if (!SettingNotifyMode.HasFlag(lNotifyType))
                        continue;

                    try
                    {
                        INotifyInterface lNotifier = NotifyFactory.Create(lNotifyType);
                        lNotifier.Initialize(_dispatcher);
                        lNotifier.SetImages(_errorImage, _debugImage);
                        lNotifiers.Add(lNotifier);
                    }
                    catch (Exception exception)
                    {
                        // A notifier that fails to be created or initialized is logged and left
                        // out, and the other notifiers are still built.
                        FrameworkLogManager.This.PostLog(LogCategoryType.Notify, LogSeverityType.Error, string.Format("{0} not properly initialized.", lNotifyType), exception);
                    }
                }
            }
            // The list is built apart and swapped in with one assignment, so Error and Debug loop
            // over either the old list or the finished new one.
            _notifiers = lNotifiers;
        }

        public void Error(string pTitle, string pMessage)
        {
            _notifiers.ForEach(lNotifier => lNotifier.Error(pTitle, pMessage));
        }

        public void Debug(string pTitle, string pMessage)
        {
            _notifiers.ForEach(lNotifier => lNotifier.Debug(pTitle, pMessage));
        }

        public void SetImages(Image pErrorImage, Image pDebugImage)
        {
            _errorImage = pErrorImage;
            _debugImage = pDebugImage;
            // The images are stored first, so notifiers that LoadNotifiers creates later receive
            // them as well.
            _notifiers.ForEach(lNotifier => lNotifier.SetImages(pErrorImage, pDebugImage));
        }
    }
}
