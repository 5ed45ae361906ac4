using System;

namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// An interface used by the log to access enum values within the Framework.Core project.
    /// </summary>
    internal interface IInternalLogInterface
    {
        /// <summary>
        /// The enumerated application name of a product that utilizes the Framework.
        /// </summary>
        ApplicationType BratatraApplication { get; }

        /// <summary>
        /// The version of the above product that utilizes the Framework.
        /// </summary>
        Version ApplicationVersion { get; }

        /// <summary>
        /// Initializes the log.
        /// </summary>
        /// <param name="pApplication">The application to initialize the log for.</param>
        /// <param name="pVersion">The version of the application beging initialized.</param>
        void InitializeLog(ApplicationType pApplication, Version pVersion);

    }
}
