using System.Collections.Generic;
using System.Linq;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// List extension class.
    /// </summary>
    public static class ListExtension
    {
        /// <summary>
        /// Converts the L generic list to an array.
        /// </summary>
        /// <typeparam name="T">The type.</typeparam>
        /// <param name="pList">The IList.</param>
        /// <returns>An array from a generic list.</returns>
        public static T[] ToArray<T>(List<T> pList)
        {
            // A null list returns null, not an empty array. Callers must tell the two cases apart.
            if (pList != null)
            {
                return pList.ToArray();
            }

            return null;
        }
    }
}
