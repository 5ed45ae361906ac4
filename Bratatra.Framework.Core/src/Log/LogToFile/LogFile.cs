using System;
using System.IO;
using Bratatra.Framework.Core.Application;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Log.LogToFile
{
    /// <summary>
    /// Appends entries to one text file, rotating it to a single backup when the program starts.
    /// </summary>
    internal class LogFile
    {
        private const string OpenSeparator = "----------------------------------------------------------------";
        private const string OpenTag = "Opened at:";

        /// <summary>
        /// Gets the fullname of the file.
        /// </summary>
        /// <value>The fullname of the file.</value>
        public string FileName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFile"/> class.
        /// </summary>
        public LogFile()
        {
            // Backup must run first: it sets FileName and may move the existing file away before
            // the opening line is written.
            Backup();
            WriteOpeningLine();
        }

        /// <summary>
        /// Verify if a backup has to be made, then do it.
        /// </summary>
        private void Backup()
        {
            FileName = CoreApplication.GetLogFilePath();

            // Assumes the name ends in "log", e.g. "app.log" gives "app.old.log".
            string backup = FileName.Substring(0, FileName.Length - "log".Length) + "old.log";
            if (!File.Exists(FileName))
                return;

            // Backup file when in debug mode or file reach 10 MB
            // Backup directly to old to avoid 2 IO operation in release mode, but still allow to backup in debug mode
            if (AssemblyExtension.IsExecutingAssemblyInDebug || new FileInfo(FileName).Length > 10*1000*1000)
            {
                // Keep only one old file to save space for the end user.
                FileExtension.Delete(backup);

                // Backup file for debug and client support, because of cleaning at startup in a release environment.
                File.Move(FileName, backup);
            }
        }

        /// <summary>
        /// Writes the opening line.
        /// </summary>
        private void WriteOpeningLine()
        {
            // Each session starts with a blank line, separator, timestamp and blank line so
            // sessions are easy to tell apart.
            string line = Environment.NewLine +
                          string.Format("{0}{1}{2} {3}", OpenSeparator, Environment.NewLine, OpenTag,
                                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ff")) +
                          Environment.NewLine + Environment.NewLine;
            WriteText(line);
        }


        /// <summary>
        /// Writes the text.
        /// </summary>
        /// <param name="pText">The p text.</param>
        private void WriteText(string pText)
        {
            if (string.IsNullOrEmpty(pText))
                return;
            // Serialises appends from several threads within this process only.
            lock (this)
            {
                try
                {
                    // Write errors are swallowed so logging never breaks the caller; entries are
                    // lost silently.
                    File.AppendAllText(FileName, pText);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the log pair.
        /// </summary>
        /// <param name="pLogContent">Content of the p LOG.</param>
        public void WriteLogContent(LogContent pLogContent)
        {
            if (pLogContent == null)
                return;

            WriteText(pLogContent.ToString());
        }

    }
}
