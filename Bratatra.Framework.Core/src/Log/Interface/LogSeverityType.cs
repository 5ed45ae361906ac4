namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// An enumeration of severity types for classifing events in order of importance.
    /// </summary>
    public enum LogSeverityType
    {
        /// <summary>
        /// Null is 0 and the default. The rest run from most to least important, so reordering
        /// changes their meaning.
        /// </summary>
        Null,
        FatalError,
        Error,
        Warning,
        Info,
        DebugInfo,
        Performance
    }
}
