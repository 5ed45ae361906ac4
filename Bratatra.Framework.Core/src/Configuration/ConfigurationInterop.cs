using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Configuration
{
    /// <summary>
    /// Reads and writes the settings of every assembly the core has loaded them for, the same
    /// operations as <see cref="IConfigurationServiceContract"/>.
    /// </summary>
    public static class ConfigurationInterop
    {
        private static readonly Dictionary<Assembly, AssemblySettings> __assemblySettings = new Dictionary<Assembly, AssemblySettings>();

        /// <summary>
        /// Gets the settings of every loaded assembly.
        /// </summary>
        internal static AssemblySettings[] AllAssemblySettings
        {
            get { lock (__assemblySettings) return __assemblySettings.Values.ToArray(); }
        }

        /// <summary>
        /// Loads, or loads again, the settings of the assembly from its .config file.
        /// </summary>
        /// <param name="pAssembly">The assembly.</param>
        internal static void LoadSettings(Assembly pAssembly)
        {
            lock (__assemblySettings)
                __assemblySettings[pAssembly] = new AssemblySettings(pAssembly);
        }

        /// <summary>
        /// Returns the value of the setting at the path, or null when there is none.
        /// </summary>
        /// <param name="pSettingPath">The path of the setting.</param>
        public static object GetSettingValue(string pSettingPath)
        {
            lock (__assemblySettings)
            {
                Variable lVariable = Find(pSettingPath);
                return lVariable == null ? null : lVariable.Value;
            }
        }

        /// <summary>
        /// Sets the setting at the path; a string is converted to the setting's type.
        /// </summary>
        /// <param name="pSettingPath">The path of the setting.</param>
        /// <param name="pValue">The value.</param>
        /// <param name="pStoreValue">If true, the value is also stored in the configuration file.</param>
        public static void SetSettingValue(string pSettingPath, object pValue, bool pStoreValue)
        {
            lock (__assemblySettings)
            {
                Variable lVariable = Find(pSettingPath);
                if (lVariable == null)
                    return;

                try
                {
                    lVariable.Value = pValue is string ? lVariable.ConvertValue(pValue) : pValue;
                    if (pStoreValue)
                        lVariable.AssemblySetting.Store(lVariable);
                }
                catch (System.Exception exception)
                {
                    FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error, string.Format("Cannot set the setting {0}", pSettingPath), exception);
                }
            }
        }

        private static Variable Find(string pSettingPath)
        {
            foreach (AssemblySettings lAssemblySettings in __assemblySettings.Values)
            {
                if (lAssemblySettings.Variables.Contains(pSettingPath))
                    return lAssemblySettings.Variables[pSettingPath];
            }

            FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error, string.Format("Unknown setting: {0}", pSettingPath));
            return null;
        }
    }
}
