/*
 * Shapes the data behind the diagnostics browse page: the log entries or a sample set, optional
 * groups, the filter choices with their current selections, and paging. The page reads the Has and
 * Show flags, which are computed from the lists and Pagination, so templates need no tests of
 * their own. The Json string properties hold text that the builder sets alongside the lists;
 * nothing here keeps the two in step.
 */
using System;
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels
{
    /// <summary>
    /// View model for the Diagnostics browse page: level filter chips and the entry table.
    /// </summary>
    public sealed class DiagnosticsViewModel
    {
        /// <summary>
        /// Every list is created here and exposed without a setter, so none is ever null and
        /// callers fill them with Add rather than replacing them.
        /// </summary>
        public DiagnosticsViewModel()
        {
            this.Entries = new List<DiagnosticsEntryViewModel>();
            this.SampleEntries = new List<DiagnosticsEntryViewModel>();
            this.Groups = new List<DiagnosticsGroupViewModel>();
            this.LevelOptions = new List<DiagnosticsFilterOption>();
            this.GroupByOptions = new List<DiagnosticsFilterOption>();
            this.LoggerOptions = new List<DiagnosticsFilterOption>();
            this.AppliedFilters = new List<string>();
            this.FileSummaries = new List<string>();
            this.SelectedLevels = new List<string>();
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
        public PaginationViewModel? Pagination { get; set; }

        /// <summary>
        /// SelectedLevel holds one value while SelectedLevels holds several; each is set on its
        /// own.
        /// </summary>
        public string SelectedLevel { get; set; }
        public string SelectedGroupBy { get; set; }
        public string SelectedLogger { get; set; }
        public List<string> SelectedLevels { get; }
        public string SearchText { get; set; }
        public string DateTimeFrom { get; set; }
        public string DateTimeTo { get; set; }
        public string DirectoryHint { get; set; }
        /// <summary>
        /// PageSize and PageSizeMax are plain ints; nothing in this class holds PageSize within
        /// PageSizeMax or above zero.
        /// </summary>
        public int PageSize { get; set; }
        public int PageSizeMax { get; set; }
        public string EntriesJson { get; set; }
        public string SampleEntriesJson { get; set; }
        public string SelectedLevelsJson { get; set; }

        public bool HasEntries => this.Entries.Count > 0;
        /// <summary>
        /// Samples show only when there are no real entries: 0 entries and 3 samples give true,
        /// while 5 entries give false whatever the samples.
        /// </summary>
        public bool ShowSample => !this.HasEntries && this.SampleEntries.Count > 0;
        public bool HasGroups => this.Groups.Count > 0;
        /// <summary>
        /// Depends only on Pagination being set, not on what it contains.
        /// </summary>
        public bool HasPagination => this.Pagination != null;
        public bool HasAppliedFilters => this.AppliedFilters.Count > 0;
        public bool HasFiles => this.FileSummaries.Count > 0;

        public string GroupName { get; set; }
        public string GroupDescription { get; set; }

        public string ServerName { get; set; }
        public string ServerDescription { get; set; }

        public string Address { get; set; }
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Settings and Filters are null unless assigned, unlike the lists.
        /// </summary>
        public DiagnosticsSettings? Settings { get; set; }
        public DiagnosticsFilters? Filters { get; set; }
    }

    public sealed class DiagnosticsSettings
    {
        /// <summary>
        /// Both are preformatted strings; no parsing or time conversion happens here.
        /// </summary>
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
        /// There is one flag per log level, so any mix of levels can be selected at once, alongside
        /// the text filters above.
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
        /// ExceptionLines is created here, so an entry without an exception still has an empty
        /// list.
        /// </summary>
        public DiagnosticsEntryViewModel()
        {
            this.ExceptionLines = new List<string>();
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
        /// Percentage is text set by the builder; it is not computed from Count here.
        /// </summary>
        public string Percentage { get; set; }
        public string BadgeCss { get; set; }
        public string SampleMessage { get; set; }
        /// <summary>
        /// Whitespace-only messages count as absent, so a message of two spaces gives false.
        /// </summary>
        public bool HasSampleMessage => !string.IsNullOrWhiteSpace(this.SampleMessage);
    }

    public sealed class DiagnosticsFilterOption
    {
        public string Value { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Several options in one list may have Selected set at once, since nothing here limits it.
        /// </summary>
        public bool Selected { get; set; }
    }
}
