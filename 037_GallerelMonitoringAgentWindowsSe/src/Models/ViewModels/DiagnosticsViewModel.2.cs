/*
 * Carries what a diagnostics log page renders: the resource and application context, the current
 * page of parsed log entries or a fallback sample, grouping summaries, filter options and the
 * filter values already chosen, plus JSON string forms of entries, samples and selected levels.
 * DiagnosticsViewModel owns the collections of the smaller row types below (entries, groups and
 * filter options) and exposes boolean getters derived from them, so a template can branch without
 * computing anything. DiagnosticsSettings and DiagnosticsFilters are plain holders of strings and
 * flags attached to the page.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;

public sealed class DiagnosticsViewModel
{
    /// <summary>
    /// Every collection is created here and exposed without a setter. Callers fill them with Add
    /// rather than replacing them, and the Has* getters can read Count without null checks.
    /// </summary>
    public DiagnosticsViewModel()
    {
        Entries = new List<DiagnosticsEntryViewModel>();
        SampleEntries = new List<DiagnosticsEntryViewModel>();
        Groups = new List<DiagnosticsGroupViewModel>();
        LevelOptions = new List<DiagnosticsFilterOption>();
        GroupByOptions = new List<DiagnosticsFilterOption>();
        LoggerOptions = new List<DiagnosticsFilterOption>();
        AppliedFilters = new List<string>();
        FileSummaries = new List<string>();
        SelectedLevels = new List<string>();
    }

    public string ResourceName { get; set; }

    public string CategoryName { get; set; }

    public string ApplicationName { get; set; }

    public List<DiagnosticsEntryViewModel> Entries { get; }

    public List<DiagnosticsEntryViewModel> SampleEntries { get; }

    public List<DiagnosticsGroupViewModel> Groups { get; }

    public List<DiagnosticsFilterOption> LevelOptions { get; }

    public List<DiagnosticsFilterOption> GroupByOptions { get; }

    public List<DiagnosticsFilterOption> LoggerOptions { get; }

    public List<string> AppliedFilters { get; }

    public List<string> FileSummaries { get; }

    public PaginationViewModel Pagination { get; set; }

    public string SelectedLevel { get; set; }

    public string SelectedGroupBy { get; set; }

    public string SelectedLogger { get; set; }

    /// <summary>
    /// This is the multi-select counterpart to SelectedLevel; both can be set, and nothing in this
    /// class reconciles them.
    /// </summary>
    public List<string> SelectedLevels { get; }

    public string SearchText { get; set; }

    public string DateTimeFrom { get; set; }

    public string DateTimeTo { get; set; }

    public string DirectoryHint { get; set; }

    public int PageSize { get; set; }

    public int PageSizeMax { get; set; }

    public string EntriesJson { get; set; }

    public string SampleEntriesJson { get; set; }

    public string SelectedLevelsJson { get; set; }

    public bool HasEntries
    {
        get { return Entries.Count > 0; }
    }

    /// <summary>
    /// Sample entries are only a fallback. With one real entry this is false even if samples exist;
    /// with zero entries and three samples it is true.
    /// </summary>
    public bool ShowSample
    {
        get { return !HasEntries && SampleEntries.Count > 0; }
    }

    public bool HasGroups
    {
        get { return Groups.Count > 0; }
    }

    /// <summary>
    /// Unlike the list-backed getters, this tests for null, since Pagination has a setter and no
    /// default.
    /// </summary>
    public bool HasPagination
    {
        get { return Pagination != null; }
    }

    public bool HasAppliedFilters
    {
        get { return AppliedFilters.Count > 0; }
    }

    public bool HasFiles
    {
        get { return FileSummaries.Count > 0; }
    }

    public string GroupName { get; set; }

    public string GroupDescription { get; set; }

    public string ServerName { get; set; }

    public string ServerDescription { get; set; }

    public string Address { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public DiagnosticsSettings Settings { get; set; }

    public DiagnosticsFilters Filters { get; set; }
}

public sealed class DiagnosticsSettings
{
    public string ClearDateTime { get; set; }

    public string ClearDateTimeUTC { get; set; }
}

public sealed class DiagnosticsFilters
{
    public string Message { get; set; }

    public string Logger { get; set; }

    public string Ndc { get; set; }

    public string DateTimeFrom { get; set; }

    public string DateTimeTo { get; set; }

    /// <summary>
    /// There is one flag per log level, from Trace to Fatal, independent of the SelectedLevels list
    /// on the page model.
    /// </summary>
    public bool LevelTrace { get; set; }

    public bool LevelDebug { get; set; }

    public bool LevelInfo { get; set; }

    public bool LevelWarn { get; set; }

    public bool LevelError { get; set; }

    public bool LevelFatal { get; set; }
}

public sealed class DiagnosticsEntryViewModel
{
    /// <summary>
    /// ExceptionLines is created up front and has no setter, so it is an empty list rather than
    /// null when an entry has no exception.
    /// </summary>
    public DiagnosticsEntryViewModel()
    {
        ExceptionLines = new List<string>();
    }

    public int Index { get; set; }

    public string EntryId { get; set; }

    public string Level { get; set; }

    public string LevelCss { get; set; }

    public string LevelIcon { get; set; }

    public string TimestampIso { get; set; }

    public string Timestamp { get; set; }

    public string TimestampDisplay { get; set; }

    public string Message { get; set; }

    public string MessagePreview { get; set; }

    public bool HasMessageOverflow { get; set; }

    public string Logger { get; set; }

    public string Ndc { get; set; }

    public string Thread { get; set; }

    public string AppName { get; set; }

    public string FileName { get; set; }

    public string FilePath { get; set; }

    public string FileSummary { get; set; }

    public string RawJson { get; set; }

    public bool HasException { get; set; }

    public string ExceptionPreview { get; set; }

    public List<string> ExceptionLines { get; }

    public string ExceptionType { get; set; }

    public string ErrorCode { get; set; }

    public string GroupKey { get; set; }

    public string GroupValue { get; set; }

    public string Sequence { get; set; }

    public bool IsParseError { get; set; }

    public string ParseError { get; set; }
}

public sealed class DiagnosticsGroupViewModel
{
    public string Key { get; set; }

    public string Label { get; set; }

    public int Count { get; set; }

    /// <summary>
    /// Percentage is kept as text, so any rounding or formatting happens wherever the group is
    /// built, not here.
    /// </summary>
    public string Percentage { get; set; }

    public string BadgeCss { get; set; }

    public string SampleMessage { get; set; }

    /// <summary>
    /// Whitespace-only text counts as no sample, so a message of three spaces gives false.
    /// </summary>
    public bool HasSampleMessage
    {
        get { return !string.IsNullOrWhiteSpace(SampleMessage); }
    }
}

public sealed class DiagnosticsFilterOption
{
    public string Value { get; set; }

    public string Label { get; set; }

    public bool Selected { get; set; }
}
