namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
///     One named field's value, or a field that did not resolve
///     (<see cref="Value"/> <c>null</c>).
/// </summary>
public readonly record struct AckNakSearchFieldValue(string Name, string? Value);
