/*
 * Adds the scope name of the log agent select director to the filter options.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class LogAgentPart : Base.BaseFilterPart
    {
       public string SelectDirectorLogAgents { get; set; }
    }
}
