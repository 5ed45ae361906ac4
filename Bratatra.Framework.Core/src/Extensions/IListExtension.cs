using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// I List extension class.
    /// </summary>
    public static class IListExtension
    {
        /// <summary>
        /// Determines whether the list is empty, i.e. the count equal 0 or null.
        /// </summary>
        /// <param name="pList">The IList.</param>
        /// <returns>
        /// 	<c>true</c> if the IList is null or empty; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNullOrEmpty(IList pList)
        {
            // A null list counts as empty, the same as a count of zero.
            return pList == null ? true : pList.Count <= 0;
        }

        /// <summary>
        /// Adds an object safely. I.e. add the object if it is not null and it is not already contained in the list.
        /// </summary>
        /// <param name="pList">The IList.</param>
        /// <param name="pObjectToAdd">The object to add.</param>
        /// <returns><c>True</c> if the object is added; otherwise nothing is added, hence return <c>false</c>.</returns>
        public static bool AddSafe(this IList pList, object pObjectToAdd)
        {
            // Null is never added. Duplicates are detected with Contains, i.e. Equals. The list
            // itself must not be null.
            if (pObjectToAdd == null || pList.Contains(pObjectToAdd))
            {
                return false;
            }

            pList.Add(pObjectToAdd);
            return true;
        }

        /// <summary>
        /// Removes an object safely. I.e. the object is removed only if it is contains in the list.
        /// </summary>
        /// <param name="pList">The IList.</param>
        /// <param name="pObjectToRemove">The object to remove.</param>
        /// <returns><c>True</c> if the object is removed; otherwise nothing is removed, hence return <c>false</c>.</returns>
        public static bool RemoveSafe(this IList pList, object pObjectToRemove)
        {
            // Returns false rather than throwing when the object is null or absent.
            if (pObjectToRemove == null || pList.Contains(pObjectToRemove) == false)
            {
                return false;
            }

            // Removes only the first matching occurrence. Any further duplicates stay in the list.
            pList.Remove(pObjectToRemove);
            return true;
        }

    }

}
