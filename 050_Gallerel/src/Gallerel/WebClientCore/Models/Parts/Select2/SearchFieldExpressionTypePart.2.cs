namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>
    /// Select2 picker for search field expression types.
    /// </summary>
    public class SearchFieldExpressionTypePart : DefaultPart
    {
        /// <summary>Angular expression evaluated when the selected value changes. Example: OnChange="ResetSAW_OnChange()"</summary>
        public string? OnChange { get; set; }
    }
}
