/*
 * Adds a ShowMonitorAgent switch to the select director options.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class CategoryPart : Base.SelectDirectorPart
    {
        public bool ShowMonitorAgent { get; set; }
    }
}
