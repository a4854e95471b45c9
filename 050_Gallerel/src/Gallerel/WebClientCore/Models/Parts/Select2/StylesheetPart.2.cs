namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>Select2 picker for stylesheets.</summary>
    public class StylesheetPart : DefaultPart
    {
    }
}
