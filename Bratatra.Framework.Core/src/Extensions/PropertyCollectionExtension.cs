using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Bratatra.Framework.Core.Extensions;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Directory Services PropertyCollection extension class.
    /// </summary>
    public static class PropertyCollectionExtension
    {
        /// <summary>
        /// Gets all the keys contained in pPropertyCollection.
        /// </summary>
        /// <param name="pPropertyCollection">The property collection.</param>
        /// <returns>The keys of pPropertyCollection.</returns>
        public static List<string> GetKeys(this PropertyCollection pPropertyCollection)
        {
            // Every property name is upper-cased with the current culture, so callers must compare
            // against upper-case keys.
            List<string> list = new List<string>();
            foreach (PropertyValueCollection propertyValue in pPropertyCollection)
            {
                list.Add(propertyValue.PropertyName.ToUpper());
            }
            return list;
        }
    }
}
