namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// Lightweight distillation of a Log View 'Group by' search-result, kept by the agent per ACK/NAK view.
/// </summary>
/// <remarks>
/// The Log View already performs the grouping server-side, so the agent only projects each response group onto these small
/// shapes and discards the full <c>FlowSearchResult</c> graph (and its per-row ClaimCheck message bodies) between ticks.
/// </remarks>
public sealed class AckNakCorrelationGroup
{
    /// <summary>
    /// Gets the values of the Log View's 'Group by' columns the group is built from.
    /// </summary>
    /// <value>The group-by values.</value>
    public IReadOnlyList<string> Values { get; init; } = [];

    /// <summary>
    /// Gets the log rows the queue search returned for the group, projected to the lightweight <see cref="AckNakCorrelationEvent"/>
    /// shape and materialized now so <see cref="AckNakEvaluator"/> reads no deferred member afterwards.
    /// </summary>
    /// <value>The group's chain events; empty when the result had no rows.</value>
    public IReadOnlyList<AckNakCorrelationEvent> Events { get; init; } = [];

    /// <summary>
    /// Gets the number of matching log rows the group carries.
    /// </summary>
    /// <value>The group's event count (<see cref="Events"/>.Count).</value>
    public long EventCount { get; init; }

    /// <summary>
    /// Gets the earliest individual occurrence among the chain events this group carries.
    /// </summary>
    /// <value>The oldest <see cref="AckNakCorrelationEvent.LogDateTime"/>, or null when the group carries no events.</value>
    public DateTimeOffset? FirstLogDateTime { get; init; }

    /// <summary>
    /// Gets the latest individual occurrence among the chain events this group carries.
    /// </summary>
    /// <value>The most recent <see cref="AckNakCorrelationEvent.LogDateTime"/>, or null when the group carries no events.</value>
    public DateTimeOffset? LastLogDateTime { get; init; }
}
