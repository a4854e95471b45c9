/*
 * Immutable description of one lazily loaded group: its field values, event count, events URI, and
 * first and last log times. Values and EventsUri default to empty, not null.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models;

public sealed class LazyGroupQuery
{
    public IReadOnlyList<string> Values { get; init; } = System.Array.Empty<string>();
    public long NumberOfEvents { get; init; }
    public string EventsUri { get; init; } = string.Empty;
    public System.DateTimeOffset LastLogDateTime { get; init; }
    public System.DateTimeOffset FirstLogDateTime { get; init; }
}
