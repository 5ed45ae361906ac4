using System;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Conversion of DateTime values to Unix time in seconds.
    /// </summary>
    public static class DateTimeExtension
    {
        /// <summary>
        /// The epoch is built with DateTimeKind.Unspecified; local input is converted to UTC
        /// before it is compared.
        /// </summary>
        private static readonly DateTime UnixBeginTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// Converts a <see cref="DateTime"/> object to a UNIX absolute value.
        /// </summary>
        /// <param name="pDateTime">The <see cref="DateTime"/> object</param>
        /// <returns>The UNIX absolute value</returns>
        public static Int64 ToTime_t(this DateTime pDateTime)
        {
            if (pDateTime.Kind == DateTimeKind.Local) pDateTime = pDateTime.ToUniversalTime();

            // Dates before the epoch are clamped to 0, never negative.
            if (pDateTime < UnixBeginTime) return 0;

            // Convert.ToInt64 rounds half to even, so 1.5 seconds gives 2 and 2.5 gives 2.
            return Convert.ToInt64((pDateTime - UnixBeginTime).TotalSeconds);
        }
    }
}
