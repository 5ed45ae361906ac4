using System.Runtime.Serialization;

namespace Bratatra.Framework.Core.Configuration
{
    /// <summary>
    /// Describes one setting to a client outside the process.
    /// </summary>
    [DataContract]
    public class SettingDescriptor
    {
        /// <summary>
        /// Gets or sets the path of the setting.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the comment of the setting.
        /// </summary>
        [DataMember]
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the current value, as text.
        /// </summary>
        [DataMember]
        public string Value { get; set; }
    }
}
