/*
 * Common fields of a Logic Apps resource log entry: category, level, location, operation name,
 * resource id, time and type.
 */
namespace Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

public interface IResourceLogBase
{
    public string Category { get; set; }
    public string Level { get; set; }
    public string Location { get; set; }
    public string OperationName { get; set; }
    public string ResourceId { get; set; }
    public DateTime Time { get; set; }
    public string Type { get; set; }
}
