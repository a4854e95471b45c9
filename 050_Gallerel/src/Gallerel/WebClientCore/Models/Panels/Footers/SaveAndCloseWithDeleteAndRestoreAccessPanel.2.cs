using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.WebApp;

namespace Gallerel.WebClientCore.Models.Panels.Footers;

/// <summary>
/// Save and close with delete and restore button with permission checker.
/// </summary>
public class SaveAndCloseWithDeleteAndRestoreAccessPanel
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
        // The result is appended after an existing condition, hence the leading " && ". Example:
        // NgIsAdd "vm.isNew" gives " && !vm.isNew". When NgIsAdd is empty, the outer condition is
        // left unchanged.
        if (string.IsNullOrWhiteSpace(NgIsAdd))
        {
            return HtmlString.Empty;
        }

        return new HtmlString($" && !{NgIsAdd}");
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is Edit permited.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is permited modify; otherwise, <c>false</c>.
    /// </value>
    public bool IsPermitedModify { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is Create permited.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is permited create; otherwise, <c>false</c>.
    /// </value>
    public bool IsPermitedCreate { get; set; }

    /// <summary>
    /// Gets or sets the permitted create or modify object.
    /// </summary>
    /// <value>
    /// The permitted create or modify object.
    /// </value>
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

    /// <summary>
    /// Hosted inside a Card?
    /// </summary>
    public bool InsideCard { get; set; }

    /// <summary>
    /// Gets or sets the name of the ng disable.
    /// </summary>
    /// <value>
    /// The name of the ng disable.
    /// </value>
    public string NgDisableSave { get; set; }
    /// <summary>
    /// Action buttons are right aligned?
    /// </summary>
    /// <value>
    ///   <c>true</c> if right aligned; otherwise, <c>false</c>.
    /// </value>
    public bool ActionsRightAligned { get; set; }

    /// <summary>
    /// Gets or sets the ng read only.
    /// </summary>
    /// <value>
    /// The ng read only.
    /// </value>
    public string NgReadOnly { get; set; }

    /// <summary>
    /// Reads the only ng if.
    /// </summary>
    /// <returns></returns>
    public HtmlString ReadOnlyNgIf()
    {
        if (!string.IsNullOrWhiteSpace(NgReadOnly))
        {
            // The parentheses make a compound expression negate as a whole. Example: "a || b"
            // renders ng-if="!(a || b)".
            return new HtmlString($"ng-if=\"!({NgReadOnly})\"");
        }

        // With no read-only expression, no ng-if is emitted and the element always renders.
        return HtmlString.Empty;
    }

    /// <summary>
    /// Disables the save expression.
    /// </summary>
    /// <returns></returns>
    public HtmlString DisableSaveExpression()
    {
        if (!string.IsNullOrWhiteSpace(NgDisableSave))
        {
            // Save stays disabled while the form is pristine. The extra condition is OR'd in, in
            // parentheses, so its own operators cannot regroup the expression.
            return new HtmlString($"pristine === true || ({NgDisableSave})");
        }
        return new HtmlString("pristine === true");
    }

    /// <summary>
    /// Gets the actions float class.
    /// </summary>
    /// <value>
    /// The actions float class.
    /// </value>
    public string ActionsFloatClass
    {
        get
        {
            if (!ActionsRightAligned)
            {
                // Left-aligned actions are the default while ActionsRightAligned is false.
                return "float-left";
            }

            // The margin spaces right-floated buttons away from their neighbour.
            return "float-right ml-2";
        }
    }
}
