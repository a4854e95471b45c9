/*
 * Holds the strings describing one role: its assembly, association, link type, name and the
 * orchestration it relates to.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class BizTalkRole
{
    public string Assembly { get; set; }

    public string Association { get; set; }

    public string LinkType { get; set; }

    public string Name { get; set; }

    /// <summary>
    ///     Role trigger Orchestration.
    /// </summary>
    public string Orchestration { get; set; }
}
