namespace Gallerel.Libraries.Core;

/// <summary>
/// One participant in a derived C4 sequence diagram: a component or neighbour container
/// mapped to a PlantUML participant.
/// </summary>
/// <param name="Key">Stable PlantUML identifier, e.g. O2O, N1O2.</param>
/// <param name="Name">Display label.</param>
/// <param name="Box">Diagram box the participant is grouped into, e.g. Current System.</param>
/// <param name="IsActor">Whether the participant is rendered as a C4 actor.</param>
public sealed record C4SequenceParticipant(
    string Key,
    string Name,
    string Box,
    bool IsActor);

/// <summary>
/// A numbered contract flow between two sequence participants.
/// </summary>
/// <param name="Number">Order of the flow along the derived path, starting at 1.</param>
/// <param name="FromKey">Participant key the flow departs from.</param>
/// <param name="ToKey">Participant key the flow arrives at.</param>
/// <param name="Label">Flow label: message type and carrying contracts.</param>
/// <param name="Technology">Transport technology, when every carrying contract agrees on one.</param>
/// <param name="IsBidirectional">Whether the flow is rendered as a single two-way arrow.</param>
public sealed record C4SequenceStep(
    int Number,
    string FromKey,
    string ToKey,
    string Label,
    string Technology,
    bool IsBidirectional);
