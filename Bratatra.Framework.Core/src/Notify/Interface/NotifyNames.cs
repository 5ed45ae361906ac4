/*
 * Holds a file-name format; string.Format with "X" yields Bratatra.Framework.Notify.XNotifier.dll.
 */
using System.Reflection;

namespace Bratatra.Framework.Core.Notify.Interface
{
    [Obfuscation(Exclude = true)]
    internal static class NotifyNames
    {
        public const string NotifyDll = "Bratatra.Framework.Notify.{0}Notifier.dll";
    }
}
