namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the document profile selector partial.
    /// </summary>
    public class DocumentProfileSelectorPart
    {
        /// <summary>Optional: parent element (e.g. modal id) the selector is appended to.</summary>
        public string? AppendToParent { get; set; }

        /// <summary>Prefix appended to every inner element id this part emits (e.g. <c>"refresh-"</c> for the refresh button). Default <c>""</c>. Pass a caller-specific value if the partial ever needs to be rendered in a second place on the same page.</summary>
        public string IdPrefix { get; set; } = string.Empty;
    }
}
