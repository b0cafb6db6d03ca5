using System.Collections.Generic;
using System.Xml.Serialization;

namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Result of one validation of a resource, with the actions that can be taken on it.
    /// </summary>
    public class ValidationResultV1
    {
        /// <summary>
        /// Gets or sets the key identifying the validation within the resource.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the subtitle.
        /// </summary>
        [XmlAttribute]
        public string SubTitle { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        [XmlAttribute]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the Url of an image illustrating the result.
        /// </summary>
        [XmlAttribute]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the details of the result may be shown.
        /// </summary>
        [XmlAttribute]
        public bool ShowDetails { get; set; }

        /// <summary>
        /// Gets or sets the status of the result.
        /// </summary>
        [XmlAttribute]
        public ValidationResultStatusV1 Status { get; set; }

        /// <summary>
        /// Gets or sets the actions that can be taken on the result.
        /// </summary>
        public List<ValidationActionV1> Actions { get; set; }
    }
}
