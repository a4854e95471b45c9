using Newtonsoft.Json;

namespace Gallerel.Agent.FileFolder.Models.Legacy
{
    /// <summary>
    /// Transfer.
    /// </summary>
    public class Transfer
    {
        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>
        /// The size.
        /// </value>
        public long Size{ get; set; }
        /// <summary>
        /// Gets or sets the source URI.
        /// </summary>
        /// <value>
        /// The source URI.
        /// </value>
        public string SourceUri{ get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the target URI.
        /// </summary>
        /// <value>
        /// The target URI.
        /// </value>
        public string TargetUri{ get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>
        /// The type of the content.
        /// </value>
        public string ContentType{ get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        public string Format{ get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name{ get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        [JsonConverter(typeof(Base64DataConverter))]
        public byte[] Content{ get; set; } = System.Array.Empty<byte>();
    }
}
