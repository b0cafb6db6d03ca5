using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1
{
    /// <summary>
    /// Information about a time zone on which a sensor is operating.
    /// </summary>
    public class TimeZoneV1
    {
        /// <summary>
        /// Gets or sets the time zone identifier, as on-line available, for e.g. Europe/Warsaw.
        /// </summary>
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the readable name for current time zone.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }
    }
}
