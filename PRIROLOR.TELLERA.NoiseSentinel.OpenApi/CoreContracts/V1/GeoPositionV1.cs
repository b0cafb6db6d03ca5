using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1
{
    /// <summary>
    /// Geographical position.
    /// </summary>
    public class GeoPositionV1
    {
        /// <summary>
        /// Gets or sets Latitude.
        /// </summary>
        [XmlAttribute]
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets Longitude.
        /// </summary>
        [XmlAttribute]
        public double Longitude { get; set; }
    }
}
