namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
///     Tracks long-write timestamps that were produced by Clear Actions.
///     Allows the <see cref="Gallerel.Agent.NonEvents.Services.AgentMessageSender" /> to detect whether a write at a specific instance
///     was initiated by a Clear Action, so it can bypass the clearance filter that would otherwise suppress it.
///     The comparison is done with an exact <see cref="DateTimeOffset" /> matching on the normalized clear instance:
///     A regular message has no clear time at all (a property see <see cref="Gallerel.Agent.NonEvents.Models.Settings.Interfaces.IClearableConfiguration.ClearTime" />) therefore no match is possible
/// </summary>
public interface IClearActionWrites
{
    /// <summary>
    ///     Records the clear instance that will be stamped on the next write produced in response to a Clear Action.
    /// </summary>
    void Record(Guid configurationId, DateTimeOffset clearTime);

    /// <summary>
    ///     Returns <c>true</c> when the currently measured <see cref="System.DateTimeOffset" /> provided in <paramref name="clearTime" />
    ///     matches the recorded clear instance for <paramref name="configurationId" />
    /// </summary>
    bool WasWrittenByClearAction(Guid configurationId, DateTimeOffset? clearTime);
}
