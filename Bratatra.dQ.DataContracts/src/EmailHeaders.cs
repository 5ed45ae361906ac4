namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Defines the different email headers.
    /// </summary>
    public static class EmailHeaders
    {
        /// <summary>
        /// Represents the directQuarantine header.
        /// </summary>
        public const string DqToken = "X-dQ-Token";
        /// <summary>
        /// Represents the directQuarantine authenticator header.
        /// </summary>
        public const string DqAuthenticator = "X-dQ-Authenticator";
        /// <summary>
        /// Represents the authentication email's subject.
        /// </summary>
        public const string Subject = "Authentication email";
    }
}
