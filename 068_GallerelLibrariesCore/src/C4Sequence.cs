namespace Gallerel.Libraries.Core;

/// <summary>
/// The thing the wireframe shows: participants, numbered steps and notes, or why nothing can be drawn.
/// </summary>
/// <remarks>
/// C4SequenceBuilder turns a Dynamic diagram or a BPM plan into this; lines keep the order the
/// builder wrote them in.
/// </remarks>
/// <param name="Participants">Left to right, as the builder ordered them.</param>
/// <param name="Steps">In step order; one connector or Message Type, one entry.</param>
/// <param name="Notes">Remarks such as how many Flows were left out for lacking a step number.</param>
/// <param name="Unavailable">Why nothing is drawn; null when steps were found.</param>
public sealed record C4Sequence(
    IReadOnlyList<C4SequenceParticipant> Participants,
    IReadOnlyList<C4SequenceStep> Steps,
    IReadOnlyList<string> Notes,
    string? Unavailable)
{
    /// <summary>The unavailable result, with the reason the panel shows.</summary>
    public static C4Sequence None(string reason) =>
        new(Array.Empty<C4SequenceParticipant>(), Array.Empty<C4SequenceStep>(), Array.Empty<string>(), reason);
}
