/*
 * Captures one log entry: the logging assembly's name, version and debug flag, plus machine,
 * process, thread, time, message and exception text, all set once in Init and exposed read-only
 * for data-contract serialization. CanWrite uses the severity and debug state to decide whether
 * ToString produces any text, and IsRemote compares the stored machine and process with the
 * current ones. Equality is hash-based and ignores time and origin, so the same message from the
 * same assembly at two moments counts as one entry.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Extensions;

namespace Bratatra.Framework.Core.Log.Interface
{
    [DataContract]
    public sealed class LogContent
    {
        #region constants

        private const string DefaultVersion = "0.0.0.0";
        private const string IndentString = "  ";
        private const string BratatraApplicationTypeTag = "BratatraApplication: ";
        private const string CategoryTag = "Category: ";
        private const string LogSeverityTypeTag = "Severity: ";
        private const string AssemblyTag = "Assembly: ";
        private const string VersionTag = "Version: ";
        private const string MessageTag = "Message: ";
        private const string ExceptionMessageTag = "ExceptionMessage: ";

        #endregion

        #region datamember

        /// <summary>
        /// The setters are private, so values come only from Init or from deserialization.
        /// </summary>
        [DataMember(Name = "TimeStamp")]
        public DateTime TimeStamp { get; private set; }

        [DataMember(Name = "BratatraApplication")]
        public ApplicationType BratatraApplication { get; private set; }

        [DataMember(Name = "Category")]
        public string Category { get; private set; }

        [DataMember(Name = "Severity")]
        public LogSeverityType Severity { get; private set; }

        [DataMember(Name = "AssemblyName")]
        public string AssemblyName { get; private set; }

        [DataMember(Name = "AssemblyVersion")]
        public string AssemblyVersion { get; private set; }

        [DataMember(Name = "MachineName")]
        public string MachineName { get; private set; }

        [DataMember(Name = "ProcessName")]
        public string ProcessName { get; private set; }

        [DataMember(Name = "ProcessId")]
        public int ProcessId { get; private set; }

        [DataMember(Name = "ThreadId")]
        public int ThreadId { get; private set; }

        [DataMember(Name = "IsDebug")]
        public bool IsDebug { get; private set; }

        [DataMember(Name = "Message")]
        public string Message { get; private set; }

        [DataMember(Name = "ExceptionMessage")]
        public string ExceptionMessage { get; private set; } 
        #endregion

        #region properties

        public bool IsRemote
        {
            // An entry read back from another machine or process differs in at least one of these
            // three values; an entry created here matches them, since Init reads the same sources.
            get { return Environment.MachineName != MachineName || Process.GetCurrentProcess().ProcessName != ProcessName || Process.GetCurrentProcess().Id != ProcessId; }
        }

        internal bool CanAskUser
        {
            // Only local entries qualify: fatal errors always, and errors only when the logging
            // assembly was built for debug.
            get { return !IsRemote && (Severity == LogSeverityType.FatalError || (Severity == LogSeverityType.Error && IsDebug)); }
        }

        #endregion

        #region setting

        /// <summary>
        /// When true, CanWrite also passes DebugInfo entries from assemblies that were not built
        /// for debug.
        /// </summary>
        [Setting("Bratatra.Framework.Log.LogDebug", Comment = "If true logs debug information even in Release mode")]
        private static bool SettingLogDebug;

        #endregion
        
        #region private properties

        private bool CanWrite
        {
            get
            {
                // Null is never written; DebugInfo is written only from debug assemblies or when
                // the LogDebug setting is on.
                return Severity != LogSeverityType.Null && (IsDebug || SettingLogDebug || Severity != LogSeverityType.DebugInfo);
            }
        }

        #endregion

        #region constructor

        public LogContent(Assembly pAssembly, ApplicationType pApplication, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
        {
            Init(pAssembly, pApplication, pCategory, pLogSeverity, pMessage, pException);
        }
        
        internal LogContent(ApplicationType pApplication, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
        {
            // GetCallingAssembly here yields the assembly that called this constructor, so the
            // entry is tagged with the code that logged, not with this library.
            Init(Assembly.GetCallingAssembly(), pApplication, pCategory, pLogSeverity, pMessage, pException);
        }

        public LogContent(Assembly pAssembly, ApplicationType pApplication, string pCategory, LogSeverityType pLogSeverity, string pMessage)
            : this(pAssembly, pApplication, pCategory, pLogSeverity, pMessage, null)
        { }

        internal LogContent(ApplicationType pApplication, string pCategory, LogSeverityType pLogSeverity, string pMessage)
            : this(Assembly.GetCallingAssembly(), pApplication, pCategory, pLogSeverity, pMessage, null)
        { }
      
        #endregion

        private void Init(Assembly pAssembly, ApplicationType pApplication, string pCategory, LogSeverityType pLogSeverity, string pMessage, Exception pException)
        {
            TimeStamp = DateTime.Now;
            BratatraApplication = pApplication;
            Category = pCategory;
            Severity = pLogSeverity;

            MachineName = Environment.MachineName;

            // With no assembly, AssemblyName and AssemblyVersion stay null and IsDebug stays
            // false, so ToString leaves out the assembly line.
            if (pAssembly != null)
            {
                AssemblyName lAssemblyName = pAssembly.GetName();
                if (lAssemblyName != null)
                {
                    AssemblyName = lAssemblyName.Name;
                    Version lVersion = lAssemblyName.Version;
                    AssemblyVersion = (lVersion == null ? DefaultVersion : lVersion.ToString());
                }

                IsDebug = pAssembly.IsDebug();
            }

            Process lProcess = Process.GetCurrentProcess();
            if (lProcess != null)
            {
                ProcessName = lProcess.ProcessName;
                ProcessId = lProcess.Id;
            }

            Thread lThread = Thread.CurrentThread;
            if (lThread != null)
                ThreadId = lThread.ManagedThreadId;

            Message = (pMessage == null ? String.Empty : pMessage.TrimNeverNull());
            // The exception's ToString carries its type, message and stack trace; without an
            // exception the text is empty and ToString skips that line.
            ExceptionMessage = (pException == null ? String.Empty : pException.ToString()); 
        }

        #region interface methods

        public override int GetHashCode()
        {
            // Category, AssemblyName and AssemblyVersion may be null; the timestamp and process
            // details are left out, so repeated messages compare equal.
            return BratatraApplication.GetHashCode() ^ Severity.GetHashCode() ^ (Category ?? String.Empty).GetHashCode() ^ (AssemblyName ?? String.Empty).GetHashCode() ^ 
                (AssemblyVersion ?? String.Empty).GetHashCode() ^ Message.GetHashCode() ^ ExceptionMessage.GetHashCode();
        }

        public override bool Equals(object pObject)
        {
            LogContent lLogContent = pObject as LogContent;
            // Only matching hash codes decide equality, so entries that differ in timestamp,
            // thread or process are equal when their application, severity, category, assembly,
            // message and exception text match.
            return lLogContent == null ? false : lLogContent.GetHashCode() == GetHashCode();
        }

        public override string ToString()
        {
            // A filtered entry formats as an empty string rather than null.
            if (!CanWrite)
                return String.Empty;

            StringBuilder lStringBuilder = new StringBuilder();
            if (lStringBuilder != null)
            {
                // Header.
                lStringBuilder.Append(BratatraApplicationTypeTag + BratatraApplication.ToString() + " - " + CategoryTag + this.Category);
                lStringBuilder.AppendLine();
                // Under .NET custom format rules the '/' in this timestamp pattern is replaced by
                // the culture's date separator.
                lStringBuilder.Append(LogSeverityTypeTag + Severity.ToString() + " from " + MachineName + " - " + ProcessName + " - " + ProcessId + " - " + ThreadId + " - " + this.TimeStamp.ToString("yyyy/MM/dd HH:mm:ss"));
                lStringBuilder.AppendLine();

                // Assembly and version.
                if (!String.IsNullOrEmpty(AssemblyName) && !String.IsNullOrEmpty(AssemblyVersion))
                {
                    lStringBuilder.Append(IndentString + AssemblyTag + AssemblyName + " - " + VersionTag + AssemblyVersion);
                    lStringBuilder.AppendLine();
                }

                // Message.
                if (!String.IsNullOrEmpty(Message))
                {
                    lStringBuilder.Append(IndentString + MessageTag + Message);
                    lStringBuilder.AppendLine();
                }

                // ExceptionMessage.
                if (!String.IsNullOrEmpty(ExceptionMessage))
                {
                    lStringBuilder.Append(IndentString + ExceptionMessageTag + ExceptionMessage);
                    lStringBuilder.AppendLine();
                }

                // A trailing blank line separates entries written one after another.
                lStringBuilder.AppendLine();
            }
            return lStringBuilder.ToString();
        }
        #endregion

    }
}
