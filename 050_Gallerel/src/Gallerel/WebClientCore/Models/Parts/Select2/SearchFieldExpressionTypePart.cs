/*
 * Adds a change handler expression to the default select options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class SearchFieldExpressionTypePart : DefaultPart
    {
        public string OnChange { get; set; }
    }
}
