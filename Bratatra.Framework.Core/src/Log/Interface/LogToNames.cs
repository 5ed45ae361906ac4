/*
 * Holds a file-name format; string.Format with "X" yields Bratatra.Framework.Log.X.dll.
 */
using System.Reflection;

namespace Bratatra.Framework.Core.Log.Interface
{
    [Obfuscation(Exclude = true)]
    internal static class LogToNames
    {
        public const string LogToDll = "Bratatra.Framework.Log.{0}.dll";
    }
}
