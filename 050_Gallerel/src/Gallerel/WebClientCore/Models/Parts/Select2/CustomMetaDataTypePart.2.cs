namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>
    /// Select2 picker for custom meta data types, with an optional filter type.
    /// </summary>
    public class CustomMetaDataTypePart : DefaultPart
    {
        /// <summary>
        /// Null means no filter is applied.
        /// </summary>
        public string? Filter { get; set; } //Filter type (monitoraliasfilter, messagebodyfilter or messagecontextfilter)

        /// <summary>Invokes the icon help-page &lt;a&gt; element.</summary>
        public string? IconHelper { get; set; }
    }
}
