namespace Gallerel.Libraries.Core;

/// <summary>One lifeline of a sequence: its id, label, the box it is grouped into, and whether it is drawn as a person.</summary>
public sealed record C4SequenceParticipant(string Id, string Name, string? Box, bool IsPerson);

/// <summary>One numbered message between two participants.</summary>
public sealed record C4SequenceStep(int Number, string FromId, string ToId, string? Label, string? Technology, bool IsBidirectional);
