/*
 * A plain mutable holder with no synchronisation; both properties are set and read directly.
 */
namespace Gallerel.Service.MonitoringServiceCore.BackgroundServices;

/// <summary>
/// Holds the current Agent polling interval and service URL.
/// </summary>
public class AgentStateHolder
{
    public int PollingInterval { get; set; }
    public string ServiceUrl { get; set; } = string.Empty;
}
