/// <summary>
/// Components of the Gallerel Platform/API.
/// </summary>
namespace Gallerel.Contracts.Logging
{
    /// <summary>
    /// DTO containing error message information.
    /// </summary>
    public class LogReceiptErrorMessageDto
    {
        /// <summary>
        /// The Title of the error message to be presented for presentation.
        /// </summary>
        /// <example>"Mapping errors"</example>
        public string Title { get; set; }

        /// <summary>
        /// The detailed error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The Code property.
        /// </summary>
        public string Code { get; set; }
    }
}
