using System;
using System.Security.Cryptography.X509Certificates;
using Bratatra.Framework.Core.Delegates;

namespace Bratatra.Framework.Core.Application
{   /// <summary>
    /// Interface for the Application for identification. To implement BratatraApplication.
    /// </summary>
    internal interface IBratatraApplication
    {
        /// <summary>
        /// Enum type of the application being using the Framework. See ApplicationType
        /// </summary>
        ApplicationType BratatraApplication { get; }

        /// <summary>
        /// Version within each of the main application containing build, revision.
        /// </summary>
        Version ApplicationVersion { get; }

    }
}
