using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Modals.Contracts;

/// <summary>
/// Base modal
/// </summary>
/// <seealso cref="IBaseModel" />
public abstract class BaseModal : IBaseModel
{

    /// <summary>
    /// Gets or sets the modal identifier.
    /// </summary>
    /// <value>
    /// The modal identifier.
    /// </value>
    public string ModalId { get; set; }
    /// <summary>
    /// Gets or sets the aria labelled by.
    /// </summary>
    /// <value>
    /// The aria labelled by.
    /// </value>
    public string AriaLabelledBy { get; set; }

    /// <summary>
    /// Gets or sets the modal class.
    /// <para>
    /// Default "modal"
    /// </para>
    /// </summary>
    /// <value>
    /// The modal class.
    /// </value>
    public string ModalExpression { get; set; } = "modal";

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>
    /// The title.
    /// </value>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>
    /// The text.
    /// </value>
    public string Text { get; set; }

    /// <summary>
    /// Gets or sets the icon.
    /// </summary>
    /// <value>
    /// The icon.
    /// </value>
    public string Icon { get; set; }

    /// <summary>
    /// Gets or sets the header actions partial.
    /// </summary>
    /// <value>
    /// The header actions partial.
    /// </value>
    public string HeaderActionsPartial { get; set; }

    /// <summary>
    /// Writes the icon.
    /// </summary>
    /// <returns></returns>
    public HtmlString WriteIcon()
    {
        // Icon is emitted as raw markup without encoding. A whitespace-only value counts as no
        // icon.
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            return new HtmlString(Icon);
        }

        return HtmlString.Empty;
    }
}
