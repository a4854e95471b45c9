using System;
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Panels.Footers;

/// <summary>
/// Save and close with delete and restore button.
/// </summary>
public class SaveAndCloseWithDeleteAndRestorePanel
{
    /// <summary>
    /// Gets or sets the ng show.
    /// </summary>
    /// <value>
    /// The ng show.
    /// </value>
    public string NgShow { get; set; }

    /// <summary>
    /// Gets or sets the ng is add.
    /// </summary>
    /// <value>
    /// The ng is add.
    /// </value>
    public string NgIsAdd { get; set; }

    /// <summary>
    /// Gets or sets the ng missing.
    /// </summary>
    /// <value>
    /// The ng missing.
    /// </value>
    public string NgMissing { get; set; }

    /// <summary>
    /// Gets or sets the name of the model.
    /// </summary>
    /// <value>
    /// The name of the model.
    /// </value>
    public string ModelName { get; set; }

    /// <summary>
    /// Gets or sets the close link.
    /// </summary>
    /// <value>
    /// The close link.
    /// </value>
    public string CloseLink { get; set; }

    /// <summary>
    /// Disables the on add.
    /// </summary>
    /// <returns></returns>
    public HtmlString DisableOnAdd()
    {
        // Same contract as the access-checking footer: the result is a fragment appended after
        // another condition, or empty.
        if (String.IsNullOrWhiteSpace(NgIsAdd))
        {
            return HtmlString.Empty;
        }

        return new HtmlString($" && !{NgIsAdd}");
    }
    /// <summary>
    /// Gets or sets the save and show icon.
    /// </summary>
    /// <value>
    /// The save and show icon.
    /// </value>
    public string SaveAndShowIcon { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the save and show link.
    /// </summary>
    /// <value>
    /// The save and show link.
    /// </value>
    public string SaveAndShowLink { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the save and show disabled.
    /// </summary>
    /// <value>
    /// The save and show disabled.
    /// </value>
    public string SaveAndShowDisabled { get; set; } = string.Empty;
}
