using System.Runtime.Serialization;

namespace Bratatra.dQ.Client.UserNamePasswordAuthenticator
{
    /// <summary>
    /// A user name and the password encrypted with the server's public key.
    /// </summary>
    [DataContract(Name = "UserNamePasswordCredentials", Namespace = "http://schemas.datacontract.org/2004/07/Bratatra.dQ.Server.WCFContracts")]
    public class UserNamePasswordCredentials
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
