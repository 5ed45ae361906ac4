/*
 * Maps the Outlook application's version string to a VersionType through the shared
 * ApplicationShared.GetVersion conversion.
 */
using Bratatra.dQ.DataContracts;
using Microsoft.Office.Interop.Outlook;

namespace Bratatra.dQ.Client.Extensions
{

    static class ApplicationExtension
    {
        public static VersionType GetVersion(this Application pApplication)
        {
            return ApplicationShared.GetVersion(pApplication.Version);
        }
    }
}
