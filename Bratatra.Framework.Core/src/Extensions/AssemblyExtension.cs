using System;
using System.Diagnostics;
using System.Reflection;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Assembly extension class.
    /// </summary>
    public static class AssemblyExtension
    {
        /// <summary>
        /// Gets the executing assembly.
        /// </summary>
        /// <value>The executing assembly.</value>
        public static Assembly ExecutingAssembly
        {
            // Always this library's assembly, not the caller's or the entry assembly.
            get { return Assembly.GetExecutingAssembly(); }
        }

        /// <summary>
        /// Gets a value indicating whether [is executing assembly in debug].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is executing assembly in debug]; otherwise, <c>false</c>.
        /// </value>
        public static bool IsExecutingAssemblyInDebug
        {
            get
            {
                Assembly assembly = AssemblyExtension.ExecutingAssembly;
                // The property reflects how this library was built, not the application.
                return assembly != null && AssemblyExtension.IsDebug(AssemblyExtension.ExecutingAssembly);
            }
        }

        /// <summary>
        /// Paths the specified file name.
        /// </summary>
        /// <param name="pFileName">Name of the file.</param>
        /// <param name="pFileExtension">The file extension.</param>
        /// <returns>Path of the file name path with its file extention.</returns>
        public static string Path(string pFileName, string pFileExtension)
        {
            if (string.IsNullOrEmpty(pFileName))
            {
                throw new ArgumentException("Null or empty file name.");
            }

            if (string.IsNullOrEmpty(pFileExtension))
            {
                throw new ArgumentException("Null or empty file extension.");
            }

            if (pFileExtension.StartsWith(".") == false)
            {
                // "xml" becomes ".xml".
                pFileExtension = pFileExtension.InsertAtStart(".");
            }

            if (WebExtension.IsWeb == false)
            {
                // Outside the web, pFileName is ignored. The extension is appended to the entry
                // executable's full path: "C:\app\run.exe" with ".config" gives
                // "C:\app\run.exe.config".
                return Assembly.GetEntryAssembly().Location + pFileExtension;
            }

            // Web hosts build the path from the file name under the server root's bin folder.
            return string.Format("{0}\\{1}\\{2}{3}", WebExtension.ServerRoot, "bin", pFileName, pFileExtension);
        }

        /// <summary>
        /// Determines whether the specified assembly is a .Net approved assembly.
        /// </summary>
        /// <param name="pAssembly">The assembly.</param>
        /// <returns>
        /// 	<c>true</c> if the specified assembly is a .Net approved assembly; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFrameworkAssembly(this Assembly pAssembly)
        {
            if (pAssembly == null)
            {
                throw new ArgumentException("Null assembly.");
            }

            // Dynamic assemblies have no file location, so they are counted as framework
            // assemblies.
            if (pAssembly.IsDynamic)
            {
                return true;
            }

            try
            {
                // The check is a case-insensitive match on global assembly cache folder names in
                // the location path.
                return pAssembly.Location.ToLower().IndexOf(@"\gac\") != -1 ||
                    pAssembly.Location.ToLower().IndexOf(@"\gac_32\") != -1 ||
                    pAssembly.Location.ToLower().IndexOf(@"\gac_msil\") != -1;
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Warning, string.Format("Unable to determine if this assembly is one of the .NET Framework: '{0}'.", pAssembly.GetAssemblyName()),
                    exception);
                // When the location cannot be read, the assembly is assumed to be a framework
                // assembly, and a warning is logged.
                return true;
            }
        }

        /// <summary>
        /// Determines whether the specified assembly is build in debug mode.
        /// </summary>
        /// <param name="pAssembly">The assembly.</param>
        /// <returns>
        /// 	<c>true</c> if the specified assembly is build in debug mode; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDebug(this Assembly pAssembly)
        {
            object[] attributes = pAssembly.GetCustomAttributes(typeof(DebuggableAttribute), false);

            // An assembly with no DebuggableAttribute is treated as a release build.
            if (attributes.Length == 0)
            {
                return false;
            }

            foreach (Attribute attribute in attributes)
            {
                if (attribute is DebuggableAttribute)
                {
                    // Debug means the JIT optimizer is disabled, not merely that debug information
                    // is present.
                    return ((DebuggableAttribute)attribute).IsJITOptimizerDisabled;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the assembly name..
        /// </summary>
        /// <param name="pAssembly">The assembly.</param>
        /// <returns>The assembly name.</returns>
        public static string GetAssemblyName(this Assembly pAssembly)
        {
            AssemblyName assemblyName = pAssembly.GetName();

            // Null is returned only if GetName yields no name object.
            if (assemblyName != null)
            {
                return assemblyName.Name;
            }

            return null;
        }
    }
}
