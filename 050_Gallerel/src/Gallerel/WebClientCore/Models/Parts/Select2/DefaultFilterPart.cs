/*
 * Adds a filter expression to the default select options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class DefaultFilterPart : DefaultPart
    {
        public string Filter { get; set; }
    }
}
