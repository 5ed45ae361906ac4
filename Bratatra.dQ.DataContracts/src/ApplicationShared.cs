namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Contains members that are use by both client and server.
    /// </summary>
    public static class ApplicationShared
    {
        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        /// <param name="pVersion">The version of the application, as it is found in the registry.</param>
        /// <returns>A value indicating the version of the application.</returns>
        public static VersionType GetVersion(string pVersion)
        {
            // Only the major version prefix is compared, so any minor or build suffix maps to the
            // same type; a null argument throws, and an unmatched prefix yields Unknown.
            if (pVersion.StartsWith("11.0"))
                return VersionType.Outlook2003;
            else if (pVersion.StartsWith("12.0"))
                return VersionType.Outlook2007;
            else if (pVersion.StartsWith("14.0"))
                return VersionType.Outlook2010;
            else if (pVersion.StartsWith("15.0"))
				return VersionType.Outlook2013;
            else if (pVersion.StartsWith("16.0"))
				return VersionType.Outlook2016;
			else
                return VersionType.Unknown;
        }
    }

	public static class InventoryShared
	{
		/// <summary>
		/// Approximation method to find 64 bits version of Outlook.
		/// </summary>
		public static bool Is64BitsVersion(string pVersion)
		{
			// The check is a plain substring search, so it only recognises strings produced by
			// Set64BitsVersion or containing the same marker text.
			return pVersion.Contains(Append64Bits);
		}

		/// <summary>
		/// Approximation method to help interpret version numbers in DIL compared to the registry.
		/// </summary>
		public static string Set64BitsVersion(string pVersion)
		{
			// For example "15.0" becomes "15.0 (64 bits)", which Is64BitsVersion then reports as
			// 64-bit.
			return string.Format("{0} {1}", pVersion, Append64Bits);
		}
		/// <summary>
		/// This field is public and mutable, so changing it at run time makes earlier formatted
		/// strings stop matching.
		/// </summary>
		public static string Append64Bits = @"(64 bits)";
	}
}
