using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Unified MCP failure window used by active failure discovery tools.
/// </summary>
/// <param name="FromUtc">Window start in UTC.</param>
/// <param name="ToUtc">Window end in UTC.</param>
/// <param name="TimeZone">Human timezone convention (e.g. <c>Europe/Stockholm</c>).</param>
/// <param name="GeneratedAtUtc">When the window was computed (UTC).</param>
public sealed record FailureWindowInfo(
    DateTimeOffset FromUtc,
    DateTimeOffset ToUtc,
    string TimeZone,
    DateTimeOffset GeneratedAtUtc);

/// <summary>
/// Log database coverage for an active failure query.
/// </summary>
/// <param name="Queried">Databases actually queried.</param>
/// <param name="Unavailable">Databases that failed or were unreachable.</param>
/// <param name="NotQueried">Databases excluded by filter.</param>
public sealed record LogDatabaseCoverage(
    IReadOnlyList<string> Queried,
    IReadOnlyList<string> Unavailable,
    IReadOnlyList<string> NotQueried);
