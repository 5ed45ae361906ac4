using System;
using System.IO;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// File extension class.
    /// </summary>
    public static class FileExtension
    {
        /// <summary>
        /// Creates a file with the specified filename.
        /// </summary>
        /// <param name="pFileName">The filename.</param>
        /// <returns><c>True</c> if the filename is not null or empty and the file exists or was created; otherwise <c>false</c>.</returns>
        public static bool Create(string pFileName)
        {
            try
            {
                // A null or empty name returns false without logging.
                if (string.IsNullOrEmpty(pFileName))
                {
                    return false;
                }

                if (File.Exists(pFileName) == false)
                {
                    // Close releases the handle right away; otherwise the new file would stay open
                    // and locked.
                    File.Create(pFileName).Close();
                }

                return true;
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot create the file: {0}", pFileName), exception);
                return false;
            }
        }

        /// <summary>
        /// Deletes a file with the specified filename.
        /// </summary>
        /// <param name="pFileName">The filename.</param>
        /// <returns><c>True</c> if the filename is not null or empty and the file was deleted; otherwise <c>false</c>.</returns>
        public static bool Delete(string pFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(pFileName))
                {
                    return false;
                }

                // A file that does not exist counts as successfully deleted.
                if (File.Exists(pFileName) == true)
                {
                    File.Delete(pFileName);
                }

                return true;
            }
            catch (Exception exception)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, string.Format("cannot delete the file: {0}", pFileName), exception);
                return false;
            }

        }

        /// <summary>
        /// Determines whether the filename is an xml file.
        /// </summary>
        /// <param name="pFileName">The filename.</param>
        /// <returns><c>True</c> if the filename extenstion is .xml; otherwise <c>false</c>.</returns>
        public static bool IsXml(string pFileName)
        {
            // The comparison is case-sensitive: "a.XML" returns false.
            return !string.IsNullOrEmpty(pFileName) && Path.GetExtension(pFileName) == ".xml";
        }
    }
}
