using System;
using System.Xml.Serialization;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Location at which a resource is used.
    /// </summary>
    public class LocationV1
    {
        /// <summary>
        /// Gets or sets the location identifier.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the location.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description of the location.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the Url of the picture of the location.
        /// </summary>
        [XmlAttribute]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets the geographical position of the location.
        /// </summary>
        public GeoPositionV1 Position { get; set; }
    }
}
