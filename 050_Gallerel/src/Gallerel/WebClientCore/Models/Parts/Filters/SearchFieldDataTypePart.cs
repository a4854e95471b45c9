/*
 * Filter part for search field data types that leaves its select names unset.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Loads SearchFieldDataTypes part.
    /// </summary>
    public class SearchFieldDataTypePart : SelectDirectorPart
    {
        /// <summary>
        /// The parameterless base constructor leaves Singular and Plural null.
        /// </summary>
        public SearchFieldDataTypePart() : base()
        {
        }
    }
}
