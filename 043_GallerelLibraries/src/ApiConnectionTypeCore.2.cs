/// <summary>
/// Selects how a connection reaches its API: directly by default, or through a Service Bus relay.
/// </summary>
public enum ApiConnectionTypeCore
{
    Default,
    ServiceBusRelay
}
