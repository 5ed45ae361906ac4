namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// The type of category assigned to the logging message.
    /// </summary>
    internal enum LogCategoryType
    {
        /// <summary>
        /// Values follow declaration order. Reordering changes the numbers behind existing
        /// categories.
        /// </summary>
        Core,
        Log,
        Notify,
        Settings,
        Application,
        Email,
        FileTransfer,
        WCF,
        XML,
        Web
    }
}
