namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Optional test ids for the detail-panel <c>data-testid</c> hooks.
/// The consume site always binds the pre-formatted title / age strings.
/// </summary>
public class C4CreatedChangedBadgesPart
{
    /// <summary>
    /// Tooltip and content for the "Created" metadata badge (date + ISO stamp).
    /// </summary>
    public string CreatedTitle { get; set; } = string.Empty;

    /// <summary>
    /// Relative age line inside the created tooltip ("3 days ago", "Today", …).
    /// </summary>
    public string CreatedAge { get; set; } = string.Empty;

    /// <summary>
    /// Tooltip and content for the "Last modified" metadata badge, created date + age when no correction.
    /// </summary>
    public string ChangedTitle { get; set; } = string.Empty;

    /// <summary>
    /// Relative age line inside the changed tooltip.
    /// </summary>
    public string ChangedAge { get; set; } = string.Empty;

    /// <summary>
    /// Optional extra classes appended to the whole footers cluster element.
    /// </summary>
    public string ExtraClasses { get; set; } = string.Empty;

    /// <summary>
    /// <c>data-testid</c> on the created badge (optional).
    /// </summary>
    public string? CreatedTestId { get; set; }

    /// <summary>
    /// <c>data-testid</c> on the changed badge (optional).
    /// </summary>
    public string? ChangedTestId { get; set; }
}
