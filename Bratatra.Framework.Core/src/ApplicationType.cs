using System.Collections.Generic;
using System.Security;

namespace Bratatra.Framework.Core
{
    /// <summary>
    /// List of the applications that use the framework
    /// </summary>
    public enum ApplicationType
    {
        /// <summary>
        /// Values follow declaration order, with Framework as 0 and the default. Add new entries at
        /// the end so stored values stay valid.
        /// </summary>
        Framework,
        directQuarantine,
        Modus,
        WebMonitor,
        Feasibility, 
        Template,
        EPAvailability,
        SavvyBoxTags,
        Zoomin
    }
}
