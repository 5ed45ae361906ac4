/*
 * Persists a string-to-string map between runs by flattening each pair into one "key|value" string
 * inside a one-element settings array. Default calls Load on first read and keeps the result, but
 * a null result is not kept, so every read retries Load until something is stored or Default is
 * assigned. TrySave writes the current map back through ConfigurationInterop. Only Load sets
 * Source, and it sets it to Cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratatra.dQ.Client.Extensions;
using Bratatra.Framework.Core.Configuration;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.dQ.Client.Synchronization
{
    /// <summary>
    /// The map of quarantine ids to the EntryIDs of their items, kept in the settings between runs.
    /// </summary>
    internal class QtModusIDsTracking
    {
        private const string QtModusIDsSettingPath = "directQuarantine.QtModusIDs";
        private const char Separator = '|';

        private static QtModusIDsTracking _default;

        /// <summary>
        /// The stored map, loaded on first read; null when nothing is stored.
        /// </summary>
        public static QtModusIDsTracking Default
        {
            get
            {
                if (_default == null)
                {
                    _default = Load();
                }
                return _default;
            }
            set { _default = value; }
        }

        [Setting(QtModusIDsSettingPath, ReadOnly = true)]
        public static QtModusIDsContainer[] SettingQtModusIDsContainer { get; set; } = new QtModusIDsContainer[0];

        public Dictionary<string, string> QtModusIDs { get; set; }

        public QtModusIdsTrackingSource Source { get; private set; }

        private static QtModusIDsTracking Load()
        {
            // Anything but exactly one container holding a non-null array counts as nothing
            // stored, and Load then gives null.
            if (SettingQtModusIDsContainer == null || SettingQtModusIDsContainer.Length != 1 || SettingQtModusIDsContainer[0].QtModusIDs == null)
            {
                return null;
            }

            // Strings that don't split into exactly two parts are skipped: "a|b|c" gives three
            // parts and is dropped. A repeated key makes ToDictionary throw, and TrySave's catch
            // does not cover Load.
            return new QtModusIDsTracking
            {
                Source = QtModusIdsTrackingSource.Cached,
                QtModusIDs = SettingQtModusIDsContainer[0].QtModusIDs
                    .Select(lPair => lPair.Split(Separator))
                    .Where(lPair => lPair.Length == 2)
                    .ToDictionary(lPair => lPair[0], lPair => lPair[1])
            };
        }

        /// <summary>
        /// Stores the map; failures are logged.
        /// </summary>
        public void TrySave()
        {
            try
            {
                // A null map is stored as an empty array, which Load later reads back as an empty
                // map rather than null.
                var lContainer = new QtModusIDsContainer
                {
                    QtModusIDs = (QtModusIDs ?? new Dictionary<string, string>()).Select(lPair => lPair.Key + Separator + lPair.Value).ToArray()
                };
                ConfigurationInterop.SetSettingValue(QtModusIDsSettingPath, new[] { lContainer }, true);
            }
            catch (Exception lException)
            {
                LogManager.This.PostError(LogCategoryType.Synchronization, "SaveQtModusIDs", lException);
            }
        }
    }
}
