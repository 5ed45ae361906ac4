using System.Runtime.Serialization;

namespace Bratatra.dQ.Client
{
    /// <summary>
    /// The server's fault for a missing, bad or expired token.
    /// </summary>
    [DataContract(Name = "AuthenticationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
    public class AuthenticationFault
    {
    }

    /// <summary>
    /// The server's fault for an error it met.
    /// </summary>
    [DataContract(Name = "ApplicationFault", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
    public class ApplicationFault
    {
    }
}
