using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Another resource bound to the same location as the requested one.
    /// </summary>
    public class OtherResourceV1
    {
        /// <summary>
        /// Gets or sets the name of the other resource.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the identification of the other resource.
        /// </summary>
        public ResourceV1 Resource { get; set; }

        /// <summary>
        /// Gets or sets the binding of the other resource to the location.
        /// </summary>
        public BindingV1 Binding { get; set; }
    }
}
