/*
 * Reads the agent's JSON-lines diagnostics logs and turns them into either a filtered, paged and
 * grouped page model or a single monitoring status. The logs are the base log file and its
 * numbered rotations, found in folders around the application base directory. For the page,
 * BuildDiagnosticsView normalizes the query and finds directories and files. ReadEntries then
 * parses each line with ParseEntry, filters it with TryIncludeEntry and keeps the newest matches
 * in a bounded queue, and MapReadResultToViewModel sorts, pages and groups them.
 * GetCurrentDiagnosticsStatus uses the same directory, file and parsing helpers. It caches its
 * verdict for a few minutes in static fields guarded by one lock, and ClearMonitoringCache empties
 * that cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

internal sealed class DiagnosticsLogHelper : HelperBase
{
    /// <summary>
    /// Fixed identifier for the single action that GetActions returns, so every call describes the
    /// action with the same id.
    /// </summary>
    private static readonly Guid DiagnosticsViewActionId = Guid.Parse("6D7B7F96-88E0-465C-A6B7-9F6E8995ECE3");
    /// <summary>
    /// Prefix that ParseSequenceNumber requires before it reads a numeric rotation suffix from a
    /// file name.
    /// </summary>
    private const string DiagnosticsBaseFileName = "diagnostic.log.json";
    /// <summary>
    /// The trailing wildcard matches both the base log file and rotated copies such as
    /// "diagnostic.log.json.1" in a single directory search.
    /// </summary>
    private const string DiagnosticsFilePattern = "diagnostic.log.json*";
    /// <summary>
    /// Levels shown and used as the read filter whenever the request names no level, so by default
    /// only warnings and worse are listed.
    /// </summary>
    private static readonly string[] DefaultLevelSelection = new[] { "WARN", "ERROR", "FATAL" };
    /// <summary>
    /// Severity order used by OrderLevels to sort level lists; values missing from it sort after
    /// all of these.
    /// </summary>
    private static readonly string[] LevelOrdering = new[] { "TRACE", "DEBUG", "INFO", "WARN", "ERROR", "FATAL" };
    private const string DefaultGroupLabel = "Unspecified";
    private const string FileSummaryFormat = "{0} (line {1})";
    /// <summary>
    /// The group keys are lowercase because NormalizeGroup lowercases input before it matches them.
    /// ParseEntry also reuses the level, logger and message keys as JSON property names.
    /// </summary>
    private const string GroupNone = "none";
    private const string GroupLevel = "level";
    private const string GroupLogger = "logger";
    private const string GroupApplication = "application";
    private const string GroupErrorCode = "errorcode";
    private const string GroupMessage = "message";
    private const string LevelTrace = "TRACE";
    private const string LevelDebug = "DEBUG";
    private const string LevelInfo = "INFO";
    private const string LevelWarn = "WARN";
    private const string LevelError = "ERROR";
    private const string LevelFatal = "FATAL";
    /// <summary>
    /// Message previews in the entry list are cut at 160 characters after whitespace is collapsed,
    /// and HasOverflow uses the same limit so the two always agree.
    /// </summary>
    private const int MessagePreviewLength = 160;
    /// <summary>
    /// Grouping by message uses an 80-character preview as the key, so messages that are identical
    /// up to that point fall into one group.
    /// </summary>
    private const int GroupPreviewLength = 80;
    /// <summary>
    /// Length of the sample message stored with each group when the group is first created.
    /// </summary>
    private const int GroupSamplePreviewLength = 120;
    /// <summary>
    /// Finds the first token of at least two letters or digits, a hyphen and at least two digits.
    /// Matching ignores case. For example, "order ORD-10542 failed" yields "ORD-10542".
    /// </summary>
    private static readonly Regex ErrorCodeRegex = new("\\b[A-Z0-9]{2,}-\\d{2,}\\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    /// <summary>
    /// Used by BuildPreview and HasOverflow to fold every run of whitespace, including line breaks,
    /// into one space.
    /// </summary>
    private static readonly Regex CollapseWhitespaceRegex = new(@"\s+", RegexOptions.Compiled);

    // Cache for monitoring status to reduce disk I/O during frequent checks
    private static DateTime _lastMonitoringCheck = DateTime.MinValue;
    /// <summary>
    /// Last status computed by GetCurrentDiagnosticsStatus. Its text is stored alongside and its
    /// time in _lastMonitoringCheck, and all three are read and written only under
    /// _monitoringCacheLock.
    /// </summary>
    private static ResourceStatusCode _cachedMonitoringStatus = ResourceStatusCode.Success;
    private static string _cachedMonitoringLogText = string.Empty;
    /// <summary>
    /// Guards the three cache fields. GetCurrentDiagnosticsStatus also holds it while it reads the
    /// files, so concurrent status checks wait for one evaluation instead of running several.
    /// </summary>
    private static readonly object _monitoringCacheLock = new();
    /// <summary>
    /// Window in minutes during which a repeat status request returns the cached result without
    /// touching the disk.
    /// </summary>
    private const int MonitoringCacheMinutes = 5;

    /// <summary>
    /// Resetting the timestamp to DateTime.MinValue makes the elapsed time on the next status check
    /// far larger than the cache window, so that check re-reads the log files.
    /// </summary>
    internal static void ClearMonitoringCache()
    {
        lock (_monitoringCacheLock)
        {
            _lastMonitoringCheck = DateTime.MinValue;
            _cachedMonitoringStatus = ResourceStatusCode.Success;
            _cachedMonitoringLogText = string.Empty;
        }
    }

    /// <summary>
    /// Returns one GET action for the diagnostics view. The caller's field list is assigned by
    /// reference, so the action shares that same list instance.
    /// </summary>
    internal static IEnumerable<Action> GetActions(List<Field> defaultFields)
    {
        return new List<Action>
        {
            new()
            {
                ActionId = DiagnosticsViewActionId,
                Name = "Diagnostics_View",
                DisplayName = "Diagnostics",
                Description = "Display entries from diagnostics log files",
                Method = "GET",
                Fields = defaultFields
            }
        };
    }

    /// <summary>
    /// Builds the whole diagnostics page model. The method fixes the level, logger and group
    /// choices first, reads and filters the log lines, and then fills entries, groups, file
    /// summaries and paging. Last, it serializes the JSON copies the page uses. clearDateTime hides
    /// older entries unless options.FromUtc is set.
    /// </summary>
    internal static DiagnosticsViewModel BuildDiagnosticsView(
        string resourceName,
        string categoryName,
        string applicationName,
        DiagnosticsLogQueryOptions options,
        DateTimeOffset? clearDateTime = null,
        GroupConfiguration group = null,
        WindowsServerEntry windowsServer = null)
    {
        // A missing query falls back to defaults: page 1, page size 100, no filters.
        if (options is null)
        {
            options = new DiagnosticsLogQueryOptions();
        }

        // Page and page size must be clamped before MapReadResultToViewModel computes offsets from
        // them.
        options.Normalize();

        // Unrecognized or empty group names become "none", so every later switch on the group sees
        // one of the known keys.
        var normalizedGroup = NormalizeGroup(options.GroupBy);
        // The logger is kept twice: lowercased for exact comparison against entries, and only
        // trimmed for display and dropdown selection.
        var normalizedLoggerForFiltering = NormalizeLogger(options.Logger);
        var sanitizedLoggerForDisplay = SanitizeLogger(options.Logger);
        var normalizedNdcForFiltering = NormalizeNdc(options.Ndc);
        // Parses the free-text level list, for example "warn|Error" into {WARN, ERROR}. An empty
        // set means the caller gave no usable level.
        var selectedLevelSet = NormalizeLevels(options.Level);
        var hasExplicitLevelFilter = selectedLevelSet.Count > 0;
        // Without an explicit level the default WARN, ERROR, FATAL list applies. The resulting set
        // is passed to ReadEntries as a real filter, not only as a display choice.
        var displayLevelList = hasExplicitLevelFilter ? OrderLevels(selectedLevelSet) : GetDefaultLevelSelection();
        var displayLevelSet = new HashSet<string>(displayLevelList, StringComparer.OrdinalIgnoreCase);
        // PageSizeMax matches the 500 cap in DiagnosticsLogQueryOptions.Normalize.
        // Filters.DateTimeFrom falls back to the clear time when no From date is given, mirroring
        // how ReadEntries applies the clear time.
        var viewModel = new DiagnosticsViewModel
        {
            ResourceName = resourceName,
            CategoryName = categoryName,
            ApplicationName = applicationName,
            SelectedGroupBy = normalizedGroup,
            SelectedLogger = sanitizedLoggerForDisplay,
            SearchText = options.SearchText ?? string.Empty,
            DateTimeFrom = FormatDate(options.FromUtc),
            DateTimeTo = FormatDate(options.ToUtc),
            PageSize = options.PageSize,
            PageSizeMax = 500,
            GroupName = group?.Name ?? "Local",
            GroupDescription = group?.Description ?? "Local diagnostics",
            ServerName = windowsServer?.HostName ?? windowsServer?.Name ?? Environment.MachineName,
            ServerDescription = windowsServer?.Description ?? "Monitoring Agent diagnostics",
            Address = windowsServer?.Address ?? "localhost",
            Name = windowsServer?.Name ?? Environment.MachineName,
            Description = "Diagnostics",
            Settings = new DiagnosticsSettings
            {
                ClearDateTime = clearDateTime?.DateTime.ToString("o", CultureInfo.InvariantCulture),
                ClearDateTimeUTC = clearDateTime?.UtcDateTime.ToString("o", CultureInfo.InvariantCulture)
            },
            Filters = new DiagnosticsFilters
            {
                Message = options.SearchText ?? string.Empty,
                Logger = options.Logger ?? string.Empty,
                Ndc = options.Ndc ?? string.Empty,
                DateTimeFrom = options.FromUtc.HasValue ? options.FromUtc.Value.UtcDateTime.ToString("o", CultureInfo.InvariantCulture) : clearDateTime.HasValue ? clearDateTime.Value.UtcDateTime.ToString("o", CultureInfo.InvariantCulture) : string.Empty,
                DateTimeTo = options.ToUtc.HasValue ? options.ToUtc.Value.UtcDateTime.ToString("o", CultureInfo.InvariantCulture) : string.Empty,
                LevelTrace = false,
                LevelDebug = false,
                LevelInfo = false,
                LevelWarn = false,
                LevelError = false,
                LevelFatal = false,
            }
        };

        // SelectedLevels holds the effective levels in severity order, including the default list
        // when none was requested.
        foreach (var level in displayLevelList)
        {
            viewModel.SelectedLevels.Add(level);
        }

        // SelectedLevel stays empty when the defaults apply, so the page can tell an implicit
        // default from a user choice such as "WARN, ERROR".
        viewModel.SelectedLevel = hasExplicitLevelFilter ? string.Join(", ", viewModel.SelectedLevels) : string.Empty;

        // Level checkboxes are marked from the effective list, so the default levels show as
        // checked.
        PopulateLevelOptions(viewModel, viewModel.SelectedLevels);
        PopulateGroupOptions(viewModel, normalizedGroup);

        // The comma-joined directory list is exposed as a hint, so the page can show where it
        // looked even when no files were found.
        var candidateDirectories = ResolveCandidateDirectories();
        viewModel.DirectoryHint = candidateDirectories.Count == 0 ? string.Empty : string.Join(", ", candidateDirectories);

        var logFiles = ResolveLogFiles(candidateDirectories);

        // displayLevelSet is passed as the level filter here, so entries outside the effective
        // levels are never buffered.
        var readResult = ReadEntries(
            logFiles,
            options,
            displayLevelSet,
            normalizedGroup,
            normalizedLoggerForFiltering,
            normalizedNdcForFiltering,
            clearDateTime);

        // The logger list comes from entries that passed the time, level and search checks but not
        // the logger filter. Picking a logger therefore does not shrink the dropdown to that
        // logger alone.
        PopulateLoggerOptions(viewModel, readResult.Loggers);

        // Rebuilt from SelectedLevels, so it holds the same levels as displayLevelSet. It is never
        // empty, because both the explicit and the default lists contain at least one level.
        var displayLevelFilter = new HashSet<string>(viewModel.SelectedLevels, StringComparer.OrdinalIgnoreCase);

        // Fills entries, groups, file summaries and pagination on viewModel. It returns every
        // converted entry, not just the current page.
        var filteredExport = MapReadResultToViewModel(
            viewModel,
            readResult,
            options,
            normalizedGroup,
            displayLevelFilter);

        // The current page can only be empty when no entry matched at all, because paging pulls an
        // offset past the end back to the last window. Placeholder rows are added only in that
        // case.
        if (viewModel.Entries.Count == 0)
        {
            AppendSampleEntries(viewModel.SampleEntries);
        }

        // EntriesJson carries every buffered match across all pages, while viewModel.Entries holds
        // only the current page.
        viewModel.EntriesJson = JsonConvert.SerializeObject(filteredExport, Newtonsoft.Json.Formatting.None);
        viewModel.SampleEntriesJson = JsonConvert.SerializeObject(viewModel.SampleEntries, Newtonsoft.Json.Formatting.None);
        viewModel.SelectedLevelsJson = JsonConvert.SerializeObject(viewModel.SelectedLevels, Newtonsoft.Json.Formatting.None);
        // These checkboxes use a case-sensitive substring test on the raw request text rather than
        // the parsed set. "WARNING" therefore sets LevelWarn, lowercase input sets none, and the
        // implicit default leaves all six false.
        viewModel.Filters.LevelTrace = options.Level?.Contains(LevelTrace) ?? false;
        viewModel.Filters.LevelDebug = options.Level?.Contains(LevelDebug) ?? false;
        viewModel.Filters.LevelInfo = options.Level?.Contains(LevelInfo) ?? false;
        viewModel.Filters.LevelWarn = options.Level?.Contains(LevelWarn) ?? false;
        viewModel.Filters.LevelError = options.Level?.Contains(LevelError) ?? false;
        viewModel.Filters.LevelFatal = options.Level?.Contains(LevelFatal) ?? false;

        viewModel.AppliedFilters.Clear();
        // Labels are only built for what the request set explicitly. Default levels are left out
        // because hasExplicitLevelFilter is false for them.
        var appliedFilters = BuildAppliedFilters(options, normalizedGroup, viewModel.SelectedLevels, viewModel.SelectedLogger, hasExplicitLevelFilter);
        for (var i = 0; i < appliedFilters.Count; i++)
        {
            viewModel.AppliedFilters.Add(appliedFilters[i]);
        }

        return viewModel;
    }

    /// <summary>
    /// Takes the buffered matches, orders them newest first and converts them all. It then puts one
    /// page on viewModel, computes groups and per-file counts from the level-filtered set, and sets
    /// up pagination. The full converted list is the return value, used as the JSON export.
    /// </summary>
    private static List<DiagnosticsEntryViewModel> MapReadResultToViewModel(
        DiagnosticsViewModel viewModel,
        DiagnosticsLogReadResult readResult,
        DiagnosticsLogQueryOptions options,
        string normalizedGroup,
        ISet<string> displayLevelSet)
    {
        if (readResult is null)
        {
            return new List<DiagnosticsEntryViewModel>();
        }

        // Entries without a timestamp sort as DateTimeOffset.MinValue, which places them last.
        // Ties fall to file name descending, then line number descending, so later lines of the
        // same file come first.
        var mappedEntries = readResult.Entries
            .OrderByDescending(e => e.Timestamp ?? DateTimeOffset.MinValue)
            .ThenByDescending(e => e.FileName, StringComparer.OrdinalIgnoreCase)
            .ThenByDescending(e => e.LineNumber)
            .ToList();

        // Every buffered entry is converted, so the export includes entries outside the current
        // page.
        var exportEntries = new List<DiagnosticsEntryViewModel>(mappedEntries.Count);
        for (var i = 0; i < mappedEntries.Count; i++)
        {
            var vmEntry = ConvertToViewModel(mappedEntries[i], normalizedGroup);
            exportEntries.Add(vmEntry);
        }

        // Groups and file summaries use the raw entries, while the page uses view models. Both
        // sides must be filtered by the same level set.
        var filteredEntries = FilterEntriesByLevel(mappedEntries, displayLevelSet);

        // When no specific level filter is selected, show all entries matching other filters
        if (displayLevelSet.Count == 0)
        {
            filteredEntries = mappedEntries;
        }

        // Matches on the view model's Level, which ConvertToViewModel defaults to INFO, so an
        // entry with no level is still listed when INFO is selected.
        var filteredViewModels = displayLevelSet.Count == 0
            ? exportEntries
            : exportEntries
                .Where(entry => !string.IsNullOrEmpty(entry.Level) && displayLevelSet.Contains(entry.Level))
                .ToList();

        // One-based page to zero-based offset: page 3 with page size 100 starts at entry 200. A
        // negative result is clamped to zero.
        var pageOffset = (options.Page - 1) * options.PageSize;
        if (pageOffset < 0)
        {
            pageOffset = 0;
        }

        var total = filteredViewModels.Count;
        // An offset past the end moves to the last full window instead of showing an empty page.
        // With 250 matches, page size 100 and page 5, the offset becomes 150, entries 150 to 249
        // are shown and pagination reports page 2.
        if (pageOffset >= total)
        {
            pageOffset = Math.Max(0, total - options.PageSize);
        }

        var pagedEntries = filteredViewModels
            .Skip(pageOffset)
            .Take(options.PageSize)
            .ToList();

        viewModel.Entries.Clear();
        for (var i = 0; i < pagedEntries.Count; i++)
        {
            // Index restarts at 0 on each page. Only entries on the current page get it, although
            // the same objects also appear in the returned export.
            pagedEntries[i].Index = i;
            viewModel.Entries.Add(pagedEntries[i]);
        }

        viewModel.Groups.Clear();
        // Groups are rebuilt from the buffered, level-filtered entries, so their counts cover at
        // most the buffer limit. The largest group comes first, and each percentage is taken
        // against the same filtered count.
        foreach (var group in BuildGroups(filteredEntries, normalizedGroup)
                     .OrderByDescending(g => g.Value.Count))
        {
            var groupViewModel = new DiagnosticsGroupViewModel
            {
                Key = group.Key,
                Label = group.Value.Label,
                Count = group.Value.Count,
                BadgeCss = ResolveLevelBadge(group.Value.Level),
                Percentage = FormatPercentage(group.Value.Count, filteredEntries.Count),
                SampleMessage = group.Value.SampleMessage
            };

            viewModel.Groups.Add(groupViewModel);
        }

        viewModel.FileSummaries.Clear();
        // Each line reads like "diagnostic.log.json (12 matches)", ordered from the file with the
        // most matches.
        foreach (var file in BuildFileSummaries(filteredEntries).OrderByDescending(f => f.Value))
        {
            var summaryEntry = string.Format(CultureInfo.InvariantCulture, "{0} ({1} matches)", file.Key, file.Value);
            viewModel.FileSummaries.Add(summaryEntry);
        }

        // An empty result still reports page 1. Otherwise the page number comes from the clamped
        // offset, not from the requested page.
        var pagination = new PaginationViewModel
        {
            Page = total == 0 ? 1 : (pageOffset / options.PageSize) + 1,
            NumberOfItems = options.PageSize,
            TotalNumberOfItemsAvailable = total
        };
        pagination.Pages = pagination.GeneratePages();

        viewModel.Pagination = pagination;

        return exportEntries;
    }

    /// <summary>
    /// The "u" pattern prints the instant converted to UTC as year-month-day hour:minute:second
    /// followed by Z. A missing value gives an empty string.
    /// </summary>
    private static string FormatDate(DateTimeOffset? value)
    {
        if (!value.HasValue)
        {
            return string.Empty;
        }

        return value.Value.ToString("u", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Always appends the six levels in severity order with fixed labels. The selection test is
    /// case-insensitive. The list is not cleared first, so it relies on a fresh view model.
    /// </summary>
    private static void PopulateLevelOptions(DiagnosticsViewModel viewModel, IEnumerable<string> selectedLevels)
    {
        var selectedSet = new HashSet<string>(selectedLevels ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);

        AddLevelOption(viewModel.LevelOptions, LevelTrace, "Trace", selectedSet);
        AddLevelOption(viewModel.LevelOptions, LevelDebug, "Debug", selectedSet);
        AddLevelOption(viewModel.LevelOptions, LevelInfo, "Information", selectedSet);
        AddLevelOption(viewModel.LevelOptions, LevelWarn, "Warning", selectedSet);
        AddLevelOption(viewModel.LevelOptions, LevelError, "Error", selectedSet);
        AddLevelOption(viewModel.LevelOptions, LevelFatal, "Fatal", selectedSet);
    }

    private static void AddLevelOption(List<DiagnosticsFilterOption> options, string value, string label, HashSet<string> selectedSet)
    {
        options.Add(new DiagnosticsFilterOption
        {
            Value = value,
            Label = label,
            Selected = selectedSet.Contains(value)
        });
    }

    /// <summary>
    /// Appends one option per supported group key in a fixed order and marks the one whose key
    /// equals the normalized choice.
    /// </summary>
    private static void PopulateGroupOptions(DiagnosticsViewModel viewModel, string selectedGroup)
    {
        AddGroupOption(viewModel.GroupByOptions, GroupNone, "No grouping", selectedGroup);
        AddGroupOption(viewModel.GroupByOptions, GroupLevel, "Level", selectedGroup);
        AddGroupOption(viewModel.GroupByOptions, GroupLogger, "Logger", selectedGroup);
        AddGroupOption(viewModel.GroupByOptions, GroupApplication, "Application", selectedGroup);
        AddGroupOption(viewModel.GroupByOptions, GroupErrorCode, "Error code", selectedGroup);
        AddGroupOption(viewModel.GroupByOptions, GroupMessage, "Message signature", selectedGroup);
    }

    private static void AddGroupOption(List<DiagnosticsFilterOption> options, string value, string label, string selectedValue)
    {
        options.Add(new DiagnosticsFilterOption
        {
            Value = value,
            Label = label,
            Selected = string.Equals(value, selectedValue, StringComparison.OrdinalIgnoreCase)
        });
    }

    /// <summary>
    /// "All loggers" is always first and is selected when no logger filter is set. The rest are the
    /// trimmed, non-empty logger names seen during reading, merged case-insensitively and sorted
    /// alphabetically.
    /// </summary>
    private static void PopulateLoggerOptions(DiagnosticsViewModel viewModel, IEnumerable<string> loggers)
    {
        viewModel.LoggerOptions.Clear();
        viewModel.LoggerOptions.Add(new DiagnosticsFilterOption
        {
            Value = string.Empty,
            Label = "All loggers",
            Selected = string.IsNullOrEmpty(viewModel.SelectedLogger)
        });

        if (loggers is null)
        {
            return;
        }

        foreach (var logger in loggers
            .Select(logger => SanitizeLogger(logger))
            .Where(logger => !string.IsNullOrEmpty(logger))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(logger => logger, StringComparer.OrdinalIgnoreCase))
        {
            viewModel.LoggerOptions.Add(new DiagnosticsFilterOption
            {
                Value = logger,
                Label = logger,
                Selected = string.Equals(logger, viewModel.SelectedLogger, StringComparison.OrdinalIgnoreCase)
            });
        }
    }

    /// <summary>
    /// Collects matching files from each existing directory. A failure while enumerating one
    /// directory is logged as a warning and does not stop the others.
    /// </summary>
    private static List<string> ResolveLogFiles(IEnumerable<string> directories)
    {
        var files = new List<string>();

        foreach (var directory in directories)
        {
            if (string.IsNullOrEmpty(directory))
            {
                continue;
            }

            try
            {
                if (!Directory.Exists(directory))
                {
                    continue;
                }

                var found = Directory.GetFiles(directory, DiagnosticsFilePattern, SearchOption.TopDirectoryOnly);
                if (found is not null && found.Length > 0)
                {
                    files.AddRange(found);
                }
            }
            catch (Exception exception)
            {
                GetLogger<DiagnosticsLogHelper>().Warn($"Failed to enumerate diagnostics files in '{directory}'", exception);
            }
        }

        // Orders files by rotation number, highest first, with the unnumbered base file last.
        files.Sort(CompareLogFileSequence);
        return files;
    }

    /// <summary>
    /// A higher sequence number sorts earlier: ".3" comes before ".2", then ".1", then the base
    /// file with 0. Equal numbers fall back to a case-insensitive path comparison so the order is
    /// deterministic.
    /// </summary>
    private static int CompareLogFileSequence(string left, string right)
    {
        var leftSequence = ParseSequenceNumber(left);
        var rightSequence = ParseSequenceNumber(right);

        var comparison = rightSequence.CompareTo(leftSequence);
        if (comparison != 0)
        {
            return comparison;
        }

        return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the numeric rotation suffix from a file name. "diagnostic.log.json.7" splits into four
    /// dot-separated parts and yields 7. The base name has only three parts and yields 0, as does
    /// any non-numeric suffix.
    /// </summary>
    private static int ParseSequenceNumber(string filePath)
    {
        var fileName = Path.GetFileName(filePath);
        if (string.IsNullOrEmpty(fileName))
        {
            return 0;
        }

        if (!fileName.StartsWith(DiagnosticsBaseFileName, StringComparison.OrdinalIgnoreCase))
        {
            return 0;
        }

        var parts = fileName.Split('.');
        if (parts.Length <= 3)
        {
            return 0;
        }

        var suffix = parts[parts.Length - 1];
        if (int.TryParse(suffix, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
        {
            return number;
        }

        return 0;
    }

    /// <summary>
    /// Reads the files in the given order through one shared context, so filters, the bounded
    /// buffer and the result persist from file to file. Afterwards the buffer is copied into
    /// result.Entries.
    /// </summary>
    private static DiagnosticsLogReadResult ReadEntries(
        IList<string> files,
        DiagnosticsLogQueryOptions options,
        ISet<string> normalizedLevels,
        string normalizedGroup,
        string normalizedLogger,
        string normalizedNdc,
        DateTimeOffset? clearTimestamp = null)
    {
        var result = new DiagnosticsLogReadResult();

        if (files is null || files.Count == 0)
        {
            return result;
        }

        // PageSize is at most 500 after Normalize, so from BuildDiagnosticsView this limit is
        // 2000.
        var bufferLimit = Math.Max(2000, options.PageSize);
        var buffer = new Queue<DiagnosticsLogEntry>(bufferLimit);
        // The search text is trimmed and lowercased once, so each field comparison only lowercases
        // the entry side.
        var searchValue = PrepareSearch(options.SearchText);
        var reachedUpperBound = false;
        // An explicit From date replaces the clear time as the lower cut-off. The clear time only
        // applies when no From date was requested.
        var upperBound = options.FromUtc.HasValue ? null : clearTimestamp;
        var context = new DiagnosticsReadContext(options, normalizedLevels, normalizedGroup, bufferLimit, searchValue, result, buffer, upperBound)
        {
            NormalizedLogger = normalizedLogger,
            NormalizedNdc = normalizedNdc
        };

        // Once any entry later than ToUtc is seen, the remaining lines and all remaining files are
        // skipped.
        for (var index = 0; index < files.Count && !reachedUpperBound; index++)
        {
            var filePath = files[index];
            if (!File.Exists(filePath))
            {
                continue;
            }

            try
            {
                ProcessLogFile(filePath, context, ref reachedUpperBound);
            }
            catch (Exception exception)
            {
                GetLogger<DiagnosticsLogHelper>().Warn($"Failed to read diagnostics log '{filePath}'", exception);
            }
        }

        // The buffer holds the last matches in read order, up to bufferLimit of them.
        var buffered = buffer.ToArray();
        for (var index = 0; index < buffered.Length; index++)
        {
            result.Entries.Add(buffered[index]);
        }

        return result;
    }

    /// <summary>
    /// Streams one file line by line through parsing and filtering. Each match is counted into the
    /// result and pushed into the shared queue. Line numbers are 1-based and feed the entry id and
    /// file summary.
    /// </summary>
    private static void ProcessLogFile(string filePath, DiagnosticsReadContext context, ref bool reachedUpperBound)
    {
        // FileShare.ReadWrite lets the file be opened while the logging side still has it open for
        // writing.
        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        // UTF-8 is the fallback. The final argument lets a byte-order mark pick the actual
        // encoding.
        using var reader = new StreamReader(fileStream, Encoding.UTF8, true);
        long lineNumber = 0;

        while (!reachedUpperBound)
        {
            var line = reader.ReadLine();
            if (line is null)
            {
                break;
            }

            lineNumber++;

            // Blank lines parse to null and are then rejected by TryIncludeEntry. Malformed lines
            // come back as parse-error entries rather than being dropped.
            var entry = ParseEntry(line, filePath, lineNumber);

            if (!TryIncludeEntry(
                entry,
                context.Options,
                context.NormalizedLevels,
                context.NormalizedLogger,
                context.NormalizedNdc,
                context.SearchValue,
                context.Result.Loggers,
                context.ClearTimestamp,
                out var beyondUpperBound))
            {
                // Only a timestamp past ToUtc sets this flag. The while condition then ends this
                // file, and the flag also stops the loop in ReadEntries.
                if (beyondUpperBound)
                {
                    reachedUpperBound = true;
                }

                continue;
            }

            // Counting happens before buffering, so file and group counts in the result include
            // matches later evicted from the queue.
            RegisterMatch(context.Result, entry, context.NormalizedGroup);

            // When the queue is full the oldest match is dropped. With 2500 matches and a limit of
            // 2000, the first 500 read are discarded.
            if (context.Buffer.Count == context.BufferLimit)
            {
                context.Buffer.Dequeue();
            }

            // TryIncludeEntry returns false for a null entry, so entry is non-null here.
            context.Buffer.Enqueue(entry!);
        }
    }

    /// <summary>
    /// Applies the filters in a fixed order: clear time, From, To, level, search text, then logger
    /// and NDC. beyondUpperBound is true only when the To date rejected the entry. Entries without
    /// a timestamp pass all three date checks.
    /// </summary>
    private static bool TryIncludeEntry(
        DiagnosticsLogEntry entry,
        DiagnosticsLogQueryOptions options,
        ISet<string> normalizedLevels,
        string normalizedLogger,
        string normalizedNdc,
        string searchValue,
        ISet<string> loggers,
        DateTimeOffset? clearTimestamp,
        out bool beyondUpperBound)
    {
        beyondUpperBound = false;

        if (entry is null)
        {
            return false;
        }

        // Strictly-before comparison, so an entry stamped exactly at the clear time is kept.
        if (clearTimestamp.HasValue
            && entry.Timestamp.HasValue
            && entry.Timestamp.Value < clearTimestamp.Value)
        {
            return false;
        }

        if (options.FromUtc.HasValue
            && entry.Timestamp.HasValue
            && entry.Timestamp.Value < options.FromUtc.Value)
        {
            return false;
        }

        if (options.ToUtc.HasValue
            && entry.Timestamp.HasValue
            && entry.Timestamp.Value > options.ToUtc.Value)
        {
            beyondUpperBound = true;
            return false;
        }

        // Parse-error entries carry level ERROR, so they pass whenever ERROR is selected, which
        // includes the default.
        if (normalizedLevels is not null
            && normalizedLevels.Count > 0
            && !LevelMatches(entry.Level, normalizedLevels))
        {
            return false;
        }

        if (!EntryMatchesSearch(entry, searchValue))
        {
            return false;
        }

        // Loggers are recorded before the logger and NDC filters run, so the dropdown lists every
        // logger that passed the earlier checks.
        var sanitizedLogger = SanitizeLogger(entry.Logger);

        if (loggers is not null && !string.IsNullOrEmpty(sanitizedLogger))
        {
            loggers.Add(sanitizedLogger);
        }

        // The entry's logger is trimmed and lowercased, then compared for equality, so "App.Worker
        // " matches a filter of "app.worker" but not "app".
        if (!string.IsNullOrEmpty(normalizedLogger)
            && !string.Equals(NormalizeLogger(entry.Logger), normalizedLogger, StringComparison.Ordinal))
        {
            return false;
        }

        // Unlike the logger, the NDC filter is a lowercase substring match: a filter "req" matches
        // an NDC of "Request-42".
        if (!string.IsNullOrEmpty(normalizedNdc) && !NormalizeNdc(entry.Ndc).Contains(normalizedNdc))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// searchValue arrives already lowercased. Message, logger, application, exception text, file
    /// name and error code are each lowercased and checked for a substring. Thread and NDC are not
    /// searched.
    /// </summary>
    private static bool EntryMatchesSearch(DiagnosticsLogEntry entry, string searchValue)
    {
        if (string.IsNullOrEmpty(searchValue))
        {
            return true;
        }

        if (Contains(entry.Message, searchValue)
            || Contains(entry.Logger, searchValue)
            || Contains(entry.Application, searchValue)
            || Contains(entry.Exception, searchValue)
            || Contains(entry.FileName, searchValue))
        {
            return true;
        }

        if (!string.IsNullOrEmpty(entry.ErrorCode) && entry.ErrorCode.ToLowerInvariant().Contains(searchValue))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Empty or null source text never matches. Otherwise the source is lowercased invariantly
    /// before the ordinal substring test.
    /// </summary>
    private static bool Contains(string source, string searchValue)
    {
        if (string.IsNullOrEmpty(source))
        {
            return false;
        }

        return source.ToLowerInvariant().Contains(searchValue);
    }

    /// <summary>
    /// Feeds the read result's per-file and per-group tallies for every accepted entry, buffered or
    /// not.
    /// </summary>
    private static void RegisterMatch(DiagnosticsLogReadResult result, DiagnosticsLogEntry entry, string normalizedGroup)
    {
        IncrementFileCount(result.FileMatches, entry.FileName);
        AddGroupedEntry(result.Groups, entry, normalizedGroup);
    }

    /// <summary>
    /// Entries without a file name are counted under "Unspecified". Key equality follows the
    /// dictionary's comparer, which is case-insensitive for the dictionaries built here.
    /// </summary>
    private static void IncrementFileCount(IDictionary<string, int> fileMatches, string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            fileName = DefaultGroupLabel;
        }

        if (!fileMatches.ContainsKey(fileName))
        {
            fileMatches[fileName] = 0;
        }

        fileMatches[fileName]++;
    }

    /// <summary>
    /// Does nothing when grouping is off. The first entry seen for a key fixes the group's label,
    /// badge level and sample message, and later entries only raise the count. Grouping by logger
    /// where the first entry is ERROR keeps an error badge even if later ones are WARN.
    /// </summary>
    private static void AddGroupedEntry(IDictionary<string, DiagnosticsGroupAccumulator> groups, DiagnosticsLogEntry entry, string normalizedGroup)
    {
        if (string.IsNullOrEmpty(normalizedGroup) || string.Equals(normalizedGroup, GroupNone, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var key = DetermineGroupKey(entry, normalizedGroup);
        if (string.IsNullOrEmpty(key))
        {
            key = DefaultGroupLabel;
        }

        if (!groups.TryGetValue(key, out var accumulator))
        {
            accumulator = new DiagnosticsGroupAccumulator
            {
                Label = key,
                Level = entry.Level ?? LevelInfo,
                SampleMessage = BuildPreview(entry.Message, GroupSamplePreviewLength)
            };

            groups.Add(key, accumulator);
        }

        accumulator.Count++;
    }

    /// <summary>
    /// Maps an entry to its group key. Empty fields fall back to "Unspecified", or INFO for level.
    /// Any unknown group, including "none", also yields "Unspecified", which is what
    /// ConvertToViewModel stores as GroupValue when grouping is off.
    /// </summary>
    private static string DetermineGroupKey(DiagnosticsLogEntry entry, string normalizedGroup)
    {
        switch (normalizedGroup)
        {
            case GroupLevel:
                return string.IsNullOrEmpty(entry.Level) ? LevelInfo : entry.Level;
            case GroupLogger:
                return string.IsNullOrEmpty(entry.Logger) ? DefaultGroupLabel : entry.Logger;
            case GroupApplication:
                return string.IsNullOrEmpty(entry.Application) ? DefaultGroupLabel : entry.Application;
            case GroupErrorCode:
                return string.IsNullOrEmpty(entry.ErrorCode) ? DefaultGroupLabel : entry.ErrorCode;
            case GroupMessage:
                // Message grouping keys on the whitespace-collapsed 80-character preview, with the
                // ellipsis added when cut.
                return BuildPreview(entry.Message, GroupPreviewLength);
            default:
                return DefaultGroupLabel;
        }
    }

    /// <summary>
    /// With no levels given, a copy of the input is returned rather than the same list. Null
    /// entries are dropped only when a level set is applied.
    /// </summary>
    private static List<DiagnosticsLogEntry> FilterEntriesByLevel(List<DiagnosticsLogEntry> entries, ISet<string> levels)
    {
        if (entries is null)
        {
            return new List<DiagnosticsLogEntry>();
        }

        if (levels is null || levels.Count == 0)
        {
            return new List<DiagnosticsLogEntry>(entries);
        }

        return entries
            .Where(entry => entry is not null && LevelMatches(entry.Level, levels))
            .ToList();
    }

    /// <summary>
    /// The case-insensitive dictionary merges keys such as "Worker" and "worker", and the label of
    /// whichever arrives first is kept.
    /// </summary>
    private static Dictionary<string, DiagnosticsGroupAccumulator> BuildGroups(IEnumerable<DiagnosticsLogEntry> entries, string normalizedGroup)
    {
        var groups = new Dictionary<string, DiagnosticsGroupAccumulator>(StringComparer.OrdinalIgnoreCase);
        if (entries is null)
        {
            return groups;
        }

        foreach (var entry in entries)
        {
            if (entry is null)
            {
                continue;
            }

            AddGroupedEntry(groups, entry, normalizedGroup);
        }

        return groups;
    }

    /// <summary>
    /// Counts entries per file name for the summary list. An empty name is mapped to "Unspecified"
    /// here, although IncrementFileCount would do the same.
    /// </summary>
    private static Dictionary<string, int> BuildFileSummaries(IEnumerable<DiagnosticsLogEntry> entries)
    {
        var summary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        if (entries is null)
        {
            return summary;
        }

        foreach (var entry in entries)
        {
            if (entry is null)
            {
                continue;
            }

            var key = string.IsNullOrEmpty(entry.FileName) ? DefaultGroupLabel : entry.FileName;
            IncrementFileCount(summary, key);
        }

        return summary;
    }

    /// <summary>
    /// Copies one parsed entry into its display form. Missing text becomes an empty string, or "-"
    /// for the display timestamp. The level defaults to INFO. The raw JSON is re-indented, the
    /// message gets a preview with an overflow flag, and the exception text is split into lines.
    /// </summary>
    private static DiagnosticsEntryViewModel ConvertToViewModel(DiagnosticsLogEntry entry, string normalizedGroup)
    {
        if (entry is null)
        {
            return new DiagnosticsEntryViewModel();
        }

        var viewModel = new DiagnosticsEntryViewModel
        {
            EntryId = entry.EntryId,
            Level = entry.Level ?? LevelInfo,
            LevelCss = ResolveLevelBadge(entry.Level),
            LevelIcon = ResolveLevelIcon(entry.Level),
            TimestampIso = entry.Timestamp?.ToString("o", CultureInfo.InvariantCulture) ?? string.Empty,
            Timestamp = entry.Timestamp?.ToString("u", CultureInfo.InvariantCulture) ?? "-",
            TimestampDisplay = entry.Timestamp?.ToString("u", CultureInfo.InvariantCulture) ?? "-",
            Message = entry.Message ?? string.Empty,
            MessagePreview = BuildPreview(entry.Message, MessagePreviewLength),
            HasMessageOverflow = HasOverflow(entry.Message, MessagePreviewLength),
            Logger = entry.Logger ?? string.Empty,
            Ndc = entry.Ndc ?? string.Empty,
            Thread = entry.Thread ?? string.Empty,
            AppName = entry.Application ?? string.Empty,
            FileName = entry.FileName ?? string.Empty,
            FilePath = entry.FilePath ?? string.Empty,
            FileSummary = string.Format(CultureInfo.InvariantCulture, FileSummaryFormat, entry.FileName, entry.LineNumber),
            RawJson = FormatJsonForDisplay(entry.RawJson),
            HasException = !string.IsNullOrEmpty(entry.Exception),
            ExceptionPreview = BuildExceptionPreview(entry),
            ExceptionType = entry.ExceptionType ?? string.Empty,
            ErrorCode = entry.ErrorCode ?? string.Empty,
            GroupKey = normalizedGroup,
            GroupValue = DetermineGroupKey(entry, normalizedGroup),
            Sequence = entry.LineNumber.ToString(CultureInfo.InvariantCulture),
            IsParseError = entry.IsParseError,
            ParseError = entry.ParseError ?? string.Empty
        };

        if (!string.IsNullOrEmpty(entry.Exception))
        {
            // Splits on both CRLF and LF and keeps empty lines, so blank lines inside the
            // exception text keep their place.
            var splitLines = entry.Exception.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            for (var i = 0; i < splitLines.Length; i++)
            {
                viewModel.ExceptionLines.Add(splitLines[i]);
            }
        }

        return viewModel;
    }

    /// <summary>
    /// Uses the same normalization as BuildPreview, so it is true exactly when the preview is
    /// truncated. A message of 200 characters without runs of whitespace gives true for a limit of
    /// 160.
    /// </summary>
    private static bool HasOverflow(string value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var normalized = CollapseWhitespaceRegex.Replace(value.Trim(), " ");
        return normalized.Length > maxLength;
    }

    /// <summary>
    /// Pretty-prints the stored line. Any parse failure falls back to the original text instead of
    /// failing the conversion.
    /// </summary>
    private static string FormatJsonForDisplay(string rawJson)
    {
        if (string.IsNullOrWhiteSpace(rawJson))
        {
            return string.Empty;
        }

        try
        {
            return JToken.Parse(rawJson).ToString(Newtonsoft.Json.Formatting.Indented);
        }
        catch
        {
            return rawJson;
        }
    }

    /// <summary>
    /// Prefers the first line of the exception text. When that line is empty, as with text starting
    /// with a line break, it uses the exception type, and only then the literal "Exception". With
    /// no exception text, only the type or an empty string is returned.
    /// </summary>
    private static string BuildExceptionPreview(DiagnosticsLogEntry entry)
    {
        if (!string.IsNullOrEmpty(entry.Exception))
        {
            var splitLines = entry.Exception.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (splitLines.Length > 0 && !string.IsNullOrEmpty(splitLines[0]))
            {
                return splitLines[0];
            }

            if (!string.IsNullOrEmpty(entry.ExceptionType))
            {
                return entry.ExceptionType;
            }

            return "Exception";
        }

        if (!string.IsNullOrEmpty(entry.ExceptionType))
        {
            return entry.ExceptionType;
        }

        return string.Empty;
    }

    /// <summary>
    /// Produces human-readable chips for the filters the request set: levels only when chosen
    /// explicitly, trimmed search text, a group other than "none", the logger and the From and To
    /// dates. The NDC filter gets no chip.
    /// </summary>
    private static List<string> BuildAppliedFilters(DiagnosticsLogQueryOptions options, string normalizedGroup, IEnumerable<string> selectedLevels, string selectedLogger, bool includeLevels)
    {
        var result = new List<string>();

        if (includeLevels)
        {
            var levelsLabel = string.Join(", ", selectedLevels ?? Enumerable.Empty<string>());
            if (!string.IsNullOrEmpty(levelsLabel))
            {
                result.Add(string.Format(CultureInfo.InvariantCulture, "Levels: {0}", levelsLabel));
            }
        }

        if (!string.IsNullOrWhiteSpace(options.SearchText))
        {
            result.Add(string.Format(CultureInfo.InvariantCulture, "Contains: {0}", options.SearchText.Trim()));
        }

        if (!string.IsNullOrEmpty(normalizedGroup) && !string.Equals(normalizedGroup, GroupNone, StringComparison.OrdinalIgnoreCase))
        {
            result.Add(string.Format(CultureInfo.InvariantCulture, "Grouped by: {0}", normalizedGroup));
        }

        if (!string.IsNullOrEmpty(selectedLogger))
        {
            result.Add(string.Format(CultureInfo.InvariantCulture, "Logger: {0}", selectedLogger));
        }

        if (options.FromUtc.HasValue)
        {
            result.Add(string.Format(CultureInfo.InvariantCulture, "From: {0}", FormatDate(options.FromUtc)));
        }

        if (options.ToUtc.HasValue)
        {
            result.Add(string.Format(CultureInfo.InvariantCulture, "To: {0}", FormatDate(options.ToUtc)));
        }

        return result;
    }

    /// <summary>
    /// Trims and lowercases, then maps to a known key. "app" and "appname" both become
    /// "application", and anything else becomes "none".
    /// </summary>
    private static string NormalizeGroup(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return GroupNone;
        }

        var normalized = value.Trim().ToLowerInvariant();

        return normalized switch
        {
            GroupLevel => GroupLevel,
            GroupLogger => GroupLogger,
            GroupApplication => GroupApplication,
            "app" => GroupApplication,
            "appname" => GroupApplication,
            GroupErrorCode => GroupErrorCode,
            GroupMessage => GroupMessage,
            _ => GroupNone
        };
    }

    /// <summary>
    /// Uppercases, maps "WARNING" to WARN, and returns unknown values uppercased unchanged.
    /// "verbose" becomes "VERBOSE", which can still match entries whose level normalizes the same
    /// way.
    /// </summary>
    private static string NormalizeLevel(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = value.Trim().ToUpperInvariant();

        return normalized switch
        {
            LevelTrace => LevelTrace,
            LevelDebug => LevelDebug,
            LevelError => LevelError,
            LevelFatal => LevelFatal,
            LevelInfo => LevelInfo,
            LevelWarn => LevelWarn,
            "WARNING" => LevelWarn,
            _ => normalized
        };
    }

    /// <summary>
    /// Splits on commas, semicolons, pipes and whitespace, so "warn; Error  fatal" yields {WARN,
    /// ERROR, FATAL}. Duplicates collapse through the case-insensitive set.
    /// </summary>
    private static ISet<string> NormalizeLevels(string value)
    {
        var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        if (string.IsNullOrWhiteSpace(value))
        {
            return result;
        }

        var parts = value.Split(new[] { ',', ';', '|', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < parts.Length; i++)
        {
            var normalized = NormalizeLevel(parts[i]);
            if (!string.IsNullOrEmpty(normalized))
            {
                result.Add(normalized);
            }
        }

        return result;
    }

    private static List<string> GetDefaultLevelSelection()
    {
        return OrderLevels(DefaultLevelSelection);
    }

    /// <summary>
    /// Normalizes, drops empties and duplicates, and sorts by position in LevelOrdering. {"FATAL",
    /// "debug"} becomes ["DEBUG", "FATAL"]. Unknown levels sort last and, because OrderBy is
    /// stable, keep their input order among themselves.
    /// </summary>
    private static List<string> OrderLevels(IEnumerable<string> levels)
    {
        if (levels is null)
        {
            return new List<string>();
        }

        return levels
            .Select(level => NormalizeLevel(level))
            .Where(level => !string.IsNullOrEmpty(level))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(level =>
            {
                // IndexOf compares case-sensitively, which works because NormalizeLevel has
                // already uppercased each value.
                var index = Array.IndexOf(LevelOrdering, level);
                return index < 0 ? int.MaxValue : index;
            })
            .ToList();
    }

    /// <summary>
    /// An empty or null set accepts everything. Otherwise an entry without a level is rejected, and
    /// membership uses the set's own comparer, which is case-insensitive for sets built in this
    /// class.
    /// </summary>
    private static bool LevelMatches(string entryLevel, ISet<string> normalizedLevels)
    {
        if (normalizedLevels is null || normalizedLevels.Count == 0)
        {
            return true;
        }

        if (string.IsNullOrEmpty(entryLevel))
        {
            return false;
        }

        return normalizedLevels.Contains(entryLevel);
    }

    /// <summary>
    /// Only trims, so display keeps the original casing. Whitespace-only input becomes an empty
    /// string, which the dropdown treats as no logger.
    /// </summary>
    private static string SanitizeLogger(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        return value.Trim();
    }

    /// <summary>
    /// Logger and NDC comparisons both go through the same trim and lowercase as the search text,
    /// so all three compare on equal footing.
    /// </summary>
    private static string NormalizeLogger(string value)
    {
        return PrepareSearch(value);
    }

    private static string NormalizeNdc(string value)
    {
        return PrepareSearch(value);
    }

    /// <summary>
    /// Maps a level to Bootstrap badge classes. Unknown or empty levels get the same light badge as
    /// TRACE.
    /// </summary>
    private static string ResolveLevelBadge(string level)
    {
        var normalized = NormalizeLevel(level);
        return normalized switch
        {
            LevelTrace => "badge badge-light",
            LevelDebug => "badge badge-secondary",
            LevelInfo => "badge badge-info",
            LevelWarn => "badge badge-warning",
            LevelError => "badge badge-danger",
            LevelFatal => "badge badge-dark",
            _ => "badge badge-light"
        };
    }

    /// <summary>
    /// Maps a level to icon classes. Unknown or empty levels share the INFO icon.
    /// </summary>
    private static string ResolveLevelIcon(string level)
    {
        var normalized = NormalizeLevel(level);
        return normalized switch
        {
            LevelTrace => "fal fa-stream text-muted",
            LevelDebug => "fal fa-bug text-info",
            LevelInfo => "fal fa-circle-info text-primary",
            LevelWarn => "fal fa-exclamation-triangle text-warning",
            LevelError => "fal fa-times-circle text-danger",
            LevelFatal => "fal fa-skull-crossbones text-black",
            _ => "fal fa-circle-info text-primary"
        };
    }

    /// <summary>
    /// Empty and whitespace-only input both become an empty string, which every caller treats as no
    /// filter.
    /// </summary>
    private static string PrepareSearch(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        return value.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Turns one line into an entry, expecting one JSON object per line. Each field is tried under
    /// a lowercase property name and then a capitalized one. Text that fails to parse as JSON
    /// becomes a parse-error entry instead of throwing.
    /// </summary>
    private static DiagnosticsLogEntry ParseEntry(string line, string filePath, long lineNumber)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }

        try
        {
            var jObject = JObject.Parse(line);

            // The group key constants double as JSON property names here: "level", "message" and
            // "logger".
            var levelString = jObject.Value<string>(GroupLevel) ?? jObject.Value<string>("Level");
            var message = jObject.Value<string>(GroupMessage) ?? jObject.Value<string>("Message") ?? string.Empty;
            var logger = jObject.Value<string>(GroupLogger) ?? jObject.Value<string>("Logger") ?? string.Empty;
            var thread = jObject.Value<string>("thread") ?? jObject.Value<string>("Thread") ?? string.Empty;
            var ndc = jObject.Value<string>("ndc") ?? jObject.Value<string>("Ndc") ?? string.Empty;
            var app = jObject.Value<string>("appname") ?? jObject.Value<string>("ApplicationName") ?? string.Empty;
            var exception = jObject.Value<string>("exception") ?? jObject.Value<string>("Exception") ?? string.Empty;
            var exceptionType = jObject.Value<string>("exceptionType") ?? jObject.Value<string>("ExceptionType") ?? string.Empty;

            // "date" is preferred over "timestamp". A value that does not parse leaves the
            // timestamp null, and such entries pass every date filter in TryIncludeEntry.
            var timestampValue = jObject.Value<string>("date") ?? jObject.Value<string>("timestamp");
            DateTimeOffset? timestamp = null;
            if (!string.IsNullOrEmpty(timestampValue) && DateTimeOffset.TryParse(
                    timestampValue,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind,
                    out var parsedTimestamp))
            {
                // Parsed times are converted to UTC, so all timestamp comparisons and sorting
                // happen on one clock.
                timestamp = parsedTimestamp.ToUniversalTime();
            }

            // An absent or blank level becomes INFO, so every entry from a parsed line carries a
            // non-empty level.
            var normalizedLevel = NormalizeLevel(levelString);
            if (string.IsNullOrEmpty(normalizedLevel))
            {
                normalizedLevel = LevelInfo;
            }

            // The error code comes from the first matching token in the message, or from the
            // exception text when the message has none.
            var errorCode = ExtractErrorCode(message);
            if (string.IsNullOrEmpty(errorCode))
            {
                errorCode = ExtractErrorCode(exception);
            }

            return new DiagnosticsLogEntry
            {
                EntryId = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", Path.GetFileName(filePath), lineNumber),
                FileName = Path.GetFileName(filePath),
                FilePath = filePath,
                LineNumber = lineNumber,
                Timestamp = timestamp,
                Level = normalizedLevel,
                Message = message,
                Logger = logger,
                Thread = thread,
                Ndc = ndc,
                Application = app,
                RawJson = line,
                Exception = exception,
                ExceptionType = exceptionType,
                ErrorCode = errorCode
            };
        }
        catch (JsonException exception)
        {
            // A malformed line becomes an ERROR entry without a timestamp. It is therefore listed
            // under the default level filter, survives the date filters, and counts as an error in
            // the status check unless a clear time is set.
            return new DiagnosticsLogEntry
            {
                EntryId = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", Path.GetFileName(filePath), lineNumber),
                FileName = Path.GetFileName(filePath),
                FilePath = filePath,
                LineNumber = lineNumber,
                Timestamp = null,
                Level = LevelError,
                Message = "Unable to parse diagnostics entry",
                RawJson = line,
                IsParseError = true,
                ParseError = exception.Message
            };
        }
    }

    /// <summary>
    /// Returns the first regex match or an empty string, so later codes in the same text are
    /// ignored.
    /// </summary>
    private static string ExtractErrorCode(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var match = ErrorCodeRegex.Match(value);
        if (match.Success)
        {
            return match.Value;
        }

        return string.Empty;
    }

    /// <summary>
    /// Trims, collapses whitespace runs to single spaces, and cuts to maxLength, adding an ellipsis
    /// after trimming trailing spaces. "a   b\n c" becomes "a b c". A cut result is at most
    /// maxLength + 1 characters.
    /// </summary>
    private static string BuildPreview(string value, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var normalized = CollapseWhitespaceRegex.Replace(value.Trim(), " ");
        if (normalized.Length <= maxLength)
        {
            return normalized;
        }

        return normalized.Substring(0, maxLength).TrimEnd() + "…";
    }

    /// <summary>
    /// Non-positive inputs give "0%". Shares of 1% or more get one decimal place, and smaller ones
    /// up to two. 3 of 8 gives "37.5%", and 1 of 400 gives "0.25%".
    /// </summary>
    private static string FormatPercentage(int count, int total)
    {
        if (count <= 0 || total <= 0)
        {
            return "0%";
        }

        var percentage = (double)count / total * 100;
        if (percentage >= 1)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0}%", percentage);
        }

        return string.Format(CultureInfo.InvariantCulture, "{0:0.##}%", percentage);
    }

    /// <summary>
    /// Collects the directories that exist among four candidates: the application base directory,
    /// its "bin" subfolder, an IIS host subfolder under it, and the same IIS host folder beside it
    /// under the parent. Paths that resolve to the same string are kept only once.
    /// </summary>
    private static List<string> ResolveCandidateDirectories()
    {
        var candidates = new List<string>();

        var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        if (!string.IsNullOrEmpty(baseDirectory))
        {
            if (Directory.Exists(baseDirectory))
            {
                candidates.Add(baseDirectory);
            }

            var binDirectory = Path.Combine(baseDirectory, "bin");
            if (Directory.Exists(binDirectory))
            {
                candidates.Add(binDirectory);
            }

            var iisHostDirectory = Path.Combine(baseDirectory, "Gallerel.MonitoringAgent.WindowsServer.IISHost");
            if (Directory.Exists(iisHostDirectory))
            {
                candidates.Add(iisHostDirectory);
            }
        }

        if (!string.IsNullOrEmpty(baseDirectory))
        {
            var parent = Directory.GetParent(baseDirectory);
            if (parent is not null)
            {
                var parentIisHostDirectory = Path.Combine(parent.FullName, "Gallerel.MonitoringAgent.WindowsServer.IISHost");
                if (Directory.Exists(parentIisHostDirectory))
                {
                    candidates.Add(parentIisHostDirectory);
                }
            }
        }

        return candidates
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Gets the current monitoring status for diagnostics log files.
    /// Reads all diagnostic.log.json files and evaluates the overall monitoring result; results are cached for a few minutes.
    /// </summary>
    /// <param name="options">Diagnostics configuration options including the enabled flag and the clear timestamp.</param>
    /// <param name="logText">Output parameter containing any monitoring messages or errors detected.</param>
    /// <returns>Monitoring status code: Success (no issues), Error or Critical (warnings/errors found).</returns>
    internal static ResourceStatusCode GetCurrentDiagnosticsStatus(DiagnosticsOptions options, out string logText)
    {
        lock (_monitoringCacheLock)
        {
            // Disabled monitoring returns Success without reading or updating the cache. A null
            // options object does not count as disabled.
            if (options?.Enabled == false)
            {
                logText = "Diagnostics monitoring is disabled";
                return ResourceStatusCode.Success;
            }

            // Inside the window the cached verdict is returned even if the caller now passes a
            // different clear time. ClearMonitoringCache forces a fresh evaluation.
            var timeSinceLastCheck = DateTime.UtcNow - _lastMonitoringCheck;
            if (timeSinceLastCheck.TotalMinutes < MonitoringCacheMinutes)
            {
                logText = _cachedMonitoringLogText;
                return _cachedMonitoringStatus;
            }

            var ignoreOlderThanUtc = options?.ClearDateTime?.ToUniversalTime();

            var candidateDirectories = ResolveCandidateDirectories();
            // No directory and no files are both treated as healthy, and these results are cached
            // like any other.
            if (candidateDirectories.Count == 0)
            {
                _cachedMonitoringLogText = "No diagnostics log directory found.";
                _cachedMonitoringStatus = ResourceStatusCode.Success;
                _lastMonitoringCheck = DateTime.UtcNow;

                logText = _cachedMonitoringLogText;
                return _cachedMonitoringStatus;
            }

            var logFiles = ResolveLogFiles(candidateDirectories);
            if (logFiles.Count == 0)
            {
                _cachedMonitoringLogText = "No diagnostics log files found.";
                _cachedMonitoringStatus = ResourceStatusCode.Success;
                _lastMonitoringCheck = DateTime.UtcNow;

                logText = _cachedMonitoringLogText;
                return _cachedMonitoringStatus;
            }

            // The out parameter writes straight into the cached text field, so the status, text
            // and timestamp are refreshed together while the lock is still held.
            _cachedMonitoringStatus = EvaluateAllDiagnosticsFiles(logFiles, ignoreOlderThanUtc, out _cachedMonitoringLogText);
            _lastMonitoringCheck = DateTime.UtcNow;

            logText = _cachedMonitoringLogText;
            return _cachedMonitoringStatus;
        }
    }

    /// <summary>
    /// Evaluates all diagnostics log files (including rotated files) and determines monitoring status.
    /// Aggregates log levels from all files, skipping entries at or before the clear timestamp.
    /// </summary>
    /// <param name="logFiles">Diagnostics log files to evaluate.</param>
    /// <param name="ignoreOlderThanUtc">Entries at or before this timestamp are ignored.</param>
    /// <param name="logText">Output parameter containing any monitoring messages or errors detected.</param>
    /// <returns>Monitoring status code: Success (no issues), Error or Critical (warnings/errors found).</returns>
    private static ResourceStatusCode EvaluateAllDiagnosticsFiles(List<string> logFiles, DateTimeOffset? ignoreOlderThanUtc, out string logText)
    {
        // Unlike the page read, every line of every file is scanned with no buffer or early stop,
        // and only three flags and a warning count are kept.
        var hasEntries = false;
        var hasWarning = false;
        var hasError = false;
        var warningCount = 0;

        foreach (var logFile in logFiles)
        {
            if (!File.Exists(logFile))
            {
                continue;
            }

            try
            {
                using var fileStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(fileStream, Encoding.UTF8, true);
                long lineNumber = 0;

                while (reader.ReadLine() is { } line)
                {
                    lineNumber++;
                    var entry = ParseEntry(line, logFile, lineNumber);

                    // ParseEntry always sets a level, so in practice this skips only the null
                    // entries that blank lines produce.
                    if (!HasRelevantLevel(entry))
                    {
                        continue;
                    }

                    // Filter by Clear timestamp
                    if (ignoreOlderThanUtc.HasValue && entry is not null)
                    {
                        // Uses <=, so an entry stamped exactly at the clear time is ignored here,
                        // whereas the view's TryIncludeEntry keeps it (it drops only entries
                        // strictly before). Entries without a timestamp cannot be placed after
                        // the clear time and are ignored once a clear time is set.
                        if (!entry.Timestamp.HasValue || entry.Timestamp.Value <= ignoreOlderThanUtc.Value)
                        {
                            continue;
                        }
                    }

                    // Set only for entries that survive the clear-time filter, so files holding
                    // only older entries report "empty".
                    hasEntries = true;

                    // Track for status determination
                    if (IsErrorLevel(entry.Level))
                    {
                        hasError = true;
                    }
                    else if (IsWarningLevel(entry.Level))
                    {
                        hasWarning = true;
                        warningCount++;
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure on any file ends the scan at once with Error. Counts from earlier
                // files are discarded, and the caller caches this result for the full window.
                logText = $"Cannot evaluate diagnostics log '{Path.GetFileName(logFile)}'. {exception.Message}";
                return ResourceStatusCode.Error;
            }
        }

        // Determine monitoring status based on aggregated results
        if (hasError)
        {
            logText = "Diagnostics logs contain one or more errors.";
            return ResourceStatusCode.Critical;
        }

        if (hasWarning)
        {
            // Warnings always result in Error status (standard monitoring behavior for warnings)
            logText = warningCount == 1
                ? "Diagnostics logs contain one warning."
                : $"Diagnostics logs contain {warningCount} warnings.";

            return ResourceStatusCode.Error;
        }

        // With no warning or error, the text only tells whether any entry passed the filters.
        logText = hasEntries
            ? "Diagnostics logs contain only informational entries."
            : "Diagnostics logs are empty.";

        return ResourceStatusCode.Success;
    }

    /// <summary>
    /// True for any non-null entry with a level, which covers parse-error entries too, since they
    /// are marked ERROR.
    /// </summary>
    private static bool HasRelevantLevel(DiagnosticsLogEntry entry)
    {
        return entry is not null && !string.IsNullOrEmpty(entry.Level);
    }

    /// <summary>
    /// FATAL counts as an error, so a fatal entry alone yields Critical.
    /// </summary>
    private static bool IsErrorLevel(string level)
    {
        return string.Equals(level, LevelError, StringComparison.OrdinalIgnoreCase)
               || string.Equals(level, LevelFatal, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsWarningLevel(string level)
    {
        return string.Equals(level, LevelWarn, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Adds three fixed placeholder rows (DEBUG, INFO and ERROR) with timestamps 15, 10 and 4
    /// minutes before now. They bypass every filter and are only called when no real entry matched.
    /// Their previews and flags are written by hand rather than derived through BuildPreview.
    /// </summary>
    private static void AppendSampleEntries(List<DiagnosticsEntryViewModel> samples)
    {
        if (samples is null)
        {
            return;
        }

        var first = new DiagnosticsEntryViewModel
        {
            Index = 0,
            EntryId = "sample-1",
            Level = LevelDebug,
            LevelCss = ResolveLevelBadge(LevelDebug),
            LevelIcon = ResolveLevelIcon(LevelDebug),
            TimestampIso = DateTimeOffset.UtcNow.AddMinutes(-15).ToString("o", CultureInfo.InvariantCulture),
            Timestamp = DateTimeOffset.UtcNow.AddMinutes(-15).ToString("u", CultureInfo.InvariantCulture),
            TimestampDisplay = DateTimeOffset.UtcNow.AddMinutes(-15).ToString("u", CultureInfo.InvariantCulture),
            Message = "Secure WMI connection string constructed successfully using Kerberos delegation policy",
            MessagePreview = "Secure WMI connection string constructed successfully",
            Logger = "Gallerel.MonitoringAgent.WindowsServer.Helpers.SecurityValidationHelper",
            Thread = "20",
            AppName = "/LM/W3SVC/2/ROOT-1-134071900498429218",
            FileName = DiagnosticsBaseFileName,
            FilePath = DiagnosticsBaseFileName,
            FileSummary = string.Format(CultureInfo.InvariantCulture, FileSummaryFormat, DiagnosticsBaseFileName, 1),
            RawJson = "{\n  \"date\": \"2025-11-09T19:29:40.4822136Z\",\n  \"level\": \"DEBUG\",\n  \"logger\": \"Gallerel.MonitoringAgent.WindowsServer.Helpers.SecurityValidationHelper\",\n  \"message\": \"Secure WMI connection string constructed successfully using Kerberos delegation policy\"\n}",
            GroupValue = "SecurityValidationHelper"
        };

        var second = new DiagnosticsEntryViewModel
        {
            Index = 1,
            EntryId = "sample-2",
            Level = LevelInfo,
            LevelCss = ResolveLevelBadge(LevelInfo),
            LevelIcon = ResolveLevelIcon(LevelInfo),
            TimestampIso = DateTimeOffset.UtcNow.AddMinutes(-10).ToString("o", CultureInfo.InvariantCulture),
            Timestamp = DateTimeOffset.UtcNow.AddMinutes(-10).ToString("u", CultureInfo.InvariantCulture),
            TimestampDisplay = DateTimeOffset.UtcNow.AddMinutes(-10).ToString("u", CultureInfo.InvariantCulture),
            Message = "Attempting WMI connection to server 'dc01' (dc01.dev.local)",
            MessagePreview = "Attempting WMI connection to server 'dc01' (dc01.dev.local)",
            Logger = "WindowsServerWorkerItem",
            Thread = "9",
            AppName = "/LM/W3SVC/2/ROOT-1-134071900498429218",
            FileName = DiagnosticsBaseFileName,
            FilePath = DiagnosticsBaseFileName,
            FileSummary = string.Format(CultureInfo.InvariantCulture, FileSummaryFormat, DiagnosticsBaseFileName, 2),
            RawJson = "{\n  \"date\": \"2025-11-09T19:29:48.7362542Z\",\n  \"level\": \"INFO\",\n  \"logger\": \"WindowsServerWorkerItem\",\n  \"message\": \"Attempting WMI connection to server 'dc01' (dc01.dev.local)\",\n  \"thread\": \"9\"\n}",
            GroupValue = "WindowsServerWorkerItem"
        };

        var third = new DiagnosticsEntryViewModel
        {
            Index = 2,
            EntryId = "sample-3",
            Level = LevelError,
            LevelCss = ResolveLevelBadge(LevelError),
            LevelIcon = ResolveLevelIcon(LevelError),
            TimestampIso = DateTimeOffset.UtcNow.AddMinutes(-4).ToString("o", CultureInfo.InvariantCulture),
            Timestamp = DateTimeOffset.UtcNow.AddMinutes(-4).ToString("u", CultureInfo.InvariantCulture),
            TimestampDisplay = DateTimeOffset.UtcNow.AddMinutes(-4).ToString("u", CultureInfo.InvariantCulture),
            Message = "Failed to process order ORD-10542. Database connection could not be established after 3 retry attempts. Connection string: Data Source=db01;Initial Catalog=Orders;Integrated Security=True;Connect Timeout=30",
            MessagePreview = "Failed to process order ORD-10542. Database connection could not be established after 3 retry attempts",
            HasMessageOverflow = true,
            Logger = "OrderProcessingFunction",
            Thread = "47",
            AppName = "OrderProcessingFunction",
            FileName = "diagnostic.log.json.1",
            FilePath = "diagnostic.log.json.1",
            FileSummary = string.Format(CultureInfo.InvariantCulture, FileSummaryFormat, "diagnostic.log.json.1", 1287),
            RawJson = "{\n  \"date\": \"2025-11-09T19:35:12.0000000Z\",\n  \"level\": \"ERROR\",\n  \"logger\": \"OrderProcessingFunction\",\n  \"message\": \"Failed to process order ORD-10542. Database connection could not be established after 3 retry attempts. Connection string: Data Source=db01;Initial Catalog=Orders;Integrated Security=True;Connect Timeout=30\",\n  \"errorCode\": \"ORD-10542\",\n  \"exception\": \"System.InvalidOperationException: Failed to process order ORD-10542\\n ---> System.Data.SqlClient.SqlException: A network-related or instance-specific error occurred\"\n}",
            HasException = true,
            ExceptionPreview = "System.InvalidOperationException: Failed to process...",
            GroupValue = "OrderProcessingFunction"
        };

        // Exception lines are added after construction, matching how ConvertToViewModel fills them
        // for real entries.
        third.ExceptionLines.Add("System.InvalidOperationException: Failed to process order ORD-10542");
        third.ExceptionLines.Add("---> System.Data.SqlClient.SqlException: A network-related or instance-specific error occurred");

        samples.Add(first);
        samples.Add(second);
        samples.Add(third);
    }

    /// <summary>
    /// Request parameters for the page. Page is 1-based. Level, Logger, Ndc and SearchText are free
    /// text that BuildDiagnosticsView parses. FromUtc and ToUtc bound the entry timestamps.
    /// </summary>
    internal sealed class DiagnosticsLogQueryOptions
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 100;
        public string Level { get; set; }
        public string SearchText { get; set; }
        public string GroupBy { get; set; }
        public string Logger { get; set; }
        public string Ndc { get; set; }
        public DateTimeOffset? FromUtc { get; set; }
        public DateTimeOffset? ToUtc { get; set; }

        /// <summary>
        /// True for any non-whitespace text, even input such as ",;" that NormalizeLevels reduces
        /// to an empty set.
        /// </summary>
        public bool HasExplicitLevelFilter => !string.IsNullOrWhiteSpace(Level);

        /// <summary>
        /// Clamps values in place: a page below 1 becomes 1, a size of zero or less becomes 100,
        /// and a size over 500 becomes 500. Page has no upper bound here, because paging clamps an
        /// offset past the end later.
        /// </summary>
        public void Normalize()
        {
            if (Page <= 0)
            {
                Page = 1;
            }

            if (PageSize <= 0)
            {
                PageSize = 100;
            }

            if (PageSize > 500)
            {
                PageSize = 500;
            }
        }
    }

    /// <summary>
    /// One parsed log line. Entries from ParseEntry always carry a non-empty, uppercased Level, a
    /// UTC or null Timestamp and a 1-based LineNumber. IsParseError marks lines that were not valid
    /// JSON.
    /// </summary>
    private sealed class DiagnosticsLogEntry
    {
        public string EntryId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long LineNumber { get; set; }
        public DateTimeOffset? Timestamp { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
        public string Logger { get; set; }
        public string Thread { get; set; }
        public string Ndc { get; set; }
        public string Application { get; set; }
        public string RawJson { get; set; }
        public string Exception { get; set; }
        public string ExceptionType { get; set; }
        public string ErrorCode { get; set; }
        public bool IsParseError { get; set; }
        public string ParseError { get; set; }
    }

    /// <summary>
    /// Output of one read. Entries holds only the buffered tail of matches. Groups and FileMatches
    /// count every match, including evicted ones. Loggers holds names from entries that passed the
    /// time, level and search checks. Every collection compares keys case-insensitively.
    /// </summary>
    private sealed class DiagnosticsLogReadResult
    {
        public DiagnosticsLogReadResult()
        {
            Entries = new List<DiagnosticsLogEntry>();
            Groups = new Dictionary<string, DiagnosticsGroupAccumulator>(StringComparer.OrdinalIgnoreCase);
            FileMatches = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            Loggers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public List<DiagnosticsLogEntry> Entries { get; }
        public Dictionary<string, DiagnosticsGroupAccumulator> Groups { get; }
        public Dictionary<string, int> FileMatches { get; }
        public HashSet<string> Loggers { get; }
    }

    /// <summary>
    /// Running tally for one group. Label, Level and SampleMessage come from the first entry
    /// assigned to it, and Count grows with each further entry.
    /// </summary>
    private sealed class DiagnosticsGroupAccumulator
    {
        public string Label { get; set; }
        public int Count { get; set; }
        public string Level { get; set; }
        public string SampleMessage { get; set; }
    }

    /// <summary>
    /// Bundles the per-read filters and the shared buffer and result, so ProcessLogFile can be
    /// called once per file while matches accumulate across files. NormalizedLogger and
    /// NormalizedNdc are set through an object initializer rather than the constructor.
    /// </summary>
    private sealed class DiagnosticsReadContext
    {
        public DiagnosticsReadContext(
            DiagnosticsLogQueryOptions options,
            ISet<string> normalizedLevels,
            string normalizedGroup,
            int bufferLimit,
            string searchValue,
            DiagnosticsLogReadResult result,
            Queue<DiagnosticsLogEntry> buffer,
            DateTimeOffset? clearTimestamp = null)
        {
            Options = options;
            NormalizedLevels = normalizedLevels;
            NormalizedGroup = normalizedGroup;
            BufferLimit = bufferLimit;
            SearchValue = searchValue;
            Result = result;
            Buffer = buffer;
            // Holds the cut-off chosen in ReadEntries: the clear time, or null when an explicit
            // From date takes its place.
            ClearTimestamp = clearTimestamp;
        }

        public DiagnosticsLogQueryOptions Options { get; }
        public ISet<string> NormalizedLevels { get; }
        public string NormalizedGroup { get; }
        public int BufferLimit { get; }
        public string SearchValue { get; }
        public DiagnosticsLogReadResult Result { get; }
        public Queue<DiagnosticsLogEntry> Buffer { get; }
        public string NormalizedLogger { get; set; }
        public string NormalizedNdc { get; set; }
        public DateTimeOffset? ClearTimestamp { get; }
    }
}
