using Bratatra.Framework.Core.Exceptions;

namespace Bratatra.Framework.Core.Public.WCF.ClientBase
{
    /// <summary>
    /// Thrown when a request is sent without the function that performs it.
    /// </summary>
    public class BratatraClientBaseInvalidArgumentsException : BratatraException
    {
    }
}
