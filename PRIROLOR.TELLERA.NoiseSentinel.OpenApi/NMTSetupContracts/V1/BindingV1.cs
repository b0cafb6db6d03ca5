using System;
using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Binding of a resource to a location for a period of time.
    /// </summary>
    public class BindingV1
    {
        /// <summary>
        /// Gets or sets the identifier of the bound resource.
        /// </summary>
        [XmlAttribute]
        public Guid ResourceId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the location the resource is bound to.
        /// </summary>
        [XmlAttribute]
        public Guid LocationId { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) from which the binding is valid.
        /// </summary>
        [XmlAttribute]
        public DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) until which the binding is valid, or null when it is open-ended.
        /// </summary>
        public DateTime? End { get; set; }

        /// <summary>
        /// Gets or sets the status of the binding.
        /// </summary>
        [XmlAttribute]
        public string Status { get; set; }
    }
}
