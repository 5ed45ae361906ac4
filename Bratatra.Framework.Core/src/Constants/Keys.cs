namespace Bratatra.Framework.Core.Constants
{
    /// <summary>
    /// Shared keys and format strings.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// Format strings.
        /// </summary>
        public static class String
        {
            /// <summary>
            /// The first format argument.
            /// </summary>
            public const string StringFormatZero = "{0}";

            /// <summary>
            /// The second format argument.
            /// </summary>
            public const string StringFormatOne = "{1}";
        }
    }
}
