/*
 * Holds the settings for the filter groups table: an alternate manager, a key handler, flags for
 * editing placeholders and for post groups, and id and append targets.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public class FilterGroupsTablePart
{
    /// <summary>
    /// Sets NameIdPrefix to empty so this non-nullable string never starts as null.
    /// </summary>
    public FilterGroupsTablePart() { NameIdPrefix = string.Empty; }

    /// <summary>
    /// Cheating member that permits Angular managers and directives
    /// alternative controllers. Default controller is "{{ctrl.creatingRule.isActive && ctrl.isPostGroup || !ctrl.isPostGroup && ctrl.isCreatingNew}}ctrl".
    /// </summary>
    public string? JSManager { get; set; }

    /// <summary>
    /// Angular OnKeyDown method to handle the key event on the input field.
    /// </summary>
    public string? OnKeyDown { get; set; }

    /// <summary>
    /// A flag to indicate if the placeholders should be editable.
    /// </summary>
    public bool EditPlaceholder { get; set; }

    /// <summary>
    /// A flag to indicate if the helper should be included on the FilterGroup's table.
    /// </summary>
    public string? FilterGroupHelper { get; set; }

    /// <summary>
    /// False unless the caller sets it.
    /// </summary>
    public bool IsPostGroup { get; set; }

    /// <summary>
    /// Optional, with no default.
    /// </summary>
    public string? AppendTo { get; set; }

    /// <summary>
    /// Starts empty because of the constructor. Callers set it to give the table's name ids a
    /// prefix.
    /// </summary>
    public string NameIdPrefix { get; set; }

    /// <summary>
    /// A flag to indicate if the 'simple' part of the right panel should be shown.
    /// </summary>
    public string? SimpleMode { get; set; }
}
