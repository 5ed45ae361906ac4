using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Bratatra.Framework.Core.Utility.Collections
{
    /// <summary>
    /// A read-only view over a list; derived classes reach the wrapped list through List.
    /// </summary>
    public class ReadOnlyList<T> : ReadOnlyCollection<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyList{T}"/> class.
        /// </summary>
        /// <param name="pList">The wrapped list.</param>
        public ReadOnlyList(IList<T> pList)
            : base(pList)
        {
        }

        /// <summary>
        /// Gets the wrapped list.
        /// </summary>
        protected IList<T> List
        {
            get { return Items; }
        }
    }
}
