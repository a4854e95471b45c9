namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the dangling content parts resolver partial.
    /// </summary>
    public class DanglingContentPartsResolverPart
    {
        /// <summary>Prefix appended to every element id this partial emits. Default <c>""</c> preserves current behaviour. Pass a caller-specific value (e.g. <c>"Dangling-"</c>) if the partial ever needs to be rendered in a second place on the same page.</summary>
        public string IdPrefix { get; set; } = string.Empty;
    }
}
