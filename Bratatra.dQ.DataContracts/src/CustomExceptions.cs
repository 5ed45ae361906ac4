using System.ServiceModel;

namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Database Exceptions.
    /// </summary>
    public class DatabaseException : FaultException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseException"/> class.
        /// </summary>
        public DatabaseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public DatabaseException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Exception occuring upon modus failure.
    /// </summary>
    public class ModusFailureException : FaultException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModusFailureException"/> class.
        /// </summary>
        public ModusFailureException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModusFailureException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public ModusFailureException(string message)
            : base(message)
        {
        }
    }
}
