using System;
using System.Reflection;
using Bratatra.Framework.Core.Factory;
using Bratatra.Framework.Core.Notify.Interface;

namespace Bratatra.Framework.Core.Notify
{
    internal static class NotifyFactory
    {
        [Obfuscation(Exclude = true), Flags]
        public enum NotifyType
        {
            MessageBox = 1,
            Balloon = 2
        }

        /// <summary>
        /// Create new NotifyInterface each call
        /// </summary>
        /// <param name="pNotifyType">Type of notify to use</param>
        /// <returns>INotifyInterface</returns>
        public static INotifyInterface Create(NotifyType pNotifyType)
        {
            // The enum name becomes part of the library file name, e.g. Balloon gives
            // "Bratatra.Framework.Notify.BalloonNotifier.dll".
            String pAssemblyName = string.Format("Bratatra.Framework.Notify.{0}Notifier.dll", pNotifyType.ToString());

            switch (pNotifyType)
            {
                case NotifyType.MessageBox:
                case NotifyType.Balloon:
                    return ClassFactory<INotifyInterface>.Create(pAssemblyName);
                // Combined flag values such as 3 land here, because only single kinds map to a
                // library.
                default:
                    throw new NotSupportedException("Unknown notify method: " + pNotifyType);
            }
        }
    }
}
