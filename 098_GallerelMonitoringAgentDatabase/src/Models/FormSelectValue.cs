/*
 * One option for a form select: the stored value, the shown text, and an optional title and
 * attribute text.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public class FormSelectValue
    {
        public string Value { get; set; }
        public string DisplayValue { get; set; }
        public string? Title { get; set; }
        public string? Attributes { get; set; }
    }
}
