using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Use of a resource (a noise monitoring terminal identified by its serial) at a location,
    /// with its validation results (<see cref="RootTenantBaseInfo"/>).
    /// </summary>
    public class ResourceUseV1 : RootTenantBaseInfo
    {
        /// <summary>
        /// Gets or sets the resource identifier.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the resource.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the resource.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the details of the resource may be shown.
        /// </summary>
        [XmlAttribute]
        public bool ShowDetails { get; set; }

        /// <summary>
        /// Gets or sets the location at which the resource is used.
        /// </summary>
        public LocationV1 Location { get; set; }

        /// <summary>
        /// Gets or sets the tenant owning the resource.
        /// </summary>
        public TenantV1 Tenant { get; set; }

        /// <summary>
        /// Gets or sets the site of the location.
        /// </summary>
        public SiteV1 Site { get; set; }

        /// <summary>
        /// Gets or sets the binding of the resource to its location.
        /// </summary>
        public BindingV1 Binding { get; set; }

        /// <summary>
        /// Gets or sets the other resources bound to the same location.
        /// </summary>
        public List<OtherResourceV1> OtherResources { get; set; }

        /// <summary>
        /// Gets or sets the validation results for the resource.
        /// </summary>
        public List<ValidationResultV1> ValidationResults { get; set; }
    }
}
