/*
 * Holds one validation problem; the validation methods in this library set only Title, usually the
 * failing member name, and Message.
 */
namespace Gallerel.Libraries.Contracts.LogRestApi;

public class LogReceiptErrorMessage
{
    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    public string Title { get; set; }
    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>The message.</value>
    public string Message { get; set; }
    /// <summary>
    /// Gets or sets the code.
    /// </summary>
    /// <value>The code.</value>
    public string Code { get; set; }
}
