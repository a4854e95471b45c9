/*
 * Tallies how many items of a multi-item action succeeded and how many failed.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class MultiActionCount
{
    public int FailCount { get; set; }

    public int SucceedCount { get; set; }
}
