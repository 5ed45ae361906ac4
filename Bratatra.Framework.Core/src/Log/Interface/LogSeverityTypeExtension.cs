/*
 * Ranks log severities in a fixed order, from FatalError through Error, Warning, Info, DebugInfo
 * and Performance down to Null, and returns the top or bottom one present in a list. Highest and
 * Lowest share the same guards: a null list is rejected, an empty list gives Null, and the enum is
 * checked for members outside the seven ranked ones before any ranking is done.
 */
using System;
using System.Collections.Generic;
using Bratatra.Framework.Core.Extensions;

namespace Bratatra.Framework.Core.Log.Interface
{
    /// <summary>
    /// An extension to the LogSeverityType enum.
    /// </summary>
    public static class LogSeverityTypeExtension
    {
        private const string InvalidCastExceptionMessage = "Unknown LogSeverityType value.";

        /// <summary>
        /// True when LogSeverityType has a member the switch below does not name, so the hard-coded
        /// order in Highest and Lowest would not cover it; the getter rebuilds the member list on
        /// every read.
        /// </summary>
        private static bool IsEnumValueMissing
        {
            get
            {
                List<LogSeverityType> tSeverityTypes = EnumExtension.GetMembers<LogSeverityType>();
                // A null or empty member list skips the loop and reports nothing missing.
                if (tSeverityTypes != null && tSeverityTypes.Count > 0)
                {
                    foreach (LogSeverityType logSeverityType in tSeverityTypes)
                    {
                        switch (logSeverityType)
                        {
                            case LogSeverityType.Null:
                            case LogSeverityType.FatalError:
                            case LogSeverityType.Error:
                            case LogSeverityType.Warning:
                            case LogSeverityType.Info:
                            case LogSeverityType.DebugInfo:
                            case LogSeverityType.Performance:
                                break;
                            // The first unlisted member ends the scan at once.
                            default:
                                return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Get the highest priority severity in the given list.
        /// </summary>
        /// <param name="pLogSeverities">The list of severities to parse.</param>
        /// <returns>The highest priority severity.</returns>
        public static LogSeverityType Highest(this List<LogSeverityType> pLogSeverities)
        {
            if (pLogSeverities == null) throw new ArgumentException("Null list of log severities.");
            // An empty list has no severity to rank, so Null stands for none.
            if (pLogSeverities.Count <= 0) return LogSeverityType.Null;
            // Runs after the empty case, so an empty list returns Null even when the enum has an
            // unranked member.
            if (IsEnumValueMissing) throw new InvalidCastException(InvalidCastExceptionMessage);

            // Checks run from highest down, so the first match wins; for example {Info, Warning,
            // Performance} fails the FatalError and Error checks and returns Warning.
            if (pLogSeverities.Contains(LogSeverityType.FatalError)) return LogSeverityType.FatalError;
            if (pLogSeverities.Contains(LogSeverityType.Error)) return LogSeverityType.Error;
            if (pLogSeverities.Contains(LogSeverityType.Warning)) return LogSeverityType.Warning;
            if (pLogSeverities.Contains(LogSeverityType.Info)) return LogSeverityType.Info;
            if (pLogSeverities.Contains(LogSeverityType.DebugInfo)) return LogSeverityType.DebugInfo;
            if (pLogSeverities.Contains(LogSeverityType.Performance)) return LogSeverityType.Performance;
            if (pLogSeverities.Contains(LogSeverityType.Null)) return LogSeverityType.Null;

            // Reached only when the list holds none of the seven ranked values, such as an integer
            // cast to LogSeverityType that names no member.
            throw new InvalidCastException(InvalidCastExceptionMessage);
        }

        /// <summary>
        /// Get the lowest priority severity in the given list.
        /// </summary>
        /// <param name="pLogSeverities">The list of severities to parse.</param>
        /// <returns>The lowest priority severity.</returns>
        public static LogSeverityType Lowest(this List<LogSeverityType> pLogSeverities)
        {
            if (pLogSeverities == null) throw new ArgumentException("Null list of log severities.");
            if (pLogSeverities.Count <= 0) return LogSeverityType.Null;
            if (IsEnumValueMissing) throw new InvalidCastException(InvalidCastExceptionMessage);

            // Same order reversed, so {Info, Warning, Performance} returns Performance here, and
            // any list containing Null returns Null.
            if (pLogSeverities.Contains(LogSeverityType.Null)) return LogSeverityType.Null;
            if (pLogSeverities.Contains(LogSeverityType.Performance)) return LogSeverityType.Performance;
            if (pLogSeverities.Contains(LogSeverityType.DebugInfo)) return LogSeverityType.DebugInfo;
            if (pLogSeverities.Contains(LogSeverityType.Info)) return LogSeverityType.Info;
            if (pLogSeverities.Contains(LogSeverityType.Warning)) return LogSeverityType.Warning;
            if (pLogSeverities.Contains(LogSeverityType.Error)) return LogSeverityType.Error;
            if (pLogSeverities.Contains(LogSeverityType.FatalError)) return LogSeverityType.FatalError;

            throw new InvalidCastException(InvalidCastExceptionMessage);
        }
    }
}
