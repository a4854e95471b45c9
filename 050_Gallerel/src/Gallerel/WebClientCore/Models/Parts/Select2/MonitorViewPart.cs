/*
 * Adds a filter expression to the default select options under its own type.
 */
namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class MonitorViewPart : DefaultPart
    {
        public string Filter { get; set; }
    }
}
