/*
 * Filter part on BaseFilterPart adding one optional string, SelectDirectorLogAgents, null unless
 * set.
 */
using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class LogAgentPart : BaseFilterPart
    {
        public string? SelectDirectorLogAgents { get; set; }
    }
}
