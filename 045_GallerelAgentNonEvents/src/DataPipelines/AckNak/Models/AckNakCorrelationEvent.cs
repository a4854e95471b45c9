using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// Lightweight projection of one log row a grouped Log View search returned for an ACK/NAK correlation group - the
/// 'Endpoint ID' / 'Endpoint Name' / 'Message Type Name' ClaimCheck columns the evaluator reads
/// to decide the success path.
/// </summary>
/// <remarks>
/// The agent keeps this signature rather than the full per-row ClaimCheck message body
/// and discards the <c>FlowSearchResult</c> graph between ticks.
/// </remarks>
public sealed class AckNakCorrelationEvent
{
    /// <summary>
    /// Gets the date and time the event was logged.
    /// </summary>
    public DateTimeOffset LogDateTime { get; init; }

    /// <summary>
    /// Gets the Endpoint ID the event matched on.
    /// </summary>
    public int EndpointId { get; init; }

    /// <summary>
    /// Gets the Endpoint name from the ClaimCheck metadata, or null when the metadata carried none.
    /// </summary>
    public string? EndpointName { get; init; }

    /// <summary>
    /// Gets the Message Type name from the ClaimCheck metadata, or null when the metadata carried none.
    /// </summary>
    public string? MessageTypeName { get; init; }

    public ProcessingState ProcessingState { get; init; }

    /// <summary>The event's Search Field values, named.</summary>
    public IReadOnlyList<SearchFieldValue> SearchFieldValues { get; init; } = [];
}
