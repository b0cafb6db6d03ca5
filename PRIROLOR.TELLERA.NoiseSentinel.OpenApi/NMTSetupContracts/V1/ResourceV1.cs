using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Identification of a resource.
    /// </summary>
    public class ResourceV1
    {
        /// <summary>
        /// Gets or sets the serial of the resource.
        /// </summary>
        [XmlAttribute]
        public string Serial { get; set; }

        /// <summary>
        /// Gets or sets the type of the resource.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }
    }
}
