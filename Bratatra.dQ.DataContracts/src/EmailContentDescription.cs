using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Holds the description of an email.
    /// </summary>
    [DataContract]
    public class EmailContentDescription
    {
        #region Properties

        /// <summary>
        /// Gets or sets the email headers.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        public Dictionary<string, string> Headers
        {
            // Because every member is IsRequired, deserialization fails if the peer omits any of
            // them; a null value is still allowed.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the email body.
        /// </summary>
        [DataMember(Order = 1, IsRequired = true)]
        public string Body
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the email attachments.
        /// </summary>
        [DataMember(Order = 2, IsRequired = true)]
        public List<AttachmentDescription> Attachements
        {
            // The misspelt property name is part of the wire contract, so renaming it breaks
            // compatibility with existing clients and servers.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the format of the body.
        /// </summary>
        [DataMember(Order = 3, IsRequired = true)]
        public BodyFormat BodyFormat
        {
            // An undeclared numeric value cannot be serialized, so both sides need the same set of
            // members.
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Represents the different formats of the email's content.
    /// </summary>
    public enum BodyFormat
    {
        /// <summary>
        /// Unknow format.
        /// </summary>
        Unknown,
        /// <summary>
        /// Plain text format.
        /// </summary>
        TextPlain,
        /// <summary>
        /// HTML format.
        /// </summary>
        HTML
    }
}
