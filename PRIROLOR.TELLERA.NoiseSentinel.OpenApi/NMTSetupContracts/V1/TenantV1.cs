using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Tenant owning a resource.
    /// </summary>
    public class TenantV1
    {
        /// <summary>
        /// Gets or sets the name of the tenant.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the tenant key.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }
    }
}
