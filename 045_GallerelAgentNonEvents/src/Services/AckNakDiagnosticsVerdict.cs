namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Canonical verdict wire constants for the AckNak diagnostics wire contract.
/// Emitted in <c>AckNakDiagnosticsRow.Verdict</c>, audit lines, the telemetry
/// <c>Verdict</c> property, and the expected-candidate-vanished advisory log.
/// <para>
/// The verdict semantics are locale-independent.
/// </para>
/// </summary>
public static class AckNakDiagnosticsVerdict
{
    /// <summary>
    /// The same candidate filter the closed set uses passed for the row.
    /// </summary>
    public const string Included = "Included";

    /// <summary>
    /// The candidate filter failed: the event's message type is not
    /// configured.
    /// </summary>
    public const string MessageTypeNotConfigured = "MessageTypeNotConfigured";

    /// <summary>
    /// The FlowSearch probe returned uri/source/user/viewid predicates that
    /// assert a condition on the NAK itself.
    /// </summary>
    public const string RemovedByServerSideNarrowing = "RemovedByServerSideNarrowing";

    /// <summary>
    /// Serverside filtering narrowed the candidate to at least one NAK, but the
    /// specific pivot NAK (RefEventID) was not among the surviving guids.
    /// </summary>
    public const string EndpointIdNotMatched = "EndpointIdNotMatched";

    /// <summary>
    /// The pivot matched but a different copy won the step because this one was
    /// published by another endpoint.
    /// </summary>
    public const string StepTakenByAnotherEvent = "StepTakenByAnotherEvent";

    /// <summary>
    /// The probe found no claimant (no candidate step) - the original
    /// message vanished or the step identity changed.
    /// </summary>
    public const string StepNeverReached = "StepNeverReached";
}
