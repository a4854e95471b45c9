/*
 * One page entry: its number, display name and active-class string.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class Page
{
    public int PageNumber { get; set; }

    public string DisplayName { get; set; }

    public string ActiveClass { get; set; }
}
