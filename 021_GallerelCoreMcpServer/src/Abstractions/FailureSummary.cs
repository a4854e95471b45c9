/*
 * Immutable records for failure counts: per-group items, and a summary wrapping them with window,
 * paging flags and overall totals.
 */
namespace Gallerel.Core.McpServer.Abstractions;

public sealed record FailureSummaryItem(
	int Id,
	string Name,
	bool IsActive,
	long FailedEvents,
	long TotalEvents,
	DateTimeOffset? FirstFailureUtc,
	DateTimeOffset? LastFailureUtc);

/// <summary>
/// Record equality compares Items by list reference, not by contents.
/// </summary>
public sealed record FailureSummary(
	FailureWindowInfo Window,
	string FailedMeans,
	string GroupBy,
	IReadOnlyList<FailureSummaryItem> Items,
	int Total,
	bool HasMore,
	long TotalFailedEvents,
	long UnattributedFailedEvents,
	LogDatabaseCoverage LogDatabases,
	string Note);
