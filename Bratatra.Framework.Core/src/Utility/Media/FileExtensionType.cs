using System;

namespace Bratatra.Framework.Core.Utility.Media
{
    /// <summary>
    /// A bitwise flag enumeration of common file extension types.
    /// </summary>
    [Flags]
    public enum FileExtensionType
    {
        /// <summary>
        /// Each type is a separate bit so types can be combined, for example jpg | gif = 0x81. Null
        /// (0) means none is set.
        /// </summary>
        Null = 0x00000000,
        jpg = 0x00000001,
        bmp = 0x00000002,
        avi = 0x00000004,
        mpg = 0x00000008,
        wmv = 0x00000010,
        wav = 0x00000020,
        mp3 = 0x00000040,
        gif = 0x00000080
    }
}
