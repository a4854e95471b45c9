/*
 * Value-equal record combining a name, category type and application name.
 */
namespace Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models
{
    public sealed record ResourceKey(string Name, string CategoryType, string ApplicationName)
    {
    }
}
