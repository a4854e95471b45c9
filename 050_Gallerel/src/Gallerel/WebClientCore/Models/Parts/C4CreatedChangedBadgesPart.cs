namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Side-by-side Created/Changed second-line chips that sit under the
/// breadcrumb on C4 detail and C4 view pages. Every prop is an Angular <c>{{ … }}</c>
/// interpolation evaluated against the host page's ctrl. The defaults produce the
/// two-chip layout used when the page has a loaded diagram set; pass presets into
/// <c>ExpandFile</c> via the <c>Custom.C4CreatedChangedBadges.Set</c> token to
/// override per page.
/// </summary>
public class C4CreatedChangedBadgesPart
{
    /// <summary>Tooltip text for the Created chip (e.g. <c>Created • 30 Jun 2026 • v5</c>).</summary>
    public string CreatedTitle { get; set; } = string.Empty;

    /// <summary>Compact age text rendered next to the Created label (e.g. <c>3h</c>).</summary>
    public string CreatedAge { get; set; } = string.Empty;

    /// <summary>Tooltip text for the Changed chip (e.g. <c>Changed • 3 Jul 2026 • v1248</c>).</summary>
    public string ChangedTitle { get; set; } = string.Empty;

    /// <summary>Compact age text rendered next to the Changed label.</summary>
    public string ChangedAge { get; set; } = string.Empty;

    /// <summary>
    /// Data-testid for the Created chip in browser automation. Leave unset to omit the attribute.
    /// </summary>
    public string? CreatedTestId { get; set; }

    /// <summary>
    /// Data-testid for the Changed chip in browser automation. Leave unset to omit the attribute.
    /// </summary>
    public string? ChangedTestId { get; set; }

    /// <summary>Optional CSS class appended onto the inner <c>ul</c> wrapper. Default empty.</summary>
    public string ExtraClasses { get; set; } = string.Empty;
}
