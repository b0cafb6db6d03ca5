using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Action that can be taken on a validation result.
    /// </summary>
    public class ValidationActionV1
    {
        /// <summary>
        /// Gets or sets the kind of action.
        /// </summary>
        [XmlAttribute]
        public ValidationActionKindV1 Kind { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the target of the action (Url, phone number or e-mail address).
        /// </summary>
        [XmlAttribute]
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the subject of a message to send.
        /// </summary>
        [XmlAttribute]
        public string SubjectContent { get; set; }

        /// <summary>
        /// Gets or sets the body of a message to send.
        /// </summary>
        [XmlAttribute]
        public string BodyContent { get; set; }
    }
}
