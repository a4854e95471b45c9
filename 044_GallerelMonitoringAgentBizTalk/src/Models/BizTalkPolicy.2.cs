namespace Gallerel.MonitoringAgent.BizTalk.Models;

/// <summary>
/// Plain data holder for a policy and its display status.
/// </summary>
public class BizTalkPolicy
{
    public string Name { get; set; }

    /// <summary>
    ///     Running stopped, fully_stopped, use to determine color...
    /// </summary>
    public string State { get; set; }

    public string Status { get; set; }

    public string StatusIcon { get; set; }

    /// <summary>
    ///     Default version
    /// </summary>
    public string Version { get; set; }
}
