using System;
using System.Linq;
using System.Text;
using Bratatra.Framework.Core.Exceptions;

namespace Bratatra.Framework.Core.Exceptions
{
    /// <summary>
    /// Base class of any exception specific to bratatra application and framework.
    /// Categories can be specified and it's type could be eigther enum, string or class type.
    /// </summary>
    /// <typeparam name="TCategory">Type of the category. Could be enum, string or class type</typeparam>
	public abstract class BratatraExceptionBase<TCategory> : Exception
    {
        /// <summary>
        /// Default message.
        /// </summary>
        public const string DefaultMessage = "Inner exception caught.";

        /// <summary>
        /// Actual messsage of the exception.
        /// </summary>
        private string _message;

        #region Properties

        /// <summary>
        /// Override the base message.
        /// </summary>
        public override string Message
        {
            // The constructor always sets _message. The base message is only a fallback.
            get { return _message ?? base.Message; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraExceptionBase&lt;TCategory&gt;"/> class with the specified category.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        public BratatraExceptionBase(TCategory pCategory)
            : this(pCategory, string.Empty, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraExceptionBase&lt;TCategory&gt;"/> class with the specified category and message.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        /// <param name="pMessage">The message.</param>
        public BratatraExceptionBase(TCategory pCategory, string pMessage)
            : this(pCategory, pMessage, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraExceptionBase&lt;TCategory&gt;"/> class with the specified category an inner exception.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        /// <param name="pInnerException">The inner exception.</param>
        public BratatraExceptionBase(TCategory pCategory, Exception pInnerException)
            : this(pCategory, DefaultMessage, pInnerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BratatraExceptionBase&lt;TCategory&gt;"/> class with 
        /// the specified category, message and inner exception.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        /// <param name="pMessage">The message.</param>
        /// <param name="pInnerException">The inner exception.</param>
        public BratatraExceptionBase(TCategory pCategory, string pMessage, Exception pInnerException)
            : base(pMessage, pInnerException == null ? null : pInnerException.GetBaseException())
        {
            // The base class receives the innermost exception through GetBaseException, so
            // InnerException is the root cause. The generated text, however, names the exception
            // that was passed in directly.
            _message = GetMessage(pCategory, pMessage, pInnerException);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Generates the message from the category, the message and the inner exception.
        /// </summary>
        /// <param name="pCategory">The category.</param>
        /// <param name="pMessage">The message.</param>
        /// <param name="pInnerException">The inner exception.</param>
        /// <returns>The generated message.</returns>
        private string GetMessage(TCategory pCategory, string pMessage, Exception pInnerException)
        {
            // A new StringBuilder is never null, so the empty-string branch is never taken.
            StringBuilder message = new StringBuilder();
            if (message == null)
            {
                return string.Empty;
            }

            string currentException = string.Empty;
            // String categories get no type-name prefix. With an enum category ErrorKind.Io and
            // message "x", the first line is "ErrorKind - Io: x".
            currentException += typeof(TCategory) == typeof(string) ? string.Empty : typeof(TCategory).Name + " - ";
            // A null category adds nothing. BratatraException passes null, so its text starts
            // directly with the message.
            currentException += pCategory == null ? string.Empty : pCategory.ToString() + ": ";
            currentException += pMessage ?? string.Empty;
            message.Append(currentException);
            // Every line, including the last, ends with a newline.
            message.AppendLine();

            Exception innerException = pInnerException == null ? null : pInnerException;
            if (innerException != null)
            {
                // The inner exception's type name is always written, even when its message is
                // empty.
                string baseInnerException = innerException.GetType().Name + ": ";
                if (!string.IsNullOrEmpty(innerException.Message))
                {
                    baseInnerException += innerException.Message;
                }
                message.Append(baseInnerException);
                message.AppendLine();
            }

            return message.ToString();
        }

        #endregion
    }
}
