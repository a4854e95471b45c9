namespace Gallerel.Libraries.Core;

/// <summary>
/// A Message Group (Environment or External aggregation unit) that one or more builder-generated
/// dynamic participants point at via their <c>IDynamicParticipant.SystemId</c>.
/// </summary>
public sealed record C4DynamicParticipantOwner(int SystemId, string Name);
