namespace Bratatra.dQ.Client.Authentication 
{
    using System;

    /// <summary>
    /// Represents an error getting user cached credentials while authenticated. 
    /// </summary>
    internal class UnableToLoadCredentialsException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnableToLoadCredentialsException"/> class.
        /// </summary>
        public UnableToLoadCredentialsException() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnableToLoadCredentialsException"/> class with an error message.
        /// </summary>
        /// <param name="message">The message or error description that explains the problem.</param>
        public UnableToLoadCredentialsException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UnableToLoadCredentialsException"/> class with an error message.
        /// </summary>
        /// <param name="message">The message or error description that explains the problem.</param>
        /// <param name="ex">The inner exception of this exception.</param>
        public UnableToLoadCredentialsException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
