/*
 * Holds whether the client is authenticated together with the credentials it uses, and gives the
 * pair value equality and a shallow copy. Equality compares the flag and the credentials through
 * the Credentials equality operator. Clone uses MemberwiseClone, so the copy refers to the same
 * Credentials object as the original.
 */
namespace Bratatra.dQ.Client.Authentication {
	using Credential;

	internal class AuthenticationState : System.ICloneable {
		#region Properties
		public bool        Authenticated { get; set; }
		public Credentials Credentials   { get; private set; }
		#endregion
		#region Init
		/// <summary>
		/// Credentials.Default loads the stored setting on first use and can be null when nothing
		/// usable is stored.
		/// </summary>
		public AuthenticationState() {
			Authenticated = false;
			Credentials   = Credentials.Default;
		}

		public AuthenticationState(
		  bool        authenticated,
		  Credentials credentials) {
			Authenticated = authenticated;
			Credentials   = credentials;
		}
		#endregion
		#region Operators
		public static bool operator ==(
		  AuthenticationState pOne,
		  AuthenticationState pTwo) {
			if (System.Object.ReferenceEquals(pOne, pTwo)) {
				return true;
			}

			// The casts to object keep these null checks from calling this operator again.
			if (((object)pOne == null) || ((object)pTwo== null)) {
				return false; 
			}

		    return ((pOne.Authenticated == pTwo.Authenticated) &&
			        (pOne.Credentials   == pTwo.Credentials));
		}

		public static bool operator !=(
		  AuthenticationState pOne, 
		  AuthenticationState pTwo) {
			return !(pOne == pTwo);
		}

		public override bool Equals(
		  object pObject) {
			if ((pObject == null) || !(pObject is AuthenticationState)) {
				return false;
			}

			return this == (AuthenticationState)pObject;
		}

		public override int GetHashCode() {
			// A missing Credentials contributes 0, so a state with no credentials hashes to the
			// flag's hash alone.
			return Authenticated.GetHashCode()             ^
			       (Credentials == default(Credentials)   ? 0 : Credentials.GetHashCode());
		}
		#endregion
		#region ICloneable
		object System.ICloneable.Clone() {
			return Clone();
		}

		public AuthenticationState Clone() {
			return (AuthenticationState)MemberwiseClone();
		}
		#endregion
	}
}
