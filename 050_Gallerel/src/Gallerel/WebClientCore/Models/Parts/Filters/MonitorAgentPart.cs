/*
 * Select director options with nothing added, under their own type.
 */
namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public class MonitorAgentPart : Base.SelectDirectorPart
    {
    }
}
