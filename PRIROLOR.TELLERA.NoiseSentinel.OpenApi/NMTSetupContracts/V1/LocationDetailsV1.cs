using System.Xml.Serialization;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Changes to the details of a location; only the parts flagged for update are applied.
    /// </summary>
    public class LocationDetailsV1
    {
        /// <summary>
        /// Gets or sets the new geographical position of the location.
        /// </summary>
        public GeoPositionV1 Position { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Position"/> is to be applied.
        /// </summary>
        [XmlAttribute]
        public bool UpdatePosition { get; set; }

        /// <summary>
        /// Gets or sets the new description of the location.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="Description"/> is to be applied.
        /// </summary>
        [XmlAttribute]
        public bool UpdateDescription { get; set; }
    }
}
