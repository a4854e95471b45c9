#nullable disable

namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Both values may be absent. Nothing here checks that they are set together.
/// </summary>
public class EventHubErrorConfig
{
    /// <summary>
    /// DeadLetter incoming, connectionstring
    /// </summary>
    public string? DeadLetterConnectionString { get; set; }

    /// <summary>
    /// DeadLetter incoming, EventHubname
    /// </summary>
    public string? DeadLetterHubName { get; set; }
}
