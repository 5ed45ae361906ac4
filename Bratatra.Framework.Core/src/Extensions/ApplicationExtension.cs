using System;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Application extension class.
    /// </summary>
    public static class ApplicationExtension
    {
        /// <summary>
        /// Gets a value indicating whether this instance is64 bits.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is64 bits; otherwise, <c>false</c>.
        /// </returns>
        public static bool Is64Bits()
        {
            // An 8-byte pointer means a 64-bit process. A 32-bit process on 64-bit Windows still
            // reports false.
            return IntPtr.Size == 8;
        }

        /// <summary>
        /// Gets the type of the platform.
        /// </summary>
        /// <value>The type of the platform.</value>
        public static PlatformType PlatformType
        {
            get
            {
                // PlatformType reflects the running process, not the operating system.
                if (!Is64Bits())
                {
                    return PlatformType.x86;
                }
                return PlatformType.x64;
            }
        }
    }
}
