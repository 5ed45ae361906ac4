using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Directory extension class.
    /// </summary>
    public static class DirectoryExtension
    {
        /// <summary>
        /// Creates a new directory given a directory path.
        /// </summary>
        /// <param name="pDirectoryPath">The directory path.</param>
        /// <returns><c>True</c> if the directory path exists or was created; otherwise <c>false</c>.</returns>
        public static bool CreateDirectory(string pDirectoryPath)
        {
            // An existing directory counts as success. Failures are logged and reported as false,
            // never thrown.
            try
            {
                if (Directory.Exists(pDirectoryPath) == false)
                {
                    CreateDirectoryTree(pDirectoryPath);
                }
                return true;
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot create the directory: {0}", pDirectoryPath), exception);
                return false;
            }
        }

        /// <summary>
        /// Creates the directory tree. The directory that does not exist are created.
        /// </summary>
        /// <param name="pRemoteDirectory">The remote directory.</param>
        private static void CreateDirectoryTree(string pRemoteDirectory)
        {
            // A null or empty path creates nothing, and CreateDirectory still returns true.
            if (string.IsNullOrEmpty(pRemoteDirectory))
            {
                return;
            }

            // The trailing backslash is removed so GetDirectoryName returns the real parent:
            // "C:\a\b\" becomes "C:\a\b".
            pRemoteDirectory = pRemoteDirectory.RemoveFromEnd("\\");
            List<string> remoteSubDirectory = new List<string>() { pRemoteDirectory };
            string child = pRemoteDirectory;
            string parent;

            // Walks upward, collecting missing ancestors until an existing folder is found. For
            // target C:\x\y\z where C:\x exists, the list is [C:\x\y\z, C:\x\y] and parent is
            // C:\x.
            while ((parent = Path.GetDirectoryName(child)) != null && parent.Length > 0)
            {
                if (Directory.Exists(parent))
                {
                    break;
                }

                remoteSubDirectory.Add(parent);
                child = parent;
            }

            // A null parent means the root was reached without finding any existing folder. The
            // exception is caught and logged by CreateDirectory.
            if (parent == null)
            {
                throw new ArgumentException(string.Format("The folder {0} is not reacheable", child));
            }

            // Folders are created outermost first, because the list was built from the leaf
            // upward. parent advances to each folder as it is created.
            for (int i = remoteSubDirectory.Count - 1; i >= 0; i--)
            {
                List<string> files = GetFiles(parent);
                if (files != null && files.Contains(remoteSubDirectory[i]))
                {
                    throw new ArgumentException(string.Format("The folder {0} contains {1} as a file instead of a directory", parent, remoteSubDirectory[i]));
                }

                List<string> directories = GetDirectories(parent);
                if (directories == null || directories.Contains(remoteSubDirectory[i]) == false)
                {
                    Directory.CreateDirectory(parent = remoteSubDirectory[i]);
                }
            }

        }

        /// <summary>
        /// Gets the files contained in the folder path.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <returns>List of files; otherwise <c>null</c> if the folder path does not exist.</returns>
        public static List<string> GetFiles(string pFolderPath)
        {
            if (pFolderPath != null && Directory.Exists(pFolderPath))
            {
                return new List<string>(Directory.GetFiles(pFolderPath));
            }
            return null;
        }

        /// <summary>
        /// Gets the directories contained in the folder path.
        /// </summary>
        /// <param name="pFolderPath">The folder path.</param>
        /// <returns>List of directories; otherwise <c>null</c> if the folder path does not exist.</returns>
        public static List<string> GetDirectories(string pFolderPath)
        {
            if (pFolderPath != null && Directory.Exists(pFolderPath))
            {
                return new List<string>(Directory.GetDirectories(pFolderPath));
            }
            return null;
        }

        /// <summary>
        /// Deletes the specified directory.
        /// </summary>
        /// <param name="pDirectoryPath">The directory path.</param>
        /// <returns><c>True</c> if the directory was deleted; otherwise <c>false</c>.</returns>
        public static bool Delete(string pDirectoryPath)
        {
            // Deletion is recursive by default, removing all contents.
            return Delete(pDirectoryPath, true);
        }

        /// <summary>
        /// Deletes the specified directory.
        /// </summary>
        /// <param name="pDirectoryPath">The directory path.</param>
        /// <param name="pIsRecursive">The is recursive option. True to remove directories and subdirectories recursively; otherwise False to delete the current directory.</param>
        /// <returns><c>True</c> if the directory was deleted; otherwise <c>false</c>.</returns>
        public static bool Delete(string pDirectoryPath, bool pIsRecursive)
        {
            try
            {
                // A missing directory counts as success.
                if (Directory.Exists(pDirectoryPath) == true)
                {
                    Directory.Delete(pDirectoryPath, pIsRecursive);
                }
                return true;
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot delete the directory: {0}", pDirectoryPath), exception);
                return false;
            }
        }

        /// <summary>
        /// Copies the directory tree specified by the source directory path destination directory path.
        /// </summary>
        /// <param name="pSourceDirectoryPath">The source directory path.</param>
        /// <param name="pDestinationDirectoryPath">The destination directory path.</param>
        /// <param name="pOverwritten">The overwritten flag.
        /// <list type="bullet">
        /// <item>
        /// <description><c>True</c> to overwrite if the file exists.</description>
        /// </item>
        /// <item>
        /// <description><c>False</c> to not overwrite the file.</description>
        /// </item>
        /// </list></param>
        /// <param name="pCopySubfolders">The copy subfolders option.
        /// <list type="bullet">
        /// <item>
        /// <description><c>True</c> to copy the subfolders recursively.</description>
        /// </item>
        /// <item>
        /// <description><c>False</c> to copy only the files of the source directory.</description>
        /// </item>
        /// </list>
        /// </param>
        public static void Copy(string pSourceDirectoryPath, string pDestinationDirectoryPath, bool pOverwritten, bool pCopySubfolders)
        {
            try
            {
                if (string.IsNullOrEmpty(pSourceDirectoryPath) || string.IsNullOrEmpty(pDestinationDirectoryPath))
                {
                    return;
                }

                // A folder is never copied onto itself.
                if (IsSameDirectory(pSourceDirectoryPath, pDestinationDirectoryPath))
                {
                    return;
                }

                if (Directory.Exists(pSourceDirectoryPath) == false)
                {
                    return;
                }

                // The return value is ignored. If creation failed, the File.Copy below throws and
                // the error is logged.
                CreateDirectory(pDestinationDirectoryPath);

                foreach (string file in Directory.GetFiles(pSourceDirectoryPath))
                {
                    // Only file names are kept, so files land directly in the destination folder.
                    File.Copy(file, Path.Combine(pDestinationDirectoryPath, Path.GetFileName(file)), pOverwritten);
                }

                // With subfolders off, only the top-level files are copied.
                if (pCopySubfolders == false)
                {
                    return;
                }
                foreach (string directory in Directory.GetDirectories(pSourceDirectoryPath))
                {
                    // Each subfolder goes to a destination subfolder of the same last-segment
                    // name. Each recursive call logs its own failure, so other subfolders are
                    // still attempted.
                    Copy(directory, Path.Combine(pDestinationDirectoryPath, PathExtension.GetChildDirectoryName(directory)), pOverwritten, pCopySubfolders);
                }

            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot copy the source directory path: {0}, to the destination path: {1}.", pSourceDirectoryPath, pDestinationDirectoryPath), exception);
            }
        }

        /// <summary>
        /// Moves the directory tree specified by the source directory path destination directory path.
        /// </summary>
        /// <param name="pSourceDirectoryPath">The source directory path.</param>
        /// <param name="pDestinationDirectoryPath">The destination directory path.</param>
        /// <param name="pOverWritten">The overwritten flag.
        /// <list type="bullet">
        /// <item>
        /// <description><c>True</c> to overwrite if the directory exists.</description>
        /// </item>
        /// <item>
        /// <description><c>False</c> to not overwrite the directory.</description>
        /// </item>
        /// </list></param>
        public static void Move(string pSourceDirectoryPath, string pDestinationDirectoryPath, bool pOverWritten)
        {
            try
            {
                if (string.IsNullOrEmpty(pSourceDirectoryPath) || string.IsNullOrEmpty(pDestinationDirectoryPath))
                {
                    return;
                }

                if (Directory.Exists(pSourceDirectoryPath) == false)
                {
                    return;
                }

                // When overwriting, the existing destination is deleted recursively first, unless it
                // is the source itself. Directory.Move fails if the destination exists.
                if (Directory.Exists(pDestinationDirectoryPath) == true && !IsSameDirectory(pSourceDirectoryPath, pDestinationDirectoryPath))
                {
                    if (pOverWritten == false)
                    {
                        return;
                    }
                    // If the delete fails it is logged and returns false. Directory.Move then
                    // throws, and that error is logged too.
                    Delete(pDestinationDirectoryPath);
                }
                // Directory.Move cannot cross volumes. That failure is logged, not thrown.
                Directory.Move(pSourceDirectoryPath, pDestinationDirectoryPath);
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot move the source directory path: {0}, to the destination path: {1}.", pSourceDirectoryPath, pDestinationDirectoryPath), exception);
            }
        }

        /// <summary>
        /// Tells whether both paths name the same folder; case is ignored, as by Windows.
        /// </summary>
        private static bool IsSameDirectory(string pFirstDirectoryPath, string pSecondDirectoryPath)
        {
            return string.Equals(Path.GetFullPath(pFirstDirectoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), Path.GetFullPath(pSecondDirectoryPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }


    }
}
