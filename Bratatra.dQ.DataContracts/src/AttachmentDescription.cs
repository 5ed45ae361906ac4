using System.ServiceModel;

namespace Bratatra.dQ.DataContracts
{
    /// <summary>
    /// Holds the basic description of an email attachment.
    /// </summary>
    public class AttachmentDescription
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the attachment.
        /// </summary>
        public string Name
        {
            // This class has no DataContract attribute, so as an attachment list item it is
            // serialized by the data contract serializer's public-member fallback.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the message's size.
        /// </summary>
        public uint Size
        {
            get;
            set;
        }

        #endregion
    }
}
