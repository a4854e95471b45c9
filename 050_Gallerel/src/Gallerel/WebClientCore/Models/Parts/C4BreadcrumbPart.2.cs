namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Model for the C4 designer breadcrumb navigation.
/// </summary>
public class C4BreadcrumbPart
{
    /// <summary>
    /// Whether to show the version context (time-travel) widget.
    /// </summary>
    public bool ShowVersionContext { get; set; }
}
