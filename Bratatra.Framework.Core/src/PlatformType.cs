/*
 * Lists two platform values, x86 (0) and x64 (1).
 */
using System.Reflection;

namespace Bratatra.Framework.Core
{
    [Obfuscation(Exclude=true)]
    public enum PlatformType
    {
        x86,
        x64
    }
}
