using System;
using Bratatra.Framework.Core.Exceptions;

namespace Bratatra.Framework.Core.Exceptions
{
    /// <summary>
    /// Exception category = String
    /// String base exception used in Bratatra product. It's category is of therefore of type string.
    /// </summary>
    public class BratatraException : BratatraExceptionBase<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraException"/> class.
        /// </summary>
        public BratatraException()
            : base((string)(null))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraException"/> class.
        /// </summary>
        /// <param name="pMessage">The message.</param>
        public BratatraException(string pMessage)
            : base((string)(null), pMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraException"/> class.
        /// </summary>
        /// <param name="pInnerException">The inner exception.</param>
        public BratatraException(Exception pInnerException)
            : base((string)(null), "Inner exception caught.", pInnerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraException"/> class.
        /// </summary>
        /// <param name="pMessage">The message.</param>
        /// <param name="pInnerException">The inner exception.</param>
        public BratatraException(string pMessage, Exception pInnerException)
            : base((string)(null), pMessage, pInnerException)
        {
        }
    }
}
