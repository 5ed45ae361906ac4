using System;
using System.Collections.Generic;

namespace Bratatra.Framework.Core.Extensions
{
    public static class StringArrayExtension
    {
        /// <summary>
        /// Converts all members of an array of strings to lower case.
        /// </summary>
        /// <param name="pStrings">The specified array of strings.</param>
        /// <returns> A lower case array of strings.</returns>
        public static string[] ToLower(this string[] pStrings)
        {
            // A null element throws NullReferenceException; lowering uses the current culture.
            if (pStrings == null) throw new ArgumentException("Null array of strings.");

            List<string> lNames = new List<string>();
            foreach (string lName in pStrings) lNames.Add(lName.ToLower());

            return lNames.ToArray();
        }

        /// <summary>
        /// Removes all duplicated string in a array of strings.
        /// </summary>
        /// <param name="pStrings">The array of strings.</param>
        /// <returns>An array of strings where duplicated strings have been excluded.</returns>
        public static string[] ExcludeDoublons(this string[] pStrings)
        {
            if (pStrings == null) throw new ArgumentException("Null array of strings.");

            List<string> lNames = new List<string>();

            // Order of first occurrence is kept, and the Contains lookup makes this quadratic in
            // length.
            foreach (string lName in pStrings)
                if (!lNames.Contains(lName)) lNames.Add(lName);

            return lNames.ToArray();
        }

        /// <summary>
        /// Indicates whether the specified array of <see cref="string"/> is equal to an other.
        /// </summary>
        /// <param name="pThisStrings">A first array of strings to compare.</param>
        /// <param name="pStrings">A second array of strings to compare.</param>
        /// <returns>True if they match; otherwise, false.</returns>
        public static bool EqualsTo(this string[] pThisStrings, string[] pStrings)
        {
            if (pThisStrings == null) throw new ArgumentException("Null array of strings.");
            // The two arrays are compared by ordinal value, element by element.
            return Equals(pThisStrings, pStrings);
        }

        /// <summary>
        /// Indicates whether the specified array of <see cref="string"/> is equal to an other.
        /// </summary>
        /// <param name="pStrings1">A first array of strings to compare.</param>
        /// <param name="pStrings2">A second array of strings to compare.</param>
        /// <returns>True if they match; otherwise, false.</returns>
        public static bool Equals(string[] pStrings1, string[] pStrings2)
        {
            // Two null arrays count as equal, and one null array differs from an empty one.
            if (pStrings1 == null && pStrings2 == null) return true;
            if (pStrings1 == null || pStrings2 == null || pStrings1.Length != pStrings2.Length) return false;

            for (int lIterator = 0; lIterator < pStrings2.Length; lIterator++)
                if (pStrings1[lIterator] != pStrings2[lIterator]) return false;

            return true;
        }
    }
}
