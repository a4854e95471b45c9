namespace Gallerel.Libraries.Agent.Relay;

/// <summary>
/// Headers the relay proxy reads or stamps on relayed requests and replies.
/// </summary>
public static class AgentRelayHeaders
{
    public const string DebugRequest = "X-DebugRequest";
    public const string RelayRequestInitTime = "X-RelayRequestInitTime";
    public const string RelayResponseInitTime = "X-RelayResponseInitTime";
    public const string DisableRedact = "X-Disable-Redact";
}
