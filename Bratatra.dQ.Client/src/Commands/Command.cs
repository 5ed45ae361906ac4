using System;
using System.Windows.Forms;


using Bratatra.dQ.Client.Branding;
using Bratatra.dQ.Client.Extensions;

namespace Bratatra.dQ.Client.Commands
{
    /// <summary>
    /// Describes where we can see the command
    /// </summary>
    [Flags]
    internal enum VisibleType
    {
        /// <summary>
        /// All is zero, so it combines with nothing and HasFlag(All) is true for every value.
        /// </summary>
        All = 0,
        Debug = 1,
        InQTFolder = 2,
        IsModusMail = 4,
        IsNotModusMail = 8
    }
    /// <summary>
    /// Describes a triggering event
    /// </summary>
    [Flags]
    internal enum TriggerType
    {
        None = 0,
        SelectionChanged = 1,
        FolderChanged = 2,
        ConnectedChanged = 4,
        AuthenticatedChanged = 8
    }
    /// <summary>
    /// Describes which part of the UI is updated
    /// </summary>
    [Flags]
    internal enum UpdateUIType
    {
        /// <summary>
        /// Zero here too, so test All by equality, not HasFlag.
        /// </summary>
        All = 0,
        QtUnRead = 1
    }
}
