using Microsoft.Office.Interop.Outlook;

namespace Bratatra.dQ.Client.Extensions
{
    internal static class StoreExtension
    {
        /// <summary>
        /// Determines if the store is the store where the addin store the data
        /// </summary>
        public static bool IsModusStore(this Store pStore)
        {
            // Matches the exact path or any store path containing the add-in's PST path, so a
            // relative or partial PstFilePath still matches.
            return pStore.FilePath == ClientManager.This.PstFilePath || (pStore.FilePath != null && pStore.FilePath.Contains(ClientManager.This.PstFilePath));
        }
    }
}
