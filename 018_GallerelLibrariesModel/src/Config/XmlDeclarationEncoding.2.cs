using System.Linq;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents the encoding value used in an XML declaration.
    /// </summary>
    /// <remarks>
    /// Use the <see cref="None"/> instance to indicate the absence of an encoding value.
    /// </remarks>
    public class XmlDeclarationEncoding
    {
        /// <summary>
        /// Represents the absence of an XML declaration encoding value.
        /// </summary>
        public static readonly XmlDeclarationEncoding None = new XmlDeclarationEncoding();

        /// <summary>
        /// Gets or sets the message encoding type.
        /// </summary>
        public MessageEncodingType? MessageEncodingType { get; set; }

        /// <summary>
        /// Gets or sets an encoding name from the XML declaration that has no matching <see cref="MessageEncodingType"/>.
        /// </summary>
        public string UnsupportedName { get; set; }
    }
}
