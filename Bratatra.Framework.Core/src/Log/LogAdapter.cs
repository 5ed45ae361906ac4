/*
 * Sends each log entry to a set of sinks chosen by the LogToMode setting, whose value is a flag
 * combination of LogToFactory.LogToType. A change to the setting fires a static callback that
 * makes the adapter dispose its sinks, create one sink per set flag through LogToFactory, and post
 * a DebugInfo note about the change. The static callback holds only the most recently constructed
 * adapter, so only that adapter reloads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.WCF;

namespace Bratatra.Framework.Core.Log
{
    internal class LogAdapter : ILogServiceContract, IBratatraServiceContract
    {
        private const LogToFactory.LogToType DefaultLogToMethod = LogToFactory.LogToType.LogToFile;
        /// <summary>
        /// Null after Dispose and in the gap between disposing and reloading; each reader checks
        /// for null.
        /// </summary>
        private List<ILogServiceContract> _iLogContracts;
        private static Action SettingLogToMethodChanged;

        #region setting

        [Setting("Bratatra.Framework.Log.LogToMode", Comment = "Either log to a file, send to a server, write to a database, or prompt a dialog box to the user")]
        private static LogToFactory.LogToType SettingLogToMethod
        {
            get { return _settingLogToMethod; }
            set
            {
                // Assigning the current value does nothing, so sinks are rebuilt only on a real
                // change.
                if (_settingLogToMethod == value)
                    return;

                _settingLogToMethod = value;
                OnSettingLogToMethodChanged();
            }
        }

        private static LogToFactory.LogToType _settingLogToMethod = DefaultSettingLogToMethod;

        private static void OnSettingLogToMethodChanged()
        {
            if (SettingLogToMethodChanged != null)
                SettingLogToMethodChanged();
        }

        #endregion

        private static LogToFactory.LogToType DefaultSettingLogToMethod
        {
            get
            {
                // Debug builds of this assembly log to both file and user by default; release
                // builds log to file only.
                return (Assembly.GetExecutingAssembly().IsDebug()) 
                    ? LogToFactory.LogToType.LogToFile | LogToFactory.LogToType.LogToUser : LogToFactory.LogToType.LogToFile;
            }
        }

        public LogAdapter()
        {
            SettingLogToMethodChanged = UpdateLogToMethod;

            UpdateLogToMethod();
        }

        private void UpdateLogToMethod()
        {
            // The old sinks are released before new ones are created for the same targets.
            Dispose();
            LoadLogToDlls();

            PostLog(new LogContent(ApplicationType.Framework, LogCategoryType.Log.ToString(), LogSeverityType.DebugInfo, "New LogToType updated: " + SettingLogToMethod));
        }

        private void LoadLogToDlls()
        {
            // The list exists before any sink is created, so a creation error is posted to the
            // sinks already made earlier in this loop.
            _iLogContracts = new List<ILogServiceContract>();
            foreach (LogToFactory.LogToType lLogToType in Enum.GetValues(typeof(LogToFactory.LogToType)))
            {
                // Each enum value whose bits are all set in the setting gets its own sink, created
                // in enum value order.
                if (ContainsLogToType(lLogToType))
                {
                    // Create the log.
                    ILogServiceContract lILogContract = null;
                    try
                    {
                        lILogContract = LogToFactory.Create(lLogToType);
                    }
                    catch (Exception ex)
                    {
                        PostLog(new LogContent(ApplicationType.Framework, LogCategoryType.Log.ToString(), LogSeverityType.Error, string.Format("{0} not properly initialized.", lLogToType.ToString()), ex));
                        lILogContract = null;
                    }

                    // Add it to the list of log type.
                    if (lILogContract != null)
                        _iLogContracts.Add(lILogContract);
                }
            }
        }

        private bool ContainsLogToType(LogToFactory.LogToType pLogToType)
        {
            return SettingLogToMethod.HasFlag(pLogToType);
        }

        #region ILogContract implementation

        public string LogFileName
        {
            get
            {
                // Returns the file name of the first LogToFile sink, or null when there are no
                // sinks, the file flag is off, or no such sink was created.
                if (_iLogContracts == null || _iLogContracts.Count <= 0)
                    return null;

                if (!ContainsLogToType(LogToFactory.LogToType.LogToFile))
                    return null;

                foreach(ILogServiceContract lILogContract in _iLogContracts)
                {
                    if (lILogContract == null)
                        continue;

                    if (!(lILogContract is LogToFile.LogToFile))
                        continue;

                    return lILogContract.LogFileName;
                }

                return null;
            }
        }

        public void PostLog(LogContent pLogContent)
        {
            // Sinks receive the entry in list order; after Dispose nothing is posted.
            if (_iLogContracts != null)
                _iLogContracts.ForEach((ILogServiceContract lILogContract) => lILogContract.PostLog(pLogContent));
        }

        public void Dispose()
        {
            if (_iLogContracts != null)
                _iLogContracts.ForEach((ILogServiceContract lILogContract) => lILogContract.Dispose());

            _iLogContracts = null;
        }

        #endregion

    }
}
