using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1
{
    /// <summary>
    /// Link to Url.
    /// </summary>
    public class LinkV1
    {
        /// <summary>
        /// Gets or sets Url target for this link.
        /// </summary>
        [XmlAttribute]
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets type of this link.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }
    }
}
