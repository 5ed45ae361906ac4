using System.DirectoryServices;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Directory Services PropertyValueCollection extension class.
    /// </summary>
    public static class PropertyValueCollectionExtension
    {
        /// <summary>
        /// Concatenates the values of the PropertyCollection.
        /// </summary>
        /// <param name="pPropertyCollection">The property collection.</param>
        /// <returns>A concatenated string of all the values.</returns>
        public static string ConcatenateValues(this PropertyValueCollection pPropertyCollection)
        {
            // Values are joined with no separator: "a" and "b" give "ab". Null values add nothing.
            string values = string.Empty;
            for (int i = 0; i < pPropertyCollection.Count; i++)
            {
                values += pPropertyCollection[i];
            }
            return values;
        }
    }
}
