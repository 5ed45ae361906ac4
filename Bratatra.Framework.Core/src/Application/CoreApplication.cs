using System;
using System.IO;
using System.Reflection;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Application
{
    /// <summary>
    /// Starts the framework for an application: its settings, then its log.
    /// </summary>
    public static class CoreApplication
    {
        private static ApplicationType __applicationType;

        /// <summary>
        /// Starts the log, then loads the settings of the framework, of the application's assembly
        /// and of the plug-ins loaded beside the framework.
        /// </summary>
        /// <param name="pApplicationType">The application.</param>
        /// <param name="pAssembly">The application's assembly.</param>
        public static void InitializeCore(ApplicationType pApplicationType, Assembly pAssembly)
        {
            __applicationType = pApplicationType;
            // The log starts first so errors in the settings are logged; a LogToMode read from the
            // settings then rebuilds its targets.
            FrameworkLogManager.This.InitializeLog(pApplicationType, pAssembly.GetName().Version);

            AppDomain.CurrentDomain.AssemblyLoad -= OnAssemblyLoad;
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (lAssembly == pAssembly || IsBesideCore(lAssembly))
                    ConfigurationInterop.LoadSettings(lAssembly);
            }
            if (!IsBesideCore(pAssembly))
                ConfigurationInterop.LoadSettings(pAssembly);
        }

        /// <summary>
        /// Stops the log.
        /// </summary>
        public static void DisposeLog()
        {
            FrameworkLogManager.This.Dispose();
        }

        /// <summary>
        /// Returns the path of the log file, in the application's folder of the user's local data,
        /// which is created.
        /// </summary>
        public static string GetLogFilePath()
        {
            string lFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bratatra", __applicationType.ToString());
            Directory.CreateDirectory(lFolder);
            return Path.Combine(lFolder, __applicationType + ".log");
        }

        private static void OnAssemblyLoad(object pSender, AssemblyLoadEventArgs pArgs)
        {
            if (IsBesideCore(pArgs.LoadedAssembly))
                ConfigurationInterop.LoadSettings(pArgs.LoadedAssembly);
        }

        private static bool IsBesideCore(Assembly pAssembly)
        {
            return !pAssembly.IsDynamic && !string.IsNullOrEmpty(pAssembly.Location)
                && Path.GetDirectoryName(pAssembly.Location) == Path.GetDirectoryName(typeof(CoreApplication).Assembly.Location);
        }
    }
}
