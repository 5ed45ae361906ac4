using System;
using System.Reflection;
using Bratatra.Framework.Core.Factory;
using Bratatra.Framework.Core.Log.LogToFile;

namespace Bratatra.Framework.Core.Log.Interface
{
    internal static class LogToFactory
    {
        /// <summary>
        /// Create a type of logger based on the given logging method
        /// </summary>
        /// <returns>An ILogService implementation</returns>
        public static ILogServiceContract Create(LogToType pLogToType)
        {
            // Built before the switch and used only for back-ends loaded from a separate assembly,
            // e.g. "Bratatra.Framework.Log.LogToServer.dll".
            string dllName = string.Format("Bratatra.Framework.Log.{0}.dll", pLogToType);
            switch (pLogToType)
            {
                case LogToType.LogToFile:
                    // The file logger lives in this assembly and needs no dynamic load.
                    return new LogToFile.LogToFile();

                case LogToType.LogToDatabase:
                case LogToType.LogToServer:
                case LogToType.LogToUser:
                    {
                        return ClassFactory<ILogServiceContract>.Create(dllName);
                    }
                // Though the enum is a bit field, only a single flag is accepted; a combined value
                // ends here and throws.
                default:
                    throw new NotSupportedException("Unknown logging method: " + pLogToType);
            }
        }

        /// <summary>
        /// a bit field that indicates the method(s) to log to
        /// </summary>
        [Flags]
        [Obfuscation(Exclude = true)]
        public enum LogToType
        {
            /// <summary>
            /// Log in a text file
            /// </summary>
            LogToFile = 0x01,
            /// <summary>
            /// Log in a database
            /// </summary>
            LogToDatabase = 0x02,
            /// <summary>
            /// Log Trough an authentified channel to a server
            /// </summary>
            LogToServer = 0x04,
            /// <summary>
            /// Log Trough an unauthentified channel to a server
            /// </summary>
            LogToUser = 0x08
        }

    }
}
