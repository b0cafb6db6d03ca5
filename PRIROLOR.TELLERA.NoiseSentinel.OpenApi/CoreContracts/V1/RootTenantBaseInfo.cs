using System;
using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1
{
    /// <summary>
    /// Base information for API responses with root data for Tenant (<see cref="RootBaseInfo"/>).
    /// </summary>
    public class RootTenantBaseInfo : RootBaseInfo
    {
        /// <summary>
        /// Gets or sets TenantId.
        /// </summary>
        [XmlAttribute]
        public Guid TenantId { get; set; }

        /// <summary>
        /// Gets or sets tenant key.
        /// </summary>
        [XmlAttribute]
        public string TenantKey { get; set; }
    }
}
