using System.Collections.Generic;

namespace Bratatra.Framework.Core.Utility.Collections
{
    /// <summary>
    /// A read-only view over a dictionary.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyDictionary{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="pDictionary">The wrapped dictionary.</param>
        public ReadOnlyDictionary(IDictionary<TKey, TValue> pDictionary)
            : base(pDictionary)
        {
        }
    }
}
