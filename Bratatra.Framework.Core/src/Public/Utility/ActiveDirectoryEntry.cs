using System.DirectoryServices;
using Bratatra.Framework.Core.Exceptions;

namespace Bratatra.Framework.Core.Public.Utility
{
    /// <summary>
    /// An account of the current domain's directory, found by its account name.
    /// </summary>
    public class ActiveDirectoryEntry
    {
        private readonly string _accountName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveDirectoryEntry"/> class.
        /// </summary>
        /// <param name="pAccountName">The account name.</param>
        public ActiveDirectoryEntry(string pAccountName)
        {
            _accountName = pAccountName;
        }

        /// <summary>
        /// Returns the first value of the account's attribute; throws when the directory, the
        /// account or the attribute can't be found.
        /// </summary>
        /// <param name="pAttributeName">The attribute name.</param>
        public string GetEntryAttributeValue(string pAttributeName)
        {
            using (DirectorySearcher lSearcher = new DirectorySearcher(string.Format("(sAMAccountName={0})", _accountName), new[] { pAttributeName }))
            {
                SearchResult lResult = lSearcher.FindOne();
                if (lResult == null || lResult.Properties[pAttributeName].Count == 0)
                    throw new BratatraException(string.Format("No {0} for {1}", pAttributeName, _accountName));

                return lResult.Properties[pAttributeName][0].ToString();
            }
        }
    }
}
