/*
 * The outcome of LoggingExcludeFilterMatcher.Match for one workflow: Excluded with the description of
 * the filter that matched, NotExcluded, or Skipped (no name to match, or a filter was quarantined).
 */
namespace Gallerel.Agent.AzureLogicApps.Services;

public enum LoggingExcludeMatchKind
{
    NotExcluded,
    Excluded,
    Skipped
}

public sealed record LoggingExcludeMatchResult(LoggingExcludeMatchKind Kind, string? Description)
{
    public static LoggingExcludeMatchResult NotExcluded { get; } = new(LoggingExcludeMatchKind.NotExcluded, null);

    public static LoggingExcludeMatchResult Skipped { get; } = new(LoggingExcludeMatchKind.Skipped, null);
}
