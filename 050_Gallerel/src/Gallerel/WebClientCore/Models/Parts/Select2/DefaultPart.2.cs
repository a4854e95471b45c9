using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>The standard parameters that is inherited in all other Select2 Parts.</summary>
    public class DefaultPart : SelectDirectorPart
    {
        /// <summary>
        /// Null leaves the default placeholder in place.
        /// </summary>
        public string? Placeholder { get; set; }
    }
}
