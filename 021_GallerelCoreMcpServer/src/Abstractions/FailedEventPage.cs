using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// One completed page of live-confirmed failed events plus its coverage metadata.
/// </summary>
public sealed record FailedEventPage(
    FailureWindowInfo Window,
    string FailedMeans,
    IReadOnlyList<FailedEvent> Events,
    bool HasMore,
    LogDatabaseCoverage LogDatabases,
    string Note);
