using System;

namespace Bratatra.Framework.Email.Parser
{
    /// <summary>
    /// Reads header fields from raw transport headers (RFC 5322).
    /// </summary>
    public static class HeaderFields
    {
        /// <summary>
        /// Returns the unfolded value of the first header of that name, or null when it is absent.
        /// </summary>
        /// <param name="pHeaderName">The header name, compared without case.</param>
        /// <param name="pRawHeaders">The raw headers.</param>
        public static string GetFirst(string pHeaderName, string pRawHeaders)
        {
            if (string.IsNullOrEmpty(pRawHeaders))
                return null;

            // Unfolding: a line break followed by white space continues the previous line.
            string[] lLines = pRawHeaders.Replace("\r\n", "\n").Replace("\n ", " ").Replace("\n\t", " ").Split('\n');
            foreach (string lLine in lLines)
            {
                int lColon = lLine.IndexOf(':');
                if (lColon > 0 && string.Equals(lLine.Substring(0, lColon).Trim(), pHeaderName, StringComparison.OrdinalIgnoreCase))
                    return lLine.Substring(lColon + 1).Trim();
            }
            return null;
        }
    }
}
