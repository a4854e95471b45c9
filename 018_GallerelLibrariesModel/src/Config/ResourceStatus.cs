/*
 * Minimal status snapshot of one resource: its id with the current and previous MonitorStatusCode,
 * without the rest of the Resource model.
 */
namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// ResourceStatus
/// </summary>
public class ResourceStatus
{
    /// <summary>
    /// ResourceId
    /// </summary>
    public int ResourceId
    {
        get; set;
    }

    /// <summary>
    /// StatusCode
    /// </summary>
    public MonitorStatusCode StatusCode
    {
        get; set;
    }

    /// <summary>
    /// PreviousStatusCode
    /// </summary>
    public MonitorStatusCode PreviousStatusCode
    {
        get; set;
    }
}
