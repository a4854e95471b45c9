using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces
{
    /// <summary>
    /// Base marker interface for Destinations
    /// </summary>
    public interface IDestinationBase
    {
        /// <summary>
        /// Gets or sets the message encoding.
        /// </summary>
        /// <value>The message encoding.</value>
        MessageEncodingType? MessageEncoding { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>The body.</value>
        byte[] Body { get; set; }
    }
}
