/*
 * Defines the data carriers the agent passes between its services: a timed query measurement,
 * search result holders, a comparer for monthly intervals, a case-insensitive key for monitored
 * resources, and an adapter that reports the running environment from options. Most types are
 * plain property bags with no behavior. The ordering and equality rules live in
 * MonthlyIntervalComparer and ResourceKey, and both must stay consistent with how their callers
 * sort and hash.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Options;

using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.Model.Api.v4;
using FlowSearchResult = Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.NonEvents.Models;

/// <summary>
/// Positional record, so two samples are equal when all five values match; Facts is nullable and
/// may be absent for a measurement.
/// </summary>
public sealed record QueryDurationSample(
    ViewType ViewType,
    string ViewName,
    long DurationMs,
    DateTime MeasuredAtUtc,
    MonitoredViewFacts? Facts) : DurationStatisticsUpdate;
public class ExecutedActionMessage
{
    public bool StatusOk { get; set; }
    public string Message { get; set; } = string.Empty;
}
public class FormSelectValue
{
    public string Attributes { get; set; } = string.Empty;
    public string DisplayValue { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
public class IgnoreDate
{
    public string? Date { get; set; }
}
public readonly record struct IgnoreDateMatch(
    string Template,
    DateTime Resolved);
public class InternalSearchResult
{
    public bool IsGroupBy { get; set; }
    public List<FlowSearchResult.FlowSearchResultEvent> Events { get; set; }
    public List<FlowSearchResult.FlowSearchResultGroupBy> Groups { get; set; }
    public List<FlowSearchResult.FlowSearchResultLazyGroupBy> LazyGroups { get; set; }
    public Pagination Pagination { get; set; }
    public List<LazyGroupQuery> LazyGroupQueries { get; set; }
}

/// <summary>
/// One group's contribution to a lazy GroupBy search response.
/// </summary>
public sealed class LazyGroupQuery
{
    // Index of the FlowSearchResultLazyGroupBy this entry applies to.
    public int ResponseIndex { get; init; }
    public long NumberOfEvents { get; init; }
    public DateTimeOffset LastLogDateTime { get; init; }
    public DateTimeOffset FirstLogDateTime { get; init; }
    public IReadOnlyList<string> Values { get; init; } = Array.Empty<string>();
    public string EventsUri { get; init; } = string.Empty;
}
public sealed record LastClear(
    DateTimeOffset? ShownAt,
    string Label,
    string Title)
{
    /// <summary>
    /// Shared sentinel for no recorded clear: ShownAt is null and both strings are empty, and since
    /// records compare by value, any LastClear built the same way equals None.
    /// </summary>
    public static LastClear None { get; } = new(null, string.Empty, string.Empty);
}
public class MonthlyIntervalComparer : IComparer<MonthlyInterval>
{
    /// <summary>
    /// Nulls sort first and two nulls are equal; non-null intervals are ordered by SortKey.
    /// </summary>
    public int Compare(MonthlyInterval? x, MonthlyInterval? y)
    {
        if (x is null)
        {
            return y is null ? 0 : -1;
        }

        if (y is null)
        {
            return 1;
        }

        return SortKey(x).CompareTo(SortKey(y));
    }
    /// <summary>
    /// An interval whose StartDay is after EndDay runs past month end and gets a negative key, so
    /// it sorts before every ordinary interval. For example, 5–20 gives 5, 25–3 gives -25 and 28–2
    /// gives -28, so the order is 28–2, 25–3, 5–20. Two ordinary intervals with the same StartDay
    /// tie regardless of EndDay.
    /// </summary>
    private static int SortKey(MonthlyInterval interval)
    {
        return interval.StartDay <= interval.EndDay ? interval.StartDay : -interval.StartDay;
    }
}
/// <summary>
/// Setters are internal, so only code in this assembly fills these values; other assemblies can
/// only read them.
/// </summary>
public class PartialIntervalSearchData
{
    public DateTime StartInterval { get; internal set; }
    public DateTime EndInterval { get; internal set; }
    public bool OutSideInterval { get; internal set; }
}
public sealed record ResourceKey(
        string MonitorType,
        string Application,
        string Name,
        int CategoryId) : IComparable<ResourceKey>
    {
        /// <summary>
        /// Replaces the record's generated equality: the three strings compare ordinally ignoring
        /// case and CategoryId compares exactly, so keys that differ only in letter case are one
        /// key.
        /// </summary>
        public bool Equals(ResourceKey? other) =>
            other is not null
            && string.Equals(MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Application, other.Application, StringComparison.OrdinalIgnoreCase)
            && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
            && CategoryId == other.CategoryId;

        /// <summary>
        /// Hashes each string with the same case-insensitive comparer that Equals uses; changing
        /// one without the other would break dictionary and set lookups.
        /// </summary>
        public override int GetHashCode() =>
            HashCode.Combine(
                StringComparer.OrdinalIgnoreCase.GetHashCode(MonitorType),
                StringComparer.OrdinalIgnoreCase.GetHashCode(Application),
                StringComparer.OrdinalIgnoreCase.GetHashCode(Name),
                CategoryId);

        /// <summary>
        /// Orders by MonitorType, Application, Name, then CategoryId, using the same
        /// case-insensitive rule as Equals so that sorting and equality agree; any key sorts after
        /// null.
        /// </summary>
        public int CompareTo(ResourceKey? other)
        {
            if (other is null) return 1;

            var cmp = string.Compare(MonitorType, other.MonitorType, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0) return cmp;

            cmp = string.Compare(Application, other.Application, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0) return cmp;

            cmp = string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
            if (cmp != 0) return cmp;

            return CategoryId.CompareTo(other.CategoryId);
        }

        /// <summary>
        /// Computed on every access from CategoryId rather than stored.
        /// </summary>
        public string CategoryName => CategoryTypeService.NameOf(CategoryId);

        // Composite string form, useful for cache keys and log identifiers.
        public override string ToString() => $"{MonitorType}>>>{Application}>>>{Name}>>>{CategoryId}";
    }
    /// <summary>
    /// Reports the agent's identity. Environment reads CurrentValue on each access, so it follows
    /// reloaded options without a restart, while AgentType and Extensions are fixed.
    /// </summary>
    public class SourceInformation : ISourceInformation
    {
        private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

        public SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
        {
            _environmentOptions = environmentOptions;
        }
        public string Environment => _environmentOptions.CurrentValue.Environment;
        public string AgentType => "Non-Events";
        public SourceDtoExtensions Extensions => SourceDtoExtensions.None;
    }
