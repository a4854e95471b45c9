/*
 * Adds the scope name of the end point type select director to the filter options.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class EndPointTypePart : Base.BaseFilterPart
    {
        public string SelectDirectorEndPointTypes { get; set; }
    }
}
