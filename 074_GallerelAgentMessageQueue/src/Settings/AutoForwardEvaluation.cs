namespace Gallerel.Agent.MessageQueue.Settings;

/// <summary>
/// Determines the criteria for auto-forwarding a message.
/// </summary>
public enum AutoForwardEvaluation
{
    /// <summary>
    /// Numbering starts at 1, so default value 0 names no member.
    /// </summary>
    UseThresholds = 1,

    Ok = 2,

    Warning = 3,

    Error = 4
}
