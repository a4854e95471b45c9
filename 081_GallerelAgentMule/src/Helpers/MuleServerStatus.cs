namespace Gallerel.Agent.Mule.Helpers;

/// <summary>
/// Stores CloudHub2 Application statuses.
/// </summary>
public enum MuleServerStatus
{
    /// <summary>
    /// Status is DISCONNECTED. The runtime has shut down or has not yet been deployed (Managed by CloudHub).
    /// </summary>
    DISCONNECTED,

    /// <summary>
    /// Status is CREATED. The CloudHub worker is created but the runtime has not started (Customer-Hosted).
    /// </summary>
    CREATED,

    /// <summary>
    /// Status is CONNECTED. A worker is deployed or connected, but its state is not determined (Managed by CloudHub).
    /// </summary>
    CONNECTED,

    /// <summary>
    /// Status is RUNNING. The runtime is running.
    /// </summary>
    RUNNING,
}
