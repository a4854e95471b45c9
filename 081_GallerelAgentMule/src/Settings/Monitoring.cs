using Gallerel.Agent.Mule.Models.Settings;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Mule.Settings;

/// <summary>
/// Monitoring settings section model: the Mule 3.x runtimes and Mule 4.x Anypoint organizations,
/// read every IntervalInSeconds.
/// </summary>
public class Monitoring
{
    public int IntervalInSeconds { get; set; }

    /// <summary>
    /// The Anypoint control plane in place of Anypoint's own (US or EU by each organization's
    /// IsEUPanel) when set; its accounts, cloudhub, amc, hybrid and monitoring APIs live under it.
    /// </summary>
    public string? AnypointUri { get; set; }

    public List<MuleObject> Mules { get; set; } = [];

    public List<Mule4Object> Mules4 { get; set; } = [];

    public MonitorPipelinesConfiguration? MonitorPipelinesConfiguration { get; set; }
}
