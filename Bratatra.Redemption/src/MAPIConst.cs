namespace Bratatra.Redemption
{
    /// <summary>
    /// The DASL names of the MAPI properties the add-in reads and writes.
    /// </summary>
    public static class MAPIConst
    {
        private const string PublicStrings = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";

        /// <summary>The "Probability" user property.</summary>
        public const string PropertyConfidenceLevelName = PublicStrings + "Probability";

        /// <summary>The "Type" user property.</summary>
        public const string PropertySpamTypeName = PublicStrings + "Type";

        /// <summary>The "ModusId" user property.</summary>
        public const string AddPropertyModusIdName = PublicStrings + "ModusId";

        /// <summary>PR_SEARCH_KEY.</summary>
        public const string TagNameSearchKey = "http://schemas.microsoft.com/mapi/proptag/0x300B0102";

        /// <summary>PR_TRANSPORT_MESSAGE_HEADERS.</summary>
        public const string TagNameHeaders = "http://schemas.microsoft.com/mapi/proptag/0x007D001E";

        /// <summary>PR_ICON_INDEX.</summary>
        public const string TagNameIconIndex = "http://schemas.microsoft.com/mapi/proptag/0x10800003";

        /// <summary>PR_IPM_WASTEBASKET_ENTRYID.</summary>
        public const string TagNameDeletedItemsEntryID = "http://schemas.microsoft.com/mapi/proptag/0x35E30102";
    }

    /// <summary>
    /// The confidence texts of the Probability column.
    /// </summary>
    public static class Const
    {
        public const string DisplayConfidenceLevelLow = "Low";
        public const string DisplayConfidenceLevelHigh = "High";
    }
}
