/*
 * Filter part on BaseFilterPart adding one optional string that stays null unless set.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class EndPointTypePart : BaseFilterPart
    {
        public string? SelectDirectorEndPointTypes { get; set; }
    }
}
