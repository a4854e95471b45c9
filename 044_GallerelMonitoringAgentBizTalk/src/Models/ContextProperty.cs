/*
 * One message context entry: a namespace, a property name and its value.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class ContextProperty
{
    public string Namespace { get; set; }
    public string Property { get; set; }
    public string Value { get; set; }
}
