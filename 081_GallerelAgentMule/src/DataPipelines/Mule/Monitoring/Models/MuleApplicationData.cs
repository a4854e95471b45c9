/*
 * Groups one Mule application with its endpoints, connectors and flows. Every member starts
 * non-null, so callers can iterate them without checks.
 */
using Gallerel.Agent.Mule.Models;

namespace Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.Models;

public class MuleApplicationData
{
    public MuleApplication MuleApplication { get; set; } = new();

    public List<MuleEndPoint> EndPoints { get; set; } = [];

    public List<MuleConnector> Connectors { get; set; } = [];

    public List<MuleFlow> Flows { get; set; } = [];
}
