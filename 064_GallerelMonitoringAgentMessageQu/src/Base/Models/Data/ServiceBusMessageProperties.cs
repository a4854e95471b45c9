/*
 * Holds one message property as a key and value; DataType gives the value's runtime type name, or
 * null when Value is null.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;

public class ServiceBusMessageProperties
{
    public string Key { get; set; }

    public object Value { get; set; }

    public string DataType => Value?.GetType().Name;
}
