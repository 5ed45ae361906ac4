using System;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="string"/> class.
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Determines whether the specified <see cref="string"/> object is empty.
        /// </summary>
        /// <param name="pString">The string to test.</param>
        /// <returns>True if no character; otherwise, false.</returns>
        public static bool IsEmpty(this string pString)
        {
            if (pString == null) throw new ArgumentException("Null string.");
            // An empty string returns true; whitespace returns false.
            return pString == string.Empty;
        }

        /// <summary>
        /// If pString is not null, removes all leading and trailing white-space characters from the current string.
        /// Otherwise returns string.Empty.
        /// </summary>
        /// <param name="pString">The string to trim or empty.</param>
        public static string TrimNeverNull(this string pString)
        {
            return pString != null ? pString.Trim() : string.Empty;
        }

        /// <summary>
        /// Capitalizes the first letter in the specified string.
        /// </summary>
        /// <param name="pString">The string to capitalize first letter.</param>
        public static string CapitalizeFirstLetter(this string pString)
        {
            if (string.IsNullOrEmpty(pString)) return pString;
            // Uses the current culture, so under a Turkish culture "i" becomes dotted "İ".
            return pString.Length != 1 ? (pString.Substring(0, 1).ToUpper() + pString.Substring(1, pString.Length - 1)) : pString.ToUpper();
        }

        /// <summary>
        /// Inserts the specified string in the specified string to add at the start.
        /// </summary>
        /// <param name="pString">The string to update.</param>
        /// <param name="pToAdd">The string to add.</param>
        /// <returns>The formated string.</returns>
        public static string InsertAtStart(this string pString, string pToAdd)
        {
            return Insert(pString, 0, pToAdd);
        }

        /// <summary>
        /// Inserts the specified string in the specified string to add at the end.
        /// </summary>
        /// <param name="pString">The string to update.</param>
        /// <param name="pToAdd">The string to add.</param>
        /// <returns>The formated string.</returns>
        public static string InsertAtEnd(this string pString, string pToAdd)
        {
            // A null pString with a non-empty pToAdd throws NullReferenceException in Insert.
            return Insert(pString, pString == null ? 0 : pString.Length, pToAdd);
        }

        /// <summary>
        /// Inserts the specified string in the specified string to add at the specified index.
        /// </summary>
        /// <param name="pString">The string to update.</param>
        /// <param name="pIndex">The index in the string to update.</param>
        /// <param name="pToAdd">The string to add.</param>
        /// <returns>The formated string.</returns>
        private static string Insert(this string pString, int pIndex, string pToAdd)
        {
            // A null or empty addition returns pString unchanged, even when pString is null.
            return string.IsNullOrEmpty(pToAdd) ? pString : pString.Insert(pIndex, pToAdd);
        }

        /// <summary>
        /// Removes the last letter in the specified string.
        /// </summary>
        /// <param name="pString">The string to remove last letter.</param>
        /// <returns>The formated string.</returns>
        public static string RemoveLastLetter(this string pString)
        {
            if (pString == null) throw new ArgumentException("Null string.");
            // An empty string throws ArgumentOutOfRangeException, since length minus one is -1.
            return pString.Substring(0, pString.Length - 1);
        }

        /// <summary>
        /// Removes the specified string in the specified string to remove at the start.
        /// </summary>
        /// <param name="pString">The string to update.</param>
        /// <param name="pToRemove">The string to remove.</param>
        /// <returns>The formated string.</returns>
        public static string RemoveFromStart(this string pString, string pToRemove)
        {
            return Remove(pString, 0, pToRemove, true);
        }

        /// <summary>
        /// Removes the specified string in the specified string to remove at the end.
        /// </summary>
        /// <param name="pString">The string to update.</param>
        /// <param name="pToRemove">The string to remove.</param>
        /// <returns>The formated string.</returns>
        public static string RemoveFromEnd(this string pString, string pToRemove)
        {
            // The index is computed before EndsWith is checked; when the suffix does not match,
            // Remove returns before the index is used, so a negative index is never applied.
            return Remove(pString, pString == null || pToRemove == null ? -1 : (pString.Length - pToRemove.Length), pToRemove, false);
        }

        /// <summary>
        /// Removes the specified string in the specified string to remove at the specified index.
        /// </summary>
        /// <param name="pString">The string to update.</param>
        /// <param name="pIndex">The index to remove string at.</param>
        /// <param name="pToRemove">The string to remove.</param>
        /// <param name="pFromStart">Sets whether is a remove from start action or a remove from end action.</param>
        /// <returns>The formated string.</returns>
        private static string Remove(this string pString, int pIndex, string pToRemove, bool pFromStart)
        {
            if (pString == null) throw new ArgumentException("Null string.");
            if (pString.Length == 0 || string.IsNullOrEmpty(pToRemove)) return pString;

            // StartsWith and EndsWith use current-culture comparison, but Remove cuts by the
            // length of pToRemove; with culture-equal text of another length the cut may be wrong.
            bool lBeginsWith = pFromStart ? pString.StartsWith(pToRemove) : pString.EndsWith(pToRemove);

            if (!lBeginsWith)
            {
                // In the end case the message reads "does not end with the string to remove"; in
                // the start case the second word is "add".
                var lTexts = pFromStart ? new[] { "start", "add" } : new[] { "end", "remove" };

                FrameworkLogManager.This.PostLog(
                    LogCategoryType.Core,
                    LogSeverityType.Warning,
                    string.Format(
                        "'{0}' doesnot {1} with the string to {2}: '{3}'.",
                        pString,
                        lTexts[0],
                        lTexts[1],
                        pToRemove));

                return pString;
            }

            return pString.Remove(pIndex, pToRemove.Length);
        }

        /// <summary>
        /// Replaces each backslash char with slash one.
        /// </summary>
        /// <param name="pFolderPath">The folder path with backslashes.</param>
        /// <returns>The folder path with slashes.</returns>
        public static string ConvertBackSlashesToSlashes(this string pFolderPath)
        {
            return ConvertSlashes(pFolderPath, true);
        }

        /// <summary>
        /// Replaces each slash char with backslash one.
        /// </summary>
        /// <param name="pWebPath">The web path with slashes.</param>
        /// <returns>The folder path with backslashes.</returns>
        public static string ConvertSlashesToBackSlashes(this string pWebPath)
        {
            return ConvertSlashes(pWebPath, false);
        }

        /// <summary>
        /// Replaces each slash or backslash char acccording to a direction.
        /// </summary>
        /// <param name="pPath">The path to convert in an alternative slashing way.</param>
        /// <param name="pBackSlashToSlash">The convert direction.</param>
        /// <returns>The folder path with slashes instead of backslashes or with backslashes instead of slashes, according to the direction.</returns>
        private static string ConvertSlashes(this string pPath, bool pBackSlashToSlash)
        {
            if (pPath == null) throw new ArgumentException("Null path.");

            string lSlashOrBackSlashToRemove;
            string lSlashOrBackSlashToReplaceWith;

            if (pBackSlashToSlash)
            {
                lSlashOrBackSlashToRemove = "\\";
                lSlashOrBackSlashToReplaceWith = "/";
            }
            else
            {
                lSlashOrBackSlashToRemove = "/";
                lSlashOrBackSlashToReplaceWith = @"\";
            }

            string lPath = pPath;
            // The Contains check only avoids the Replace call; the result is the same without it.
            if (pPath.Contains(lSlashOrBackSlashToRemove)) lPath = pPath.Replace(lSlashOrBackSlashToRemove, lSlashOrBackSlashToReplaceWith);

            return lPath;
        }

        /// <summary>
        /// Adds a char at the end of the specified string.
        /// </summary>
        /// <param name="pString">The string to add end char at.</param>
        /// <param name="pCharToAdd">The char to add to the end of the string.</param>
        /// <param name="pAddIfAlreadyThere">A flag to indicate if the operation should be done or not if the end char already exists.</param>
        /// <returns>The formated string.</returns>
        public static string InsertCharAtEnd(this string pString, char pCharToAdd, bool pAddIfAlreadyThere)
        {
            if (pString == null) throw new ArgumentException("Null string.");

            // When pAddIfAlreadyThere is true the char is always appended, so "a/" with '/'
            // becomes "a//".
            if (pAddIfAlreadyThere || !pString.EndsWith(pCharToAdd.ToString())) return pString.InsertAtEnd(pCharToAdd.ToString());
            return pString;
        }
    }
}
