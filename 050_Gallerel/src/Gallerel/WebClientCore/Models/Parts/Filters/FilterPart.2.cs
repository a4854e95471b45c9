using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Free-text filter box with fallback texts.
    /// </summary>
    public class FilterPart : BaseFilterPart
    {
        /// <summary>
        /// Null backing fields mean the defaults apply. Setting a property back to null restores
        /// its default text.
        /// </summary>
        private string? placeholder = null;  // filter the result
        /// <summary>
        /// Same rule: null makes the default description text apply.
        /// </summary>
        private string? description = null;  // Type characters to filter and narrow the result set

        /// <summary>Placeholder attribute in the textbox. Example: Placeholder="Filter the result".</summary>
        public string Placeholder { get { return placeholder ?? "Filter the result"; } set { placeholder = value; } }

        /// <summary>The textbox could have a title description if title property is not added. Example: Description="Type characters to filter and narrow the result set".</summary>
        public string Description { get { return description ?? "Type characters to filter and narrow the result set"; } set { description = value; } }
    }
}
