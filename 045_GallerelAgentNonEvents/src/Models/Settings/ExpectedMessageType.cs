namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// A message type that is expected on an endpoint.
/// </summary>
public class ExpectedMessageType
{
    /// <summary>
    /// Matching the <code>Type</code> column in Elastic or MessageType in SysMessageTable.
    /// </summary>
    public string? Name { get; set; }
}
