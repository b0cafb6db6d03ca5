using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Site to which a location belongs.
    /// </summary>
    public class SiteV1
    {
        /// <summary>
        /// Gets or sets the name of the site.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
    }
}
