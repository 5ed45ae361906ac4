using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Path extension class.
    /// </summary>
    public static class PathExtension
    {
        /// <summary>
        /// Gets the executable directory path.
        /// </summary>
        /// <value>The executable directory path.</value>
        public static string ExecutableDirectoryPath
        {
            get
            {
                // In the desktop case, Path.Combine with an empty string returns the directory
                // unchanged. In the web case, the result ends with "bin\".
                return Combine(string.Empty);
            }
        }

        /// <summary>
        /// Combines the executable directory path with the relative path.
        /// </summary>
        /// <param name="pRelativePath">The relative to the executable directory of the path to combine.</param>
        /// <returns>
        /// An absolute path from the relative path.
        /// </returns>
        public static string Combine(this string pRelativePath)
        {
            try
            {
                if (WebExtension.IsWeb)
                {
                    // Web hosts resolve against the server root's bin folder instead of the
                    // assembly location.
                    return string.Format("{0}\\{1}\\{2}", WebExtension.ServerRoot, "bin", pRelativePath);
                }

                // Uses the location of this library's assembly, not the entry executable.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), pRelativePath);
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot combine the relative path: {0}", pRelativePath), exception);
                return string.Empty;
            }
        }

        /// <summary>
        /// Combines the folder path with the file name.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <param name="pFileName">The file name.</param>
        /// <returns>The combined path; the folder path if the file name is null or empty.</returns>
        public static string Combine(this string pFolderPath, string pFileName)
        {
            if (pFolderPath == null)
            {
                // Null and empty are rejected separately so the message tells which case occurred.
                throw new ArgumentException("Null folder path");
            }

            if (pFolderPath == string.Empty)
            {
                throw new ArgumentException(string.Format("Empty folder path: '{0}'.", pFolderPath));
            }

            if (string.IsNullOrEmpty(pFileName))
            {
                // An empty file name returns the folder path itself.
                return pFolderPath;
            }

            return Path.Combine(pFolderPath, pFileName);
        }

        /// <summary>
        /// Gets the extension of the filename.
        /// </summary>
        /// <param name="pFileName">The filename.</param>
        /// <returns>The extension of the filename in uppercase.</returns>
        public static string GetExtensionToUpper(string pFileName)
        {
            if (!string.IsNullOrEmpty(pFileName))
            {
                // A name without an extension gives an empty string. Null is returned only for
                // null or empty input.
                return Path.GetExtension(pFileName).ToUpper();
            }
            return null;
        }

        /// <summary>
        /// Gets the extension of the filename without its point.
        /// </summary>
        /// <param name="pFileName">The filename.</param>
        /// <returns>The extension of the filename without a point.</returns>
        public static string GetExtensionWithoutPoint(string pFileName)
        {
            if (!string.IsNullOrEmpty(pFileName))
            {
                // "a.txt" gives "txt". No extension gives an empty string.
                return Path.GetExtension(pFileName).Replace(".", string.Empty);
            }
            return null;
        }

        /// <summary>
        /// Gets the directory name given a folder path.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <returns>The parent directory if the path has a file extension; 
        /// otherwise the folder path without its trailing back slash.</returns>
        public static string GetDirectoryName(string pFolderPath)
        {
            // Unrooted or empty paths are returned unchanged.
            if (!string.IsNullOrEmpty(pFolderPath) && Path.IsPathRooted(pFolderPath))
            {
                FileInfo fileInfo = new FileInfo(pFolderPath);
                // fileInfo is never null here. Any name with an extension, including a folder such
                // as "C:\data\v1.2", is treated as a file and its parent is returned.
                if (fileInfo == null || !string.IsNullOrEmpty(fileInfo.Extension))
                {
                    return GetParentDirectoryName(pFolderPath);
                }

                if (pFolderPath.EndsWith(@"\"))
                {
                    // "C:\a\" becomes "C:\a".
                    return pFolderPath.Remove(pFolderPath.Length - 1);
                }
            }

            return pFolderPath;
        }

        /// <summary>
        /// Gets the name of the parent directory given a folder path.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <returns>The path of the parent directory; otherwise the folder path 
        /// if it is null, empty or not rooted.</returns>
        public static string GetParentDirectoryName(string pFolderPath)
        {
            int lIndex = GetLastIndexOfBackSlash(pFolderPath);

            if (lIndex != -1)
            {
                // "C:\a\b" gives "C:\a".
                return pFolderPath.Substring(0, lIndex);
            }

            return pFolderPath;
        }

        /// <summary>
        /// Gets the name of the child directory given a folder path.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <returns>The name of the last folder of the path; otherwise the folder path
        /// if it is null, empty or not rooted.</returns>
        public static string GetChildDirectoryName(string pFolderPath)
        {
            int lIndex = GetLastIndexOfBackSlash(pFolderPath);

            if (lIndex != -1)
            {
                // "C:\a\b" and "C:\a\b\" have their last separating backslash at index 4, so both give "b".
                return pFolderPath.Substring(lIndex + 1).TrimEnd('\\');
            }

            return pFolderPath;
        }

        /// <summary>
        /// Gets the last index of the back slash inside the folder path.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <returns>The last index of the back slash (\) inside the folder path.</returns>
        private static int GetLastIndexOfBackSlash(string pFolderPath)
        {
            // -1 for null, empty or unrooted input, so the callers return their input unchanged.
            if (string.IsNullOrEmpty(pFolderPath) || Path.IsPathRooted(pFolderPath) == false)
            {
                return -1;
            }

            string newFolderPath = pFolderPath;
            // A trailing backslash is ignored so the separator before the last segment is found.
            if (pFolderPath.EndsWith(@"\"))
            {
                newFolderPath = pFolderPath.Remove(pFolderPath.Length - 1);
            }

            return newFolderPath.LastIndexOf(@"\");
        }
    }
}
