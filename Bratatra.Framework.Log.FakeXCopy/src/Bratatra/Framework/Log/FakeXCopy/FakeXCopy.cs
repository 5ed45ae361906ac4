/*
 * Holds one instance each of the database, server and user logging types, created by field
 * initializers whenever this class is constructed.
 */
using Bratatra.Framework.Log.LogToDatabase;
using Bratatra.Framework.Log.LogToServer;
using Bratatra.Framework.Log.LogToUser;

namespace Bratatra.Framework.Log.FakeXCopy
{
    class FakeXCopy
    {
        LogToDatabase.LogToDatabase _logToDatabase = new LogToDatabase.LogToDatabase();
        LogToServer.LogToServer _logToServer = new LogToServer.LogToServer();
        LogToUser.LogToUser _logToUser = new LogToUser.LogToUser();
    }
}
