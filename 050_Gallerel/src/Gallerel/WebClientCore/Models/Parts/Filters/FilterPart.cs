/*
 * Options for a text filter box, bound by default to the scope field "filter", with fallback
 * placeholder and description texts.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class FilterPart : Base.BaseFilterPart
    {
        public string Field { get; set; } = "filter";

        private string placeholder;
        private string description;

        public string Placeholder
        {
            // An unset or null value falls back to the default text, so assigning null restores
            // it.
            get => placeholder ?? "Filter the result";
            set => placeholder = value;
        }

        public string Description
        {
            get => description ?? "Type characters to filter and narrow the result set";
            set => description = value;
        }

        public string NgChange { get; set; }

        public string TestId { get; set; }
    }
}
