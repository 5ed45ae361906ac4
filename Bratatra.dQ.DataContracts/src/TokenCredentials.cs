/*
 * Carries a required authenticator and token as a serialized data contract and gives them value
 * equality: instances are equal when both strings match, and equal instances hash alike.
 */
using System.Runtime.Serialization;

namespace Bratatra.dQ.DataContracts
{
    [DataContract()]
    public class TokenCredentials
    {
        [DataMember(Order = 0, IsRequired = true)]
        public string Authenticator { get; set; }

        [DataMember(Order = 1, IsRequired = true)]
        public string Token { get; set; }

        public static bool operator ==(TokenCredentials pOne, TokenCredentials pTwo)
        {
            // Also makes two nulls equal; the object casts below avoid calling this operator
            // recursively.
            if (object.ReferenceEquals(pOne, pTwo)) return true;
            if ((object)pOne == null || (object)pTwo == null)
                return false;

            return pOne.Authenticator == pTwo.Authenticator &&
                   pOne.Token == pTwo.Token;
        }

        public static bool operator !=(TokenCredentials pOne, TokenCredentials pTwo)
        {
            return !(pOne == pTwo);
        }

        public override bool Equals(object pObject)
        {
            if (pObject == null || !(pObject is TokenCredentials)) return false;
            return this == (TokenCredentials)pObject;
        }

        public override int GetHashCode()
        {
            // XORs both hashes, a null string counting as zero, so swapping the two values yields
            // the same hash.
            return (this.Authenticator == null ? 0 : this.Authenticator.GetHashCode())
                ^ (this.Token == null ? 0 : this.Token.GetHashCode());
        }
    }
}
