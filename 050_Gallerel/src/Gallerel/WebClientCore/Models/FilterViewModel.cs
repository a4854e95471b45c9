/*
 * HasFilter is false for null, empty or whitespace-only filter text.
 */
namespace Gallerel.WebClientCore.Models
{
    public class FilterViewModel
    {
        public string Filter { get; set; }

        public bool HasFilter => !string.IsNullOrWhiteSpace(Filter);
    }
}
