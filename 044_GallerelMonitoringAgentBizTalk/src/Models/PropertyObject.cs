/*
 * Base record of name, value, description and visibility that Details, Message, ServiceInstance
 * and Tracking extend.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class PropertyObject
{
    public string Name { get; set; }
    public string Value { get; set; }
    public string Description { get; set; }
    public bool Visible { get; set; }
}
