namespace Gallerel.WebClientCore.Models.Parts;

/// <summary>
/// Model for the C4 export dropdown (PNG, SVG, text, etc.).
/// </summary>
public class C4ExportDropdownPart
{
    /// <summary>
    /// Whether to include the Print/PDF export option.
    /// </summary>
    public bool IncludePrint { get; set; }
}
