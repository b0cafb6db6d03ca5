using System;
using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1
{
    /// <summary>
    /// Contains basic information for any supported return type.
    /// </summary>
    public abstract class RootBaseInfo
    {
        /// <summary>
        /// Gets or sets time when response was generated.
        /// </summary>
        [XmlAttribute]
        public DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets version of host.
        /// </summary>
        [XmlAttribute]
        public string HostVersion { get; set; }

        /// <summary>
        /// Gets or sets time in milliseconds that has been required to process this response.
        /// </summary>
        [XmlAttribute]
        public long ProcessingTime { get; set; }
    }
}
