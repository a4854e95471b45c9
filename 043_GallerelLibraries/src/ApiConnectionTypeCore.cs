/// <summary>
/// Enum for Api Connection Type
/// </summary>
public enum ApiConnectionTypeCore
{
    /// <summary>
    /// Default
    /// </summary>
    Default,
    /// <summary>
    /// Service Bus Relay
    /// </summary>
    ServiceBusRelay
}
