/*
 * Wraps one string; NetworkUsage uses it for gateway and subnet lists.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class IPValuePlaceHolder
{
    public string Value { get; set; }
}
