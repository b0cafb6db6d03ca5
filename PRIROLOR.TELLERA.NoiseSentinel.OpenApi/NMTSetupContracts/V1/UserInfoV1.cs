using System;
using System.Xml.Serialization;
using PRIROLOR.TELLERA.NoiseSentinel.OpenApi.CoreContracts.V1;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Information about the signed-in user (<see cref="RootBaseInfo"/>).
    /// </summary>
    public class UserInfoV1 : RootBaseInfo
    {
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the user to display.
        /// </summary>
        [XmlAttribute]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the e-mail address of the user.
        /// </summary>
        [XmlAttribute]
        public string Email { get; set; }
    }
}
