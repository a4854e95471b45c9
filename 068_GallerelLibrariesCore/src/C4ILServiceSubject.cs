namespace Gallerel.Libraries.Core;

/// <summary>
/// An Integration Service that could act as a boundary subject in a C4S model.
/// <see cref="SystemId"/> is the envelope (Message Group id) the service sits in;
/// <c>null</c> means no Message Group.
/// </summary>
public sealed record C4ILServiceSubject(int ServiceId, string Name, int? SystemId);
