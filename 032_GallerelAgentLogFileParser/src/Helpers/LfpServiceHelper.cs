/*
 * Collects log files from a configured folder and, when enabled, from its direct child folders,
 * filtering them by a name pattern and by creation or write time measured against a clear time or
 * a rolling span. The detail builders read those files line by line through configured regex
 * definitions. Content-file resources turn every matching line dated after the clear time into an
 * error row. Log-file-event resources pair start and end lines by an extracted value and flag
 * pairs, or starts with no end, that pass the warning or error spans. Both builders sort rows with
 * the most severe first, cut out one page and attach pagination, while other members gzip one file
 * or a zip of all collected files, decode URL path parts, track resources seen in a cycle and
 * stream lines lazily.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.RegularExpressions;

using Flurl;

using ICSharpCode.SharpZipLib.Zip;

using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.LogFileParser.Helpers;

/// <summary>
/// Provides helper methods for the Log File Parser service.
/// </summary>
public class LfpServiceHelper
{
    /// <summary>
    /// Used for the warning on a missing folder setting and for debug traces of file collection;
    /// the other members do not log.
    /// </summary>
    private readonly ILogger<LfpServiceHelper> _logger;

    /// <summary>Regex options for filter patterns from configuration (case-insensitive, whitespace in pattern ignored).</summary>
    private const RegexOptions FilterRegexOptions = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;

    /// <summary>
    /// Initializes a new instance of the <see cref="LfpServiceHelper"/> class.
    /// </summary>
    /// <param name="logger">The logger instance used for diagnostics.</param>
    public LfpServiceHelper(ILogger<LfpServiceHelper> logger) => _logger = logger;

    /// <summary>
    /// Gets the files to parse from the specified <see cref="LogFileBase"/> configuration item.
    /// </summary>
    /// <param name="logFileBase">The configuration item describing the folder and filter to collect files from.</param>
    /// <returns>A list of <see cref="FileInfo"/> objects matching the configured folder, filter and time rules.</returns>
    public List<FileInfo> GetFilesToParse(LogFileBase logFileBase)
    {
        // An empty folder setting returns an empty list rather than throwing, so callers such as
        // the detail builders and the zip export see "no files" for a resource with no folder
        // configured.
        if (string.IsNullOrEmpty(logFileBase.Folder))
        {
            _logger.LogWarning("Folder path is empty for resource '{ResourceName}'. Skipping file collection.", logFileBase.Name);
            return [];
        }

        // A folder that does not exist is also treated as "no files", which lets a resource be
        // configured before its log folder is created.
        if (!Directory.Exists(logFileBase.Folder))
        {
            _logger.LogDebug("Folder does not exist for resource '{ResourceName}': '{Folder}'", logFileBase.Name, logFileBase.Folder);
            return [];
        }

        // Both patterns are compiled once here and reused for every file and child folder, so an
        // invalid pattern fails before any directory is enumerated, raising the ArgumentException
        // built in CreateRegex.
        var fileNameFilter = CreateFilterRegex(logFileBase.Filter, "Filter", logFileBase.Name);
        var dirNameFilter = logFileBase.IncludeChildFolder
            ? CreateFilterRegex(logFileBase.ChildFolderRegexFilter, "Child folder filter", logFileBase.Name)
            : null;

        // The clear time and "now" are taken once, so the root folder and every child folder are
        // judged against the same cut-off.
        var clearDateTimeUtc = GetClearDateTime(logFileBase);
        var now = DateTime.UtcNow;
        var fileTimeSpan = TimeSpan.FromDays(1);
        if (TimeSpan.TryParse(logFileBase.IncludeFileTimeSpan, out var parsedFileTimeSpan))
            fileTimeSpan = parsedFileTimeSpan;

        _logger.LogDebug(
            "Getting log files for resource '{ResourceName}'. Folder: '{Folder}', Filter: '{Filter}', ClearDateTime: {ClearDateTime}, IncludeChildFolders: {IncludeChildFolders}",
            logFileBase.Name,
            logFileBase.Folder,
            logFileBase.Filter,
            clearDateTimeUtc == DateTime.MinValue ? "Not set" : clearDateTimeUtc.ToString("o"),
            logFileBase.IncludeChildFolder);

        // A resource without a time option falls back to EvaluateAll, which keeps every file that
        // passes the name filter.
        var includeFileByTime = logFileBase.IncludeFileByTime ?? IncludeFileByTime.EvaluateAll;

        // GetFiles reads only Folder and IncludeFileByTime, so a minimal copy carrying those two
        // values is enough to reuse the same collection logic for each folder.
        var rootLogFile = new LogFileBase
        {
            Folder = logFileBase.Folder,
            IncludeFileByTime = includeFileByTime
        };

        var files = GetFiles(rootLogFile, fileNameFilter, clearDateTimeUtc, now, fileTimeSpan);

        if (logFileBase.IncludeChildFolder)
        {
            // Only the direct subfolders are searched; deeper levels are not visited. Because
            // GetFiles runs once per folder, the LastCreated and LastModified options yield one
            // file per folder, not one file for the whole resource.
            var childDirectories = Directory.GetDirectories(logFileBase.Folder);

            foreach (var childDirectory in childDirectories)
                if (dirNameFilter is null || dirNameFilter.IsMatch(childDirectory))
                {
                    var childLogFile = new LogFileBase
                    {
                        Folder = childDirectory,
                        IncludeFileByTime = includeFileByTime
                    };

                    files.AddRange(GetFiles(childLogFile, fileNameFilter, clearDateTimeUtc, now, fileTimeSpan));
                }
        }

        _logger.LogDebug("Found {FileCount} files for resource '{ResourceName}'", files.Count, logFileBase.Name);

        return files;
    }

    /// <summary>
    /// Builds an optional filter <see cref="Regex"/> with case-insensitive and whitespace-ignoring options, raising a descriptive error on invalid patterns.
    /// </summary>
    /// <param name="pattern">The regex pattern from configuration, or <see langword="null"/>/whitespace for no filter.</param>
    /// <param name="settingName">The configuration setting name, used in error messages.</param>
    /// <param name="resourceName">The resource name, used in error messages.</param>
    /// <returns>The compiled <see cref="Regex"/>, or <see langword="null"/> when the pattern is empty.</returns>
    private static Regex? CreateFilterRegex(string? pattern, string settingName, string resourceName)
    {
        // Whitespace-only patterns count as "no filter" here, so a blank Filter setting accepts
        // every file name instead of building a regex. With IgnorePatternWhitespace, spaces inside
        // a configured pattern are ignored, so a literal space must be escaped as "\ " or written
        // as [ ].
        return string.IsNullOrWhiteSpace(pattern) ? null : CreateRegex(pattern, settingName, resourceName, FilterRegexOptions);
    }

    /// <summary>
    /// Builds a <see cref="Regex"/> from settings, raising a descriptive error on invalid patterns.
    /// </summary>
    /// <param name="pattern">The regex pattern from configuration.</param>
    /// <param name="settingName">The configuration setting name, used in error messages.</param>
    /// <param name="resourceName">The resource name, used in error messages.</param>
    /// <param name="options">Optional <see cref="RegexOptions" />.</param>
    /// <returns>The compiled <see cref="Regex"/>, or <see langword="null"/> when the pattern is empty.</returns>
    internal static Regex? CreateRegex(string? pattern, string settingName, string resourceName, RegexOptions options = RegexOptions.None)
    {
        // A null or empty pattern gives null, which callers read as "no filter".
        if (string.IsNullOrEmpty(pattern))
            return null;

        // The Regex constructor reports a bad pattern as ArgumentException; it is replaced by a
        // message that names the setting and the resource, so the configuration entry to correct
        // can be found.
        try
        {
            return new Regex(pattern, options);
        }
        catch (ArgumentException)
        {
            throw new ArgumentException($"The '{settingName}' setting of resource '{resourceName}' is not a valid regex. Correct the expression in the configuration.");
        }
    }

    /// <summary>
    /// Converts a UTC clear-date-time to a <see cref="DateTimeOffset"/> for time comparisons.
    /// </summary>
    /// <param name="clearDateTimeUtc">The UTC clear-date-time; <see cref="DateTime.MinValue"/> means "no clear date-time".</param>
    /// <returns>The equivalent offset, or <see cref="DateTimeOffset.MinValue"/> when not set.</returns>
    internal static DateTimeOffset GetClearTimeOffset(DateTime clearDateTimeUtc) =>
        clearDateTimeUtc > DateTime.MinValue ? new DateTimeOffset(clearDateTimeUtc) : DateTimeOffset.MinValue;

    /// <summary>
    /// Gets the line date using the match definition, respecting per-setting date parsing options.
    /// </summary>
    /// <param name="regExMatch">The match definition describing how to extract the date from the line.</param>
    /// <param name="dateTimeMatch">The regex match result used to extract the date/time text.</param>
    /// <returns>A <see cref="DateTimeOffset"/> representing the date from the line, or <see cref="DateTimeOffset.MinValue"/> if parsing fails.</returns>
    internal DateTimeOffset GetLineDate(RegexMatch regExMatch, Match dateTimeMatch)
    {
        // A failed date match gives DateTimeOffset.MinValue, the same "no date" marker
        // GetDateFromGroups returns, so callers can test one value.
        if (!dateTimeMatch.Success)
            return DateTimeOffset.MinValue;

        // With date groups configured, the date comes from the first group that matched; otherwise
        // the whole match text is parsed with the current culture, and text that does not parse
        // raises FormatException.
        return !string.IsNullOrWhiteSpace(regExMatch.MatchDateGroups)
            ? GetDateFromGroups(regExMatch, dateTimeMatch)
            : DateTimeOffset.Parse(dateTimeMatch.Value);
    }

    /// <summary>
    /// Gets the line value using the configured groups first, falling back to the default match value.
    /// </summary>
    /// <param name="regExMatch">The match definition describing which groups to use.</param>
    /// <param name="valueMatch">The regex match result used to extract the value.</param>
    /// <returns>The extracted line value.</returns>
    internal string? GetLineValue(RegexMatch regExMatch, Match valueMatch)
    {
        // With value groups configured, the result is the first group that matched, or null when
        // none did; without groups it is the whole match text, which is empty when the match
        // failed.
        return !string.IsNullOrWhiteSpace(regExMatch.MatchValueGroups)
            ? GetValueFromGroups(regExMatch, valueMatch)
            : valueMatch.Value;
    }

    /// <summary>
    /// Marks a resource as seen during the current enumeration cycle and resets its missing count.
    /// </summary>
    /// <param name="resourceKey">The resource key (application name, file name and category).</param>
    /// <param name="seenThisCycle">The concurrent bag of resources seen in the current cycle.</param>
    /// <param name="lastSeenResources">The dictionary tracking how many cycles each resource has been missing.</param>
    public void MarkResourceAsSeen(
        ResourceKeyForDeletion resourceKey,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        ConcurrentDictionary<ResourceKeyForDeletion, int> lastSeenResources)
    {
        // Both collections are concurrent, so parallel workers can report resources during one
        // cycle. Calling this twice for the same key in a cycle adds the key to the bag twice.
        seenThisCycle.Add(resourceKey);
        // Both the insert and the update delegates yield 0, so a resource that reappears has its
        // missing-cycle counter reset whether or not it was already tracked.
        lastSeenResources.AddOrUpdate(resourceKey, _ => 0, (_, _) => 0);
    }

    /// <summary>
    /// Builds a Content File monitor-union for deleting a resource that is no longer seen.
    /// </summary>
    /// <param name="resourceKey">The resource key identifying the deleted resource.</param>
    /// <returns>A <see cref="MonitorUnionType"/> configured with Delete = true.</returns>
    public MonitorUnionType GetUnionTypeForDeletionContentFile(ResourceKeyForDeletion resourceKey)
    {
        // Only the resource name and application name are filled in, and Delete is set to true;
        // the result carries no collected values.
        var monitorUnionType = new MonitorUnionType
        {
            Type = SourceType.ContentFile,

            ContentFileType = new DataPipelines.ContentFile.Monitoring.Models.ContentFileMonitorUnionType
            {
                CollectedData = new DataPipelines.ContentFile.Monitoring.Models.ContentFileCollectedData
                {
                    ResourceName = resourceKey.Name
                },
                Application = new Settings.Application
                {
                    Name = resourceKey.ApplicationName
                },
                Delete = true,
            }
        };

        return monitorUnionType;
    }

    /// <summary>
    /// Builds a Log File Event monitor-union for deleting a resource that is no longer seen.
    /// </summary>
    /// <param name="resourceKey">The resource key identifying the deleted resource.</param>
    /// <returns>A <see cref="MonitorUnionType"/> configured with Delete = true.</returns>
    public MonitorUnionType GetUnionTypeForDeletionLogFileEvent(ResourceKeyForDeletion resourceKey)
    {
        // Same shape as the content-file deletion union, but typed as LogFileEvent so it is routed
        // to the log-file-event data pipeline.
        var monitorUnionType = new MonitorUnionType
        {
            Type = SourceType.LogFileEvent,

            LogFileEventType = new DataPipelines.LogFileEvent.Monitoring.Models.LogFileEventMonitorUnionType
            {
                CollectedData = new DataPipelines.LogFileEvent.Monitoring.Models.LogFileEventCollectedData
                {
                    ResourceName = resourceKey.Name
                },
                Application = new Settings.Application
                {
                    Name = resourceKey.ApplicationName
                },
                Delete = true,
            }
        };

        return monitorUnionType;
    }

    /// <summary>
    /// Builds the details view model for a Content file (log file) resource, listing files as rows.
    /// </summary>
    /// <param name="logfileConfiguration">The content file configuration.</param>
    /// <param name="categoryName">The category name.</param>
    /// <param name="numberOfItems">The number of items per page.</param>
    /// <param name="page">The current page number.</param>
    /// <param name="applicationName">The application name.</param>
    /// <returns>A fully populated <see cref="LogFileEventsDetailsViewModel"/>.</returns>
    public LogFileEventsDetailsViewModel GetDetails_ContentLogFile(LogFile logfileConfiguration, string? categoryName, int numberOfItems, int page, string? applicationName)
    {
        // TimeSpan.Parse throws FormatException when either threshold setting is not valid
        // time-span text, so a bad threshold stops the whole details view.
        var logFileEventsDetailsResourceModel = new LogFileEventsDetailsViewModel
        {
            Name = logfileConfiguration.Name,
            Description = logfileConfiguration.Description,
            Sort = Order.DESC,
            ErrorTimeSpan = TimeSpan.Parse(logfileConfiguration.ErrorTimeSpan).ToReadableString(DoubleTimeSpanValuesToShow: 1),
            WarningTimeSpan = TimeSpan.Parse(logfileConfiguration.WarningTimeSpan).ToReadableString(DoubleTimeSpanValuesToShow: 1),
            RootPath = logfileConfiguration.Folder,
            IncludeChildFolders = logfileConfiguration.IncludeChildFolder ? "Yes" : "No",
            Filter = logfileConfiguration.Filter,
            ApplicationName = applicationName,
            CategoryName = categoryName,
            IsDateMatch = logfileConfiguration.IsDateMatch,
            UseAgentTimeZone = logfileConfiguration.Match.UseAgentTimeZone
        };

        // The label stays "not set" unless the configured option is found in
        // TimeOptions.GetTimeOptions with a non-null text.
        var selectedTimeOptionValue = "not set";

        if (logfileConfiguration.IncludeFileByTime.HasValue)
        {
            var matchingOption = TimeOptions.GetTimeOptions
                .FirstOrDefault(t => t.Key == (int)logfileConfiguration.IncludeFileByTime.Value);
            if (matchingOption.Value is not null)
                selectedTimeOptionValue = matchingOption.Value;
        }

        logFileEventsDetailsResourceModel.TimeOption = selectedTimeOptionValue;

        // The clear time is shown as parsed from the raw setting text; the event search itself
        // uses GetClearDateTime.
        if (!string.IsNullOrWhiteSpace(logfileConfiguration.ClearDateTime))
            logFileEventsDetailsResourceModel.ClearDateTime = DateTime.Parse(logfileConfiguration.ClearDateTime);

        // The file search, line matching, sorting and paging all happen in this call; this method
        // only adds settings and pagination around the returned page.
        var events = ActionGetEventsForLogFileDetails(
            logfileConfiguration,
            numberOfItems,
            page,
            out var totalNumberOfItemsAvailable,
            out var isDateTimeRegexMatches,
            out var numberOfUniqueFiles);

        logFileEventsDetailsResourceModel.NumberOfUniqueFiles = numberOfUniqueFiles;
        logFileEventsDetailsResourceModel.Events = events;
        // The pagination is built from the total count before paging, so the page links cover all
        // matching rows and not only the rows on this page.
        logFileEventsDetailsResourceModel.Pagination = new PaginationViewModel(totalNumberOfItemsAvailable, page, numberOfItems);
        logFileEventsDetailsResourceModel.Pagination.GeneratePages();
        logFileEventsDetailsResourceModel.IsDateTimeRegexMatches = isDateTimeRegexMatches;

        return logFileEventsDetailsResourceModel;
    }

    /// <summary>
    /// Builds the details view model for a Log file event (start/end matching) resource, pairing start and end matches into rows.
    /// </summary>
    /// <param name="lfe">The log file event configuration.</param>
    /// <param name="applicationName">The application name.</param>
    /// <param name="categoryName">The category name.</param>
    /// <param name="numberOfItems">The number of items per page.</param>
    /// <param name="page">The current page number.</param>
    /// <returns>A fully populated <see cref="LogFileEventsDetailsViewModel"/>.</returns>
    public LogFileEventsDetailsViewModel GetDetails_LogFileEvent(LogFileEvent lfe, string? applicationName, string? categoryName, int numberOfItems, int page)
    {
        // The clear time and the file list come from the same helpers the content-file view uses,
        // so both resource types collect files by the same rules.
        var clearDateTimeUtc = GetClearDateTime(lfe);
        var fileInfoListToSearch = GetFilesToParse(lfe);

        var viewModel = new LogFileEventsDetailsViewModel
        {
            Name = lfe.Name,
            Description = lfe.Description ?? string.Empty,
            Sort = Order.DESC,
            ErrorTimeSpan = TimeSpan.Parse(lfe.ErrorTimeSpan).ToReadableString(DoubleTimeSpanValuesToShow: 1),
            WarningTimeSpan = TimeSpan.Parse(lfe.WarningTimeSpan).ToReadableString(DoubleTimeSpanValuesToShow: 1),
            ApplicationName = applicationName,
            CategoryName = categoryName,
            IncludeChildFolders = lfe.IncludeChildFolder ? "Yes" : "No",
            RootPath = lfe.Folder,
            IsDateMatch = true,
            UseAgentTimeZoneStart = lfe.StartMatch.UseAgentTimeZone,
            UseAgentTimeZoneEnd = lfe.EndMatch.UseAgentTimeZone
        };

        if (clearDateTimeUtc != DateTime.MinValue)
            viewModel.ClearDateTime = clearDateTimeUtc;

        var selectedTimeOptionValue = "not set";

        if (lfe.IncludeFileByTime.HasValue)
        {
            var matchingOption = TimeOptions.GetTimeOptions
                .FirstOrDefault(t => t.Key == (int)lfe.IncludeFileByTime.Value);
            if (matchingOption.Value is not null)
                selectedTimeOptionValue = matchingOption.Value;
        }

        viewModel.TimeOption = selectedTimeOptionValue;

        // starts holds start events still waiting for their end and is keyed by the extracted
        // value; entries are removed when paired or flagged. startsNotOverwritten keeps the latest
        // start seen for each value and is never cleared, so an end line can still find its start
        // details after the pending entry has been removed.
        var starts = new Dictionary<string, Models.ViewModels.LogFileParser.ValueDateLocationEventDetails>();
        var startsNotOverwritten = new Dictionary<string, Models.ViewModels.LogFileParser.ValueDateLocationEventDetails>();
        // The row being built for the current start or end line.
        Models.ViewModels.LogFileParser.LogFileEventsDetailsRowViewModel? currentRow = null;

        if (fileInfoListToSearch is not null) viewModel.NumberOfUniqueFiles = fileInfoListToSearch.Count;

        // Files are read oldest-created first, so a start in an earlier file can pair with an end
        // in a newer, rotated file.
        foreach (var fi in fileInfoListToSearch!.OrderBy(lf => lf.CreationTime))
        {
            // The share flags let the file be read while the logging application still writes to,
            // renames or deletes it.
            using var sr = new StreamReader(new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));

            // Line numbers restart at 1 in each file, so the reported line number always goes with
            // the file name next to it.
            var countline = 0;

            string? line;

            while ((line = sr.ReadLine()) is not null)
            {
                countline++;

                // A line matching the start pattern is never also tested as an end line, because
                // the end check sits in the else branch.
                if (Regex.IsMatch(line, lfe.StartMatch.LineContains))
                {
                    currentRow = new Models.ViewModels.LogFileParser.LogFileEventsDetailsRowViewModel();

                    var matchDate = Regex.Match(line, lfe.StartMatch.MatchDate);
                    DateTimeOffset matchDateTimeValue;

                    // With date groups configured, a line whose date cannot be read becomes an
                    // error row straight away, and the continue skips storing it as a pending
                    // start.
                    if (!string.IsNullOrWhiteSpace(lfe.StartMatch.MatchDateGroups))
                    {
                        matchDateTimeValue = GetDateFromGroups(lfe.StartMatch, matchDate);

                        if (matchDateTimeValue == DateTimeOffset.MinValue)
                        {
                            currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                            currentRow.ErrorDescription = "Date part not found";
                            currentRow.ErrorText = $"There is a problem to get the start date to use for the match evaluation. Line: {countline} in file: '{fi.Name}'";
                            currentRow.StartMatchLineNumber = countline.ToString();
                            currentRow.StartMatchFilename = fi.Name;
                            currentRow.StartMatchLine = line;
                            currentRow.StartMatchFullFilePath = fi.FullName;
                            currentRow.CreationDateTime = fi.CreationTimeUtc;
                            currentRow.ModifiedDateTime = fi.LastWriteTimeUtc;

                            viewModel.Events.Add(currentRow);

                            continue;
                        }
                    }
                    else
                    {
                        // Without date groups the whole date-match text is parsed, and text that
                        // does not parse raises FormatException.
                        matchDateTimeValue = DateTimeOffset.Parse(matchDate.Value);
                    }

                    DateTimeOffset defaultDateTimeOffset = DateTimeOffset.MinValue;

                    if (clearDateTimeUtc > DateTime.MinValue)
                        defaultDateTimeOffset = new DateTimeOffset(clearDateTimeUtc);

                    // Only starts dated strictly after the clear time count; with no clear time,
                    // MinValue is the limit and every parsed date passes.
                    if (matchDateTimeValue > defaultDateTimeOffset)
                    {
                        var matchValue = Regex.Match(line, lfe.StartMatch.MatchValue);
                        string valueFromMatch;

                        // The value from the start line is the key that pairs it with an end line
                        // carrying the same extracted value.
                        if (!string.IsNullOrWhiteSpace(lfe.StartMatch.MatchValueGroups))
                            valueFromMatch = GetValueFromGroups(lfe.StartMatch, matchValue) ?? string.Empty;
                        else
                            valueFromMatch = matchValue.Value;

                        currentRow.Value = valueFromMatch.Trim();

                        // A second start with the same value while the first still waits means the
                        // first never got its end. That is reported as an error with the first
                        // start's details, and the pending entry is removed; the new start itself
                        // is not stored.
                        if (starts.ContainsKey(valueFromMatch))
                        {
                            currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                            currentRow.ErrorDescription = "No 'End Match' value found";
                            currentRow.ErrorText = $"Start match value: '{valueFromMatch}' on line: {starts[valueFromMatch].LineNumber} in file: '{starts[valueFromMatch].Filename}' has no ending match";
                            currentRow.StartMatchLineNumber = starts[valueFromMatch].LineNumber.ToString();
                            currentRow.StartMatchFilename = starts[valueFromMatch].Filename;
                            currentRow.StartMatchFullFilePath = starts[valueFromMatch].Details!.StartMatchFullFilePath;
                            currentRow.StartMatchLine = starts[valueFromMatch].Line;
                            currentRow.DateTime = starts[valueFromMatch].DateTime;
                            currentRow.CreationDateTime = starts[valueFromMatch].CreationDateTime;
                            currentRow.ModifiedDateTime = starts[valueFromMatch].ModifiedDateTime;

                            viewModel.Events.Add(currentRow);
                            starts.Remove(valueFromMatch);
                        }
                        else
                        {
                            var valueDateLocationEventDetailsToAdd = new Models.ViewModels.LogFileParser.ValueDateLocationEventDetails
                            {
                                DateTime = matchDateTimeValue,
                                Filename = fi.Name,
                                LineNumber = countline,
                                Line = line.Trim(),
                                CreationDateTime = fi.CreationTimeUtc,
                                ModifiedDateTime = fi.LastWriteTimeUtc,
                                Details = new Models.ViewModels.LogFileParser.LogFileEventsDetailsRowViewModel
                                {
                                    StartMatchFullFilePath = fi.FullName,
                                    EndMatchFullFilePath = fi.FullName
                                }
                            };

                            // The start is stored in both maps; startsNotOverwritten takes the
                            // newest start for a value whether or not an older one is there.
                            starts.Add(valueFromMatch, valueDateLocationEventDetailsToAdd);

                            if (!startsNotOverwritten.ContainsKey(valueFromMatch))
                                startsNotOverwritten.Add(valueFromMatch, valueDateLocationEventDetailsToAdd);
                            else
                                startsNotOverwritten[valueFromMatch] = valueDateLocationEventDetailsToAdd;

                            // When the start line also contains a forbidden pattern, the start is
                            // reported as an error and removed from the pending map. A later end
                            // for the same value then finds its start only in
                            // startsNotOverwritten.
                            if (!string.IsNullOrWhiteSpace(lfe.StartMatch.ErrorIfOnLine))
                            {
                                var setErrorOnStart = Regex.Match(line, lfe.StartMatch.ErrorIfOnLine);

                                if (setErrorOnStart.Success)
                                {
                                    currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                                    currentRow.ErrorDescription = "Invalid value in Start Match";
                                    currentRow.ErrorText = $"Found '{setErrorOnStart.Value}' in the starting match: '{valueFromMatch}', it is not allowed, line: {countline} in file: '{fi.Name}'";
                                    currentRow.StartMatchLineNumber = starts[valueFromMatch].LineNumber.ToString();
                                    currentRow.StartMatchFilename = starts[valueFromMatch].Filename;
                                    currentRow.StartMatchLine = starts[valueFromMatch].Line;
                                    currentRow.DateTime = starts[valueFromMatch].DateTime;
                                    currentRow.StartMatchFullFilePath = starts[valueFromMatch].Details!.StartMatchFullFilePath;
                                    currentRow.CreationDateTime = starts[valueFromMatch].CreationDateTime;
                                    currentRow.ModifiedDateTime = starts[valueFromMatch].ModifiedDateTime;

                                    viewModel.Events.Add(currentRow);
                                    starts.Remove(valueFromMatch);
                                }
                            }
                        }
                    }
                }
                else if (Regex.IsMatch(line, lfe.EndMatch.LineContains))
                {
                    // An end line always starts a new row, so rows already added for earlier lines
                    // are left as they are.
                    currentRow = new Models.ViewModels.LogFileParser.LogFileEventsDetailsRowViewModel();

                    var matchDate = Regex.Match(line, lfe.EndMatch.MatchDate);
                    var matchDateTimeValue = DateTimeOffset.MinValue;

                    // As with start lines, a date that cannot be read from the groups turns the
                    // end line into an error row, and the line is not evaluated further.
                    if (!string.IsNullOrWhiteSpace(lfe.EndMatch.MatchDateGroups))
                    {
                        matchDateTimeValue = GetDateFromGroups(lfe.EndMatch, matchDate);

                        if (matchDateTimeValue == DateTimeOffset.MinValue)
                        {
                            currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                            currentRow.ErrorDescription = "Date part not found";
                            currentRow.ErrorText = $"There is a problem to get the end date to use for the match evaluation. Line: {countline} in file: '{fi.Name}'";

                            currentRow.EndMatchFilename = fi.Name;
                            currentRow.EndMatchLineNumber = countline;
                            currentRow.EndMatchLine = line;
                            currentRow.EndMatchFullFilePath = fi.FullName;
                            currentRow.CreationDateTime = fi.CreationTimeUtc;
                            currentRow.ModifiedDateTime = fi.LastWriteTimeUtc;

                            viewModel.Events.Add(currentRow);

                            continue;
                        }
                    }
                    else
                    {
                        matchDateTimeValue = DateTimeOffset.Parse(matchDate.Value);
                    }

                    DateTimeOffset defaultDateTimeOffset = DateTimeOffset.MinValue;

                    if (clearDateTimeUtc > DateTime.MinValue)
                        defaultDateTimeOffset = new DateTimeOffset(clearDateTimeUtc);

                    // End lines dated at or before the clear time are ignored, the same cut-off
                    // that applies to start lines.
                    if (matchDateTimeValue > defaultDateTimeOffset)
                    {
                        var matchValue = Regex.Match(line, lfe.EndMatch.MatchValue);

                        string valueFromMatch;

                        if (!string.IsNullOrWhiteSpace(lfe.EndMatch.MatchValueGroups))
                            valueFromMatch = GetValueFromGroups(lfe.EndMatch, matchValue) ?? string.Empty;
                        else
                            valueFromMatch = matchValue.Value;

                        currentRow.Value = valueFromMatch.Trim();

                        // A forbidden pattern on the end line is checked before the duration
                        // thresholds, so such a line is reported only as an invalid end and is
                        // never also reported as late.
                        if (!string.IsNullOrWhiteSpace(lfe.EndMatch.ErrorIfOnLine))
                        {
                            var setErrorOnEnd = Regex.Match(line, lfe.EndMatch.ErrorIfOnLine);

                            if (setErrorOnEnd.Success)
                            {
                                currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                                currentRow.ErrorDescription = $"Line {countline} contains the value '{setErrorOnEnd.Value}' that is not allowed according to the current monitoring settings. The Match value of End Match is '{valueFromMatch}'. File: '{fi.Name}'";

                                Models.ViewModels.LogFileParser.ValueDateLocationEventDetails? valueDateLocationEventDetails = null;

                                // The pending start is preferred; if that entry was already
                                // removed, the last recorded start for the value is used, so the
                                // row can still show where its start was.
                                if (starts.ContainsKey(valueFromMatch))
                                {
                                    valueDateLocationEventDetails = starts[valueFromMatch];
                                }
                                else if (startsNotOverwritten.ContainsKey(valueFromMatch))
                                {
                                    valueDateLocationEventDetails = startsNotOverwritten[valueFromMatch];
                                }

                                // When no start was ever seen for this value, no row is added;
                                // currentRow is reset either way so the next end line begins
                                // fresh.
                                if (valueDateLocationEventDetails is not null)
                                {
                                    currentRow.StartMatchFilename = valueDateLocationEventDetails.Filename;
                                    currentRow.StartMatchFullFilePath = valueDateLocationEventDetails.Details!.StartMatchFullFilePath;
                                    currentRow.StartMatchLineNumber = valueDateLocationEventDetails.LineNumber.ToString();
                                    currentRow.StartMatchLine = valueDateLocationEventDetails.Line;
                                    currentRow.DateTime = valueDateLocationEventDetails.DateTime;
                                    currentRow.EndMatchFilename = fi.Name;
                                    currentRow.EndMatchLineNumber = countline;
                                    currentRow.EndMatchLine = line;
                                    currentRow.EndMatchFullFilePath = fi.FullName;

                                    currentRow.ErrorDescription = "Invalid value in End Match";
                                    currentRow.ErrorText = $"Found '{setErrorOnEnd.Value}' in the ending match: '{valueFromMatch}', it is not allowed, line: {countline} in file: '{fi.Name}'";
                                    // Both duration forms are computed as the end date minus the
                                    // start date.
                                    currentRow.Duration = (matchDateTimeValue.Subtract(valueDateLocationEventDetails.DateTime)).Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
                                    currentRow.DurationFull = (matchDateTimeValue.Subtract(valueDateLocationEventDetails.DateTime)).ToReadableString(1);
                                    currentRow.CreationDateTime = fi.CreationTimeUtc;
                                    currentRow.ModifiedDateTime = fi.LastWriteTimeUtc;
                                    viewModel.Events.Add(currentRow);
                                    starts.Remove(valueFromMatch);
                                }

                                currentRow = null;

                                continue;
                            }
                        }

                        // An end whose value has no pending start is ignored: no row is added and
                        // no map changes.
                        if (starts.ContainsKey(valueFromMatch))
                        {
                            // The error span is checked before the warning span, so a pair that
                            // passes both is reported once, as an error. Both comparisons are
                            // strict: with ErrorTimeSpan 00:10:00 and a start at 10:00:00, an end
                            // at 10:10:00 is not late, but an end at 10:12:00 is an error.
                            if (starts[valueFromMatch].DateTime.Add(TimeSpan.Parse(lfe.ErrorTimeSpan)) < matchDateTimeValue)
                            {
                                currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                                currentRow.ErrorDescription = "Error threshold exceeded";
                                currentRow.ErrorText =
                                    $"The 'End match value': '{valueFromMatch}' on line {countline} in file: '{fi.Name}' exceeds the allowed error threshold. Start Match found on Line: {starts[valueFromMatch].LineNumber} in file: '{starts[valueFromMatch].Filename}'";

                                currentRow.IsLate = true;
                                currentRow.StartMatchFilename = starts[valueFromMatch].Filename;
                                currentRow.StartMatchFullFilePath = starts[valueFromMatch].Details!.StartMatchFullFilePath;
                                currentRow.StartMatchLineNumber = starts[valueFromMatch].LineNumber.ToString();
                                currentRow.StartMatchLine = starts[valueFromMatch].Line;
                                currentRow.DateTime = starts[valueFromMatch].DateTime;
                                currentRow.EndMatchFilename = fi.Name;
                                currentRow.EndMatchLineNumber = countline;
                                currentRow.EndMatchLine = line;
                                currentRow.EndMatchFullFilePath = fi.FullName;
                                currentRow.Duration = (matchDateTimeValue.Subtract(starts[valueFromMatch].DateTime)).Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
                                currentRow.DurationFull = (matchDateTimeValue.Subtract(starts[valueFromMatch].DateTime)).ToReadableString(1);
                                currentRow.ModifiedDateTime = fi.LastWriteTimeUtc;
                                currentRow.CreationDateTime = fi.CreationTimeUtc;

                                // The over-time is measured beyond the threshold that fired; in
                                // the 10:00:00 to 10:12:00 example with a ten-minute error span it
                                // is 2 minutes.
                                var overTime = (matchDateTimeValue - starts[valueFromMatch].DateTime).Subtract(TimeSpan.Parse(lfe.ErrorTimeSpan));

                                currentRow.OverTime = overTime.Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
                                currentRow.OverTimeFull = overTime.ToReadableString(1);

                                viewModel.Events.Add(currentRow);
                                starts.Remove(valueFromMatch);
                                currentRow = null;
                            }
                            else if (starts[valueFromMatch].DateTime.Add(TimeSpan.Parse(lfe.WarningTimeSpan)) < matchDateTimeValue)
                            {
                                currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                                currentRow.ErrorDescription = "Warning threshold exceeded";
                                currentRow.ErrorText =
                                    $"The 'End match value': '{valueFromMatch}' on line {countline} in file: '{fi.Name}' exceeds the allowed Warning threshold. Start Match found on Line: {starts[valueFromMatch].LineNumber} in file: '{starts[valueFromMatch].Filename}'";

                                currentRow.IsLate = true;
                                currentRow.StartMatchFilename = starts[valueFromMatch].Filename;
                                currentRow.StartMatchFullFilePath = starts[valueFromMatch].Details!.StartMatchFullFilePath;
                                currentRow.StartMatchLineNumber = starts[valueFromMatch].LineNumber.ToString();
                                currentRow.StartMatchLine = starts[valueFromMatch].Line;
                                currentRow.DateTime = starts[valueFromMatch].DateTime;
                                currentRow.EndMatchFilename = fi.Name;
                                currentRow.EndMatchLineNumber = countline;
                                currentRow.EndMatchLine = line;
                                currentRow.EndMatchFullFilePath = fi.FullName;
                                currentRow.Duration = (matchDateTimeValue.Subtract(starts[valueFromMatch].DateTime)).Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
                                currentRow.DurationFull = (matchDateTimeValue.Subtract(starts[valueFromMatch].DateTime)).ToReadableString(1);
                                currentRow.CreationDateTime = fi.CreationTimeUtc;
                                currentRow.ModifiedDateTime = fi.LastWriteTimeUtc;

                                var overTime = (matchDateTimeValue - starts[valueFromMatch].DateTime).Subtract(TimeSpan.Parse(lfe.WarningTimeSpan));

                                currentRow.OverTime = overTime.Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
                                currentRow.OverTimeFull = overTime.ToReadableString(1);

                                viewModel.Events.Add(currentRow);
                                starts.Remove(valueFromMatch);
                                currentRow = null;
                            }
                            else
                            {
                                // A pair that ends within both spans is on time; it is removed
                                // from the pending map and produces no row.
                                starts.Remove(valueFromMatch);
                            }
                        }
                    }
                }
            }
        }

        // Starts left pending after every file has been read had no matching end line. They are
        // measured against the current time and reported only when that wait already passes a
        // threshold.
        if (starts.Count > 0)
        {
            // DateTime.Now is converted with the agent's local offset; comparing DateTimeOffset
            // values uses the absolute instant, so pending starts parsed as UTC are still compared
            // correctly.
            DateTimeOffset date = DateTime.Now;

            foreach (var start in starts)
                if ((start.Value.DateTime.Add(TimeSpan.Parse(lfe.ErrorTimeSpan))) < date)
                {
                    currentRow = new Models.ViewModels.LogFileParser.LogFileEventsDetailsRowViewModel
                    {
                        StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error,
                        ErrorDescription = "End Match value not found",
                        ErrorText = $"The expected 'End match value' has not been detected and it also exceeds the current time-based Error threshold. Start Match Value: '{start.Key}', Line start: {start.Value.LineNumber} in file: '{start.Value.Filename}'",
                        Value = start.Key,
                        StartMatchLineNumber = start.Value.LineNumber.ToString(),
                        StartMatchFilename = start.Value.Filename,
                        StartMatchFullFilePath = start.Value.Details!.StartMatchFullFilePath,
                        StartMatchLine = start.Value.Line.Trim(),
                        DateTime = start.Value.DateTime,
                        Duration = (date.Subtract(start.Value.DateTime)).Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds),
                        DurationFull = (date.Subtract(start.Value.DateTime)).ToReadableString(1),
                        CreationDateTime = start.Value.CreationDateTime,
                        ModifiedDateTime = start.Value.ModifiedDateTime,
                        IsLate = true,
                    };

                    viewModel.Events.Add(currentRow);
                }
                else if ((start.Value.DateTime.Add(TimeSpan.Parse(lfe.WarningTimeSpan))) < date)
                {
                    currentRow = new Models.ViewModels.LogFileParser.LogFileEventsDetailsRowViewModel();
                    currentRow.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                    currentRow.ErrorDescription = "End Match value not found";
                    currentRow.ErrorText = $"The expected 'End match value' has not been detected and it also exceeds the current time-based Warning threshold. Start Match Value: '{start.Key}', Line start: {start.Value.LineNumber} in file: '{start.Value.Filename}'";
                    currentRow.Value = start.Key?.Trim();
                    currentRow.StartMatchLineNumber = start.Value.LineNumber.ToString();
                    currentRow.StartMatchFilename = start.Value.Filename;
                    currentRow.StartMatchLine = start.Value.Line;
                    currentRow.DateTime = start.Value.DateTime;
                    currentRow.IsLate = true;
                    currentRow.Duration = (date.Subtract(start.Value.DateTime)).Floor().ToReadableString(1, TimeSpans.DisplayFormat.HoursMinutesSeconds);
                    currentRow.DurationFull = (date.Subtract(start.Value.DateTime)).ToReadableString(1);
                    currentRow.CreationDateTime = start.Value.CreationDateTime;
                    currentRow.ModifiedDateTime = start.Value.ModifiedDateTime;

                    viewModel.Events.Add(currentRow);
                }
        }

        // The total is counted before paging, so the pagination spans every row found and not just
        // the current page.
        var totalNumberOfItemsAvailable = viewModel.Events.Count;

        viewModel.Pagination = new PaginationViewModel(totalNumberOfItemsAvailable, page, numberOfItems);
        viewModel.Pagination.GeneratePages();

        // Rows sort by status code descending, then by date ascending, then by value, and one page
        // is cut out. Example: 45 rows with 20 per page on page 3 skips 40 and keeps the last 5.
        viewModel.Events = viewModel.Events.OrderByDescending(e => e.StatusCode).ThenBy(f => f.DateTime).ThenBy(e => e.Value).Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();

        viewModel.IsDateTimeRegexMatches = true; // Not relevant for this type of resource

        // Index numbers restart at 0 on every page, numbering the rows in their displayed order.
        var indexNumber = 0;
        viewModel.Events.ForEach(e => e.Index = indexNumber++);

        return viewModel;
    }

    /// <summary>
    /// Gets the clear date-time from the specified log file as a UTC <see cref="DateTime"/>.
    /// </summary>
    /// <param name="logFileBase">The log file configuration.</param>
    /// <returns>The UTC clear date-time, or <see cref="DateTime.MinValue"/> if not set.</returns>
    public DateTime GetClearDateTime(LogFileBase logFileBase)
    {
        // A missing setting gives DateTime.MinValue, which every caller treats as "no clear time
        // set".
        if (string.IsNullOrEmpty(logFileBase.ClearDateTime))
            return DateTime.MinValue;

        // The parsed value's clock time is labelled as UTC so it can be compared with the UTC file
        // times and the UTC line dates.
        if (!string.IsNullOrWhiteSpace(logFileBase.ClearDateTime))
            return DateTime.SpecifyKind(DateTimeOffset.Parse(logFileBase.ClearDateTime).DateTime, DateTimeKind.Utc);

        return DateTime.MinValue;
    }

    /// <summary>
    /// Extracts and parses a date/time value from one of the regex groups defined in <paramref name="regExMatch"/>.
    /// </summary>
    /// <param name="regExMatch">The match definition describing which groups contain the date/time text.</param>
    /// <param name="dateTimeMatch">The regex match result.</param>
    /// <returns>A <see cref="DateTimeOffset"/> representing the first valid date/time, or <see cref="DateTimeOffset.MinValue"/> if none could be parsed.</returns>
    private DateTimeOffset GetDateFromGroups(RegexMatch regExMatch, Match dateTimeMatch)
    {
        var matchDateTimeValue = DateTimeOffset.MinValue;

        // The setting is a comma-separated list of group numbers or names, tried in order; entries
        // are not trimmed, so they must be written without spaces.
        var groups = regExMatch.MatchDateGroups!.Split(',');
        string? dateTime = null;

        foreach (var group in groups)
        {
            // An entry that starts with a digit is treated as a group number and parsed with
            // int.Parse; any other entry is looked up as a named group.
            if (Regex.IsMatch(group, @"^[0-9]{1}"))
            {
                if (dateTimeMatch.Groups[int.Parse(group)].Success)
                    dateTime = dateTimeMatch.Groups[int.Parse(group)].Value;
            }
            else if (dateTimeMatch.Groups[group].Success)
            {
                dateTime = dateTimeMatch.Groups[group].Value;
            }

            // The first group that matched decides the result: it is parsed and the loop stops,
            // even if later groups also matched.
            if (dateTime is not null)
            {
                if (string.IsNullOrEmpty(regExMatch.DateTimeFormat))
                {
                    // Without a configured format the text is parsed with the invariant culture.
                    // With UseAgentTimeZone off, AssumeUniversal gives text with no offset, such
                    // as "10:15:00", the +00:00 offset; with it on, such text takes the agent's
                    // local offset. Text that does not parse raises FormatException.
                    matchDateTimeValue = DateTimeOffset.Parse(dateTime, System.Globalization.CultureInfo.InvariantCulture, regExMatch.UseAgentTimeZone ? System.Globalization.DateTimeStyles.None : System.Globalization.DateTimeStyles.AssumeUniversal);
                    break;
                }
                else
                {
                    // With a configured format the text must fit it exactly, using the current
                    // culture; the same time-zone rule applies, and a mismatch raises
                    // FormatException.
                    matchDateTimeValue = DateTimeOffset.ParseExact(dateTime, regExMatch.DateTimeFormat, null, regExMatch.UseAgentTimeZone ? System.Globalization.DateTimeStyles.None : System.Globalization.DateTimeStyles.AssumeUniversal);
                    break;
                }
            }
        }

        // Stays DateTimeOffset.MinValue when none of the listed groups matched, which callers
        // report as "date part not found".
        return matchDateTimeValue;
    }

    /// <summary>
    /// Extracts the first successfully matched value from one of the regex value groups defined in <paramref name="regExMatch"/>.
    /// </summary>
    /// <param name="regExMatch">The match definition describing which groups contain the value.</param>
    /// <param name="valueMatch">The regex match result.</param>
    /// <returns>The first matched value, or <see langword="null"/> if no group matched.</returns>
    private string? GetValueFromGroups(RegexMatch regExMatch, Match valueMatch)
    {
        // Uses the same comma-separated, untrimmed list format as the date groups. Example: "id,2"
        // tries the named group id first, then group 2.
        var groups = regExMatch.MatchValueGroups!.Split(',');
        string? valueFromMatch = null;

        foreach (var group in groups)
        {
            // A numbered group that did not match moves straight on to the next entry; the entry
            // is never also looked up by name.
            if (Regex.IsMatch(group, @"^[0-9]{1}"))
            {
                if (!valueMatch.Groups[int.Parse(group)].Success)
                    continue;

                valueFromMatch = valueMatch.Groups[int.Parse(group)].Value;
                break;
            }

            // Asking Regex.Match.Groups for a name that is not in the pattern returns an
            // unsuccessful group, so an unknown name is skipped rather than throwing.
            if (valueMatch.Groups[group].Success)
            {
                valueFromMatch = valueMatch.Groups[group].Value;
                break;
            }
        }

        return valueFromMatch;
    }

    /// <summary>
    /// Builds the paginated list view model for the log files of a Content file resource.
    /// </summary>
    /// <param name="logfileConfiguration">The content file configuration.</param>
    /// <param name="applicationName">The application name.</param>
    /// <param name="categoryName">The category name.</param>
    /// <param name="resourceName">The resource name.</param>
    /// <param name="numberOfItems">The number of items per page.</param>
    /// <param name="page">The current page number.</param>
    /// <param name="isDateMatch">Whether the resource uses date-based matching.</param>
    /// <returns>A fully populated <see cref="ShowLogFilesViewModel"/>.</returns>
    public ShowLogFilesViewModel GetLogFiles(LogFileBase? logfileConfiguration, string? applicationName, string? categoryName, string resourceName, int numberOfItems, int page, bool isDateMatch)
    {
        // A missing configuration is an error here, not an empty view, so the caller learns that
        // the resource name did not match any configuration.
        if (logfileConfiguration == null)
            throw new InvalidOperationException("There are no Log File configurations, and/or, there was not a match for the specified configuration name: " + resourceName);

        var viewModel = new ShowLogFilesViewModel
        {
            Name = logfileConfiguration.Name,
            Description = logfileConfiguration.Description ?? string.Empty,
            Sort = Order.DESC,
            RootPath = logfileConfiguration.Folder,
            IncludeChildFolders = logfileConfiguration.IncludeChildFolder ? "Yes" : "No",
            Filter = logfileConfiguration.Filter,
            ApplicationName = applicationName,
            CategoryName = categoryName,
            IsDateMatch = isDateMatch
        };

        var selectedTimeOptionValue = "not set";

        if (logfileConfiguration.IncludeFileByTime.HasValue)
        {
            var matchingOption = TimeOptions.GetTimeOptions
                .FirstOrDefault(t => t.Key == (int)logfileConfiguration.IncludeFileByTime.Value);
            if (matchingOption.Value is not null)
                selectedTimeOptionValue = matchingOption.Value;
        }

        viewModel.TimeOption = selectedTimeOptionValue;

        if (!string.IsNullOrWhiteSpace(logfileConfiguration.ClearDateTime))
            viewModel.ClearDateTime = DateTime.Parse(logfileConfiguration.ClearDateTime);

        // The file list comes from the same collection rules the parsers use, so the page lists
        // exactly the files that would be searched.
        var filesToParse = GetFilesToParse(logfileConfiguration);

        // Files are listed most recently written first, and every file gets a row before the page
        // is cut out.
        foreach (var fi in filesToParse.OrderByDescending(f => f.LastWriteTimeUtc))
            viewModel.Files.Add(new Models.ViewModels.LogFileParser.ShowLogFilesRowViewModel
            {
                Name = fi.Name,
                FullPath = fi.FullName,
                CreationDateTime = fi.CreationTimeUtc,
                ModifiedDateTime = fi.LastWriteTimeUtc,
                Size = Gallerel.Libraries.Common.Generic.Doubles.ConvertByteSizeToString(fi.Length)
            });

        var totalNumberOfItemsAvailable = filesToParse.Count;

        // Paging uses the same skip formula as the event views: page 1 skips nothing and page n
        // skips (n-1) times the page size.
        viewModel.Files = viewModel.Files.Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();
        viewModel.Pagination = new PaginationViewModel(totalNumberOfItemsAvailable, page, numberOfItems);
        viewModel.Pagination.GeneratePages();

        return viewModel;
    }

    /// <summary>
    /// Creates a gzip-compressed transfer object for a single log file.
    /// </summary>
    /// <param name="logfile">The log file base configuration.</param>
    /// <param name="identifier">The full path identifier of the file to transfer.</param>
    /// <returns>A <see cref="Transfer"/> object containing the compressed file content.</returns>
    public Transfer GetFile(LogFileBase logfile, string identifier)
    {
        // The transfer is prepared before the checks; Name, Size and Content are set only once the
        // file has been read.
        var transfer = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.ZIP
        };

        // An empty folder setting or identifier is refused with the same FileNotFoundException as
        // a path outside the folder, so the caller gets one error for every rejected request.
        if (string.IsNullOrEmpty(logfile.Folder) || string.IsNullOrEmpty(identifier))
            throw new FileNotFoundException("WRONG PATH!");

        // Normalising both paths resolves ".." segments and relative parts before the folder
        // check, so the check compares real locations and not raw text.
        var fullPath = Path.GetFullPath(identifier);

        if (!IsPathInsideFolder(fullPath, Path.GetFullPath(logfile.Folder)))
            throw new FileNotFoundException("WRONG PATH!");

        var fileInfo = new FileInfo(fullPath);

        transfer.Name = fileInfo.Name;

        // The gzip stream is disposed at the end of its inner block before ToArray runs, which
        // writes the gzip trailer into the memory stream; reading it any earlier would give
        // incomplete data.
        using var ms = new MemoryStream();

        // Compression
        using (var compressedStream = new GZipStream(ms, CompressionMode.Compress))
        {
            // Get reference to selected file
            using var file = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            try
            {
                CopyTo(file, compressedStream);
            }
            finally
            {
                file.Close();
            }
        }

        var compressedContent = ms.ToArray();

        transfer.Size = compressedContent.Length;
        transfer.Content = compressedContent;

        return transfer;
    }

    /// <summary>
    /// Determines whether a full path lies within the specified base folder or one of its sub folders.
    /// </summary>
    /// <param name="fullPath">The fully qualified path to check.</param>
    /// <param name="baseFolder">The fully qualified base folder.</param>
    /// <returns><c>true</c> if the path is located below the base folder; otherwise, <c>false</c>.</returns>
    private static bool IsPathInsideFolder(string fullPath, string baseFolder)
    {
        // The relative path from the folder decides containment. Example: folder C:\logs and path
        // C:\logs\app\a.log give "app\a.log" (inside), while C:\other\a.log gives "..\other\a.log"
        // (outside).
        var relative = Path.GetRelativePath(baseFolder, fullPath);

        // "." is the folder itself, not a file within it; a rooted result means the path is on
        // another drive or root, where no relative path exists.
        if (relative == "." || relative == ".." || Path.IsPathRooted(relative))
            return false;

        // Both separator forms are checked because a relative path may climb out of the folder
        // with either one.
        return !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// Collects files from an individual log file directory based on filters, time options, and clear/start time.
    /// </summary>
    /// <param name="lfe">The actual log file base configuration.</param>
    /// <param name="fileNameFilter">The filter to include specific files based on their names, or <see langword="null" /> to accept every file.</param>
    /// <param name="clearDateTimeUtc">The UTC clear date-time; <see cref="DateTime.MinValue" /> means "no clear date-time" and the clear-based time options match every file.</param>
    /// <param name="now">The current UTC time, used by the time-span options.</param>
    /// <param name="fileTimeSpan">The file time span, used by the time-span options.</param>
    /// <returns>The list of matching files, reduced to the single last created/modified file for the Last* options.</returns>
    private List<FileInfo> GetFiles(LogFileBase lfe, Regex? fileNameFilter, DateTime clearDateTimeUtc, DateTime now, TimeSpan fileTimeSpan)
    {
        var fileInfoListToSearch = new List<FileInfo>();

        // Only this folder's own files are listed; subfolders are handled by the caller.
        var directoryInfo = new DirectoryInfo(lfe.Folder!);

        foreach (var fileInfo in directoryInfo.GetFiles())
            if (fileNameFilter is null || fileNameFilter.IsMatch(fileInfo.Name))
            {
                // Refresh reloads the file's attributes so the time tests below see current
                // timestamps rather than the values cached when the folder was listed.
                fileInfo.Refresh();

                // With no clear time this limit stays at DateTimeOffset.MinValue, so the Modified
                // and Created options then keep every file.
                DateTimeOffset defaultDateTimeOffset = DateTimeOffset.MinValue;

                if (clearDateTimeUtc > DateTime.MinValue)
                    defaultDateTimeOffset = new DateTimeOffset(clearDateTimeUtc);

                switch (lfe.IncludeFileByTime)
                {
                    case IncludeFileByTime.Modified:
                        if (new DateTimeOffset(fileInfo.LastWriteTimeUtc) > defaultDateTimeOffset)
                            fileInfoListToSearch.Add(fileInfo);
                        break;

                    case IncludeFileByTime.Created:
                        if (new DateTimeOffset(fileInfo.CreationTimeUtc) > defaultDateTimeOffset)
                            fileInfoListToSearch.Add(fileInfo);
                        break;

                    // The span options ignore the clear time and keep files written (or created)
                    // after now minus the span. Example: with a span of 06:00:00, a file written 5
                    // hours ago is kept and one written 7 hours ago is not.
                    case IncludeFileByTime.ModifiedTimeSpan:
                        if (new DateTimeOffset(fileInfo.LastWriteTimeUtc) > new DateTimeOffset(now - fileTimeSpan))
                            fileInfoListToSearch.Add(fileInfo);
                        break;

                    case IncludeFileByTime.CreatedTimeSpan:
                        if (new DateTimeOffset(fileInfo.CreationTimeUtc) > new DateTimeOffset(now - fileTimeSpan))
                            fileInfoListToSearch.Add(fileInfo);
                        break;

                    // This option widens the window back by the span from the clear time: with the
                    // clear time at 12:00 and a span of 02:00:00, files created after 10:00 are
                    // kept. With no clear time every file is kept.
                    case IncludeFileByTime.CreatedClearTimeSpan:
                        if (clearDateTimeUtc == DateTime.MinValue || new DateTimeOffset(fileInfo.CreationTimeUtc) > defaultDateTimeOffset.Subtract(fileTimeSpan))
                            fileInfoListToSearch.Add(fileInfo);
                        break;

                    // These options keep every name-matched file here; the Last options reduce the
                    // list to one file afterwards. A time option not listed in this switch adds no
                    // files.
                    case IncludeFileByTime.EvaluateAll:
                    case IncludeFileByTime.LastCreated:
                    case IncludeFileByTime.LastModified:
                        fileInfoListToSearch.Add(fileInfo);
                        break;
                }
            }

        // Optional paramteres. Only Last created or Last modified is supported.
        switch (lfe.IncludeFileByTime)
        {
            case IncludeFileByTime.LastCreated:
            case IncludeFileByTime.LastModified:
                // A list of zero or one file is left as it is; with several files, the list is
                // ordered by local creation or write time and only the newest file is kept.
                if (fileInfoListToSearch.Count > 1)
                {
                    if (lfe.IncludeFileByTime == IncludeFileByTime.LastCreated)
                        fileInfoListToSearch = fileInfoListToSearch.OrderBy(lf => lf.CreationTime).ToList();
                    else if (lfe.IncludeFileByTime == IncludeFileByTime.LastModified)
                        fileInfoListToSearch = fileInfoListToSearch.OrderBy(lf => lf.LastWriteTime).ToList();

                    var oneFile = fileInfoListToSearch.Last();

                    fileInfoListToSearch.Clear();
                    fileInfoListToSearch.Add(oneFile);
                }

                break;
        }

        return fileInfoListToSearch;
    }

    /// <summary>
    /// Creates a pagination view model.
    /// </summary>
    /// <param name="totalItems">The total number of items available.</param>
    /// <param name="currentPage">The current page number.</param>
    /// <param name="itemsPerPage">The number of items per page.</param>
    /// <returns>A pagination object configured with page generation.</returns>
    private object CreatePaginationObject(long totalItems, int currentPage, int itemsPerPage)
    {
        var pagination = new PaginationViewModel(totalItems, currentPage, itemsPerPage);
        pagination.GeneratePages();
        return pagination;
    }

    /// <summary>
    /// Retrieves a page of log-file event details for orphan start matches and content-file details.
    /// </summary>
    /// <param name="lf">The log file configuration.</param>
    /// <param name="numberOfItems">The number of items per page.</param>
    /// <param name="page">The current page number.</param>
    /// <param name="totalNumberOfItemsAvailable">Output: the total number of items available across all pages.</param>
    /// <param name="isDateTimeRegexMatches">Output: whether the date-time regex matched successfully.</param>
    /// <param name="numberOfUniqueFiles">Output: the number of unique files found.</param>
    /// <returns>A list of <see cref="LogFileEventsDetailsRowViewModel"/> items for the requested page.</returns>
    public List<LogFileEventsDetailsRowViewModel> ActionGetEventsForLogFileDetails(LogFile lf, int numberOfItems, int page, out long totalNumberOfItemsAvailable, out bool isDateTimeRegexMatches, out int numberOfUniqueFiles)
    {
        // Starts as true and is overwritten by every matching line that reaches the date check, so
        // the final value reflects the last such line read.
        isDateTimeRegexMatches = true;

        var clearDateTimeUtc = GetClearDateTime(lf);

        var events = new List<LogFileEventsDetailsRowViewModel>();
        LogFileEventsDetailsRowViewModel? currentRow = null;

        var fileInfoListToSearch = GetFilesToParse(lf);

        // The count covers every collected file, whether or not any of its lines matched.
        numberOfUniqueFiles = fileInfoListToSearch is not null ? fileInfoListToSearch.Count() : 0;

        // Files are read most recently written first, with the same sharing flags as the event
        // search so files still being written can be read.
        foreach (var fi in fileInfoListToSearch!.OrderByDescending(f => f.LastWriteTime))
        {
            using var sr = new StreamReader(new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete));

            var countline = 0;

            string? line;

            while ((line = sr.ReadLine()) is not null)
            {
                countline++;

                var matchCheckForErrors = Regex.Match(line, lf.Match.LineContains);

                // Every line matching the configured pattern begins a candidate row; what happens
                // next depends on whether the resource is date-matched.
                if (matchCheckForErrors.Success)
                {
                    currentRow = new LogFileEventsDetailsRowViewModel();

                    // When dates are not matched, every matching line is reported as an error
                    // regardless of the clear time.
                    if (lf.IsDateMatch == false)
                    {
                        SetLogFileEventsDetailsRowViewModel(currentRow, fi, line, countline, $"Error found in line #{countline} in the Log file '{fi.Name}' ", matchCheckForErrors);

                        events.Add(currentRow);
                        continue;
                    }

                    var matchDate = Regex.Match(line, lf.Match.MatchDate);
                    isDateTimeRegexMatches = matchDate.Success;
                    DateTimeOffset matchFileDateTimeValue;

                    // A line whose configured date groups give no date is still reported, with a
                    // message saying no date was found, so a date pattern that misses is visible
                    // rather than hiding the line.
                    if (!string.IsNullOrWhiteSpace(lf.Match.MatchDateGroups))
                    {
                        matchFileDateTimeValue = GetDateFromGroups(lf.Match, matchDate);

                        currentRow.DateTime = matchFileDateTimeValue;

                        if (matchFileDateTimeValue == DateTimeOffset.MinValue)
                        {
                            SetLogFileEventsDetailsRowViewModel(currentRow, fi, line, countline, $"Found no match date to use for the match evaluation. Line: {countline} in file: '{fi.Name}'", matchCheckForErrors, "Found no match date to use for the match evaluation");

                            events.Add(currentRow);
                            continue;
                        }
                    }
                    else
                    {
                        // Without date groups the whole date-match text is parsed with the current
                        // culture; text that does not parse raises FormatException.
                        matchFileDateTimeValue = DateTimeOffset.Parse(matchDate.Value);
                        currentRow.DateTime = matchFileDateTimeValue;
                    }

                    DateTimeOffset defaultDateTimeOffset = DateTimeOffset.MinValue;

                    if (clearDateTimeUtc > DateTime.MinValue)
                        defaultDateTimeOffset = new DateTimeOffset(clearDateTimeUtc);

                    // A negative result means the clear time is earlier than the line date at
                    // millisecond precision, so only lines after the clear time are reported; with
                    // no clear time the MinValue limit lets every dated line through.
                    var compare = new DateTimeComparer(DateTimeComparer.Precision.Milliseconds).Compare(defaultDateTimeOffset, matchFileDateTimeValue);

                    if (compare < 0)
                    {
                        SetLogFileEventsDetailsRowViewModel(currentRow, fi, line, countline, $"Error found in line #{countline} in the Log file '{fi.Name}' ", matchCheckForErrors);

                        events.Add(currentRow);
                    }
                }
            }
        }

        // The total is taken before paging so the caller can build pagination over all matching
        // lines.
        totalNumberOfItemsAvailable = events.Count;

        // Rows sort by status code descending, then newest date first, then by value; the event
        // view sorts dates oldest first instead.
        events = events.OrderByDescending(e => e.StatusCode).ThenByDescending(f => f.DateTime).ThenBy(e => e.Value).ToList();

        var start = 0;

        // Page 1 keeps the list as it is; for page n the first (n-1) times the page size rows are
        // dropped before taking one page.
        if (page > 1)
            events = events.Skip((page - 1) * numberOfItems).ToList();

        var rows = new List<LogFileEventsDetailsRowViewModel>();

        // Each row on the page gets an index starting at 0.
        foreach (var row in events.Take(numberOfItems))
        {
            row.Index = start++;
            rows.Add(row);
        }

        return rows;
    }

    /// <summary>
    /// Populates a rows view model with file details, status, and match information.
    /// </summary>
    /// <param name="resource">The rows view model to populate.</param>
    /// <param name="logFile">The log file being processed.</param>
    /// <param name="line">The log line content.</param>
    /// <param name="lineNumber">The line number in the file.</param>
    /// <param name="logtext">The log message text.</param>
    /// <param name="match">The regex match result.</param>
    /// <param name="ErrorText">Optional error text to set.</param>
    private static void SetLogFileEventsDetailsRowViewModel(LogFileEventsDetailsRowViewModel resource, FileInfo logFile, string line, int lineNumber, string logtext, Match match, string? ErrorText = null)
    {
        // The optional ErrorText argument fills ErrorText, while the logtext argument always
        // becomes ErrorDescription.
        if (!string.IsNullOrEmpty(ErrorText))
            resource.ErrorText = ErrorText;

        // Every row filled here gets Error status; this helper has no warning level.
        resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
        resource.ErrorDescription = logtext;
        resource.StartMatchLineNumber = lineNumber.ToString();
        resource.StartMatchFilename = logFile.Name;
        resource.StartMatchFullFilePath = logFile.FullName;
        resource.StartMatchLine = line.Trim();
        resource.CreationDateTime = logFile.CreationTimeUtc;
        resource.ModifiedDateTime = logFile.LastWriteTimeUtc;

        if (match is not null)
        {
            // Capture groups from 1 onward are listed, skipping group 0 (the whole match).
            // Example: pattern "(ERR)(\d+)" on "ERR42" gives group 1 "ERR" and group 2 "42", and
            // Value becomes "ERR"; a pattern with no groups sets Value to the whole match text.
            resource.MatchedValues = [];

            for (int i = 1; i < match.Groups.Count; i++)
                resource.MatchedValues.Add(new MatchedValue { GroupNumber = i.ToString(), Value = match.Groups[i].Value.Trim() });

            resource.Value = resource.MatchedValues.Count() > 0 ? resource.MatchedValues[0].Value?.Trim() : match.Value.Trim();
        }
    }

    /// <summary>
    /// Packages all log files of the resource into a gzip-compressed zip transfer object.
    /// </summary>
    /// <param name="logfile">Log file base for this operation.</param>
    /// <returns>A <see cref="Transfer"/> object containing the compressed archive.</returns>
    public Transfer GetAllFilesAsZip(LogFileBase logfile)
    {
        var transfer = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.ZIP
        };

        // The archive holds exactly the files the collection rules select, including those from
        // child folders when enabled.
        var fileListToZip = GetFilesToParse(logfile);

        // A random GUID file name is used for the archive download.
        transfer.Name = $"{System.Guid.NewGuid().ToString()}.zip";

        using var ms = new MemoryStream();

        // Compression
        using (var compressedStream = new GZipStream(ms, CompressionMode.Compress))
        {
            // The returned zip stream is already positioned at its start and is disposed here
            // after copying.
            using var zipFileStream = MessagePackageStream(fileListToZip);

            try
            {
                CopyTo(zipFileStream, compressedStream);
            }
            finally
            {
                zipFileStream.Close();
            }
        }

        var compressedContent = ms.ToArray();

        transfer.Size = compressedContent.Length;
        transfer.Content = compressedContent;

        return transfer;
    }

    /// <summary>
    /// Packages log files into a zip stream.
    /// </summary>
    /// <param name="fileList">The list of files to package.</param>
    /// <returns>A memory stream containing the zip archive.</returns>
    private Stream MessagePackageStream(List<FileInfo> fileList)
    {
        // The whole archive is built in memory and returned to the caller, who must dispose it.
        var outputMemStream = new MemoryStream();

        var zipStream = new ZipOutputStream(outputMemStream);

        foreach (var log in fileList)
        {
            // Each file is first copied fully into memory under ReadWrite sharing, so a file still
            // being written by its logger is captured as it was when the copy ran.
            var readmemo = new MemoryStream();

            using (var fileStream = new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    CopyTo(fileStream, readmemo);
                }
                finally
                {
                    fileStream.Close();
                }
            }

            // The copy leaves the position at the end; resetting it to 0 lets the entry copy below
            // read the whole content.
            readmemo.Position = 0;

            // Entries carry only the file name, with no folder path, and take the file's local
            // last-write time as their timestamp.
            var newEntry = new ZipEntry(log.Name);
            newEntry.DateTime = log.LastWriteTime;

            zipStream.PutNextEntry(newEntry);

            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(readmemo, zipStream, new byte[4096]);
            zipStream.CloseEntry();
        }

        // With IsStreamOwner false, closing the zip stream writes the archive's central directory
        // without closing the memory stream that holds it.
        zipStream.IsStreamOwner = false;
        zipStream.Close();

        // Rewinding lets the caller read the archive from its first byte.
        outputMemStream.Position = 0;

        return outputMemStream;
    }

    /// <summary>
    /// Copies the contents of one stream to another using a 4 KB buffer.
    /// </summary>
    /// <param name="src">The source stream.</param>
    /// <param name="dest">The destination stream.</param>
    private void CopyTo(Stream src, Stream dest)
    {
        var bytes = new byte[4096];

        int cnt;

        // Read returns 0 only at the end of the source, so the loop copies everything; each write
        // uses the count actually read, which can be less than the buffer size.
        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
        {
            dest.Write(bytes, 0, cnt);
        }
    }

    /// <summary>
    /// Decodes the path parameters.
    /// </summary>
    /// <param name="resourceName">The resource name as a URL-encoded string.</param>
    /// <param name="applicationName">The application name as a URL-encoded string.</param>
    /// <param name="categoryName">The category name as a URL-encoded string.</param>
    /// <returns>A tuple containing the decoded (unencoded) resource name, application name, and category name.</returns>
    public (string? ResourceName, string? ApplicationName, string? CategoryName) StandardUrlEncoded(
        string? resourceName, string? applicationName, string? categoryName)
    {
        // Each part is decoded on its own; a null or empty part comes back as an empty string, so
        // the returned values are never null.
        resourceName = UrlEncodedToString(resourceName);
        applicationName = UrlEncodedToString(applicationName);
        categoryName = UrlEncodedToString(categoryName);

        return (resourceName, applicationName, categoryName);
    }

    /// <summary>
    /// Treats empty strings correctly.
    /// </summary>
    /// <param name="encodedString">The URL-encoded string to decode, or <see langword="null"/>/empty for no value.</param>
    /// <returns>The decoded string, or <see cref="string.Empty"/> if the input is null or empty.</returns>
    private string UrlEncodedToString(string? encodedString)
    {
        if (!String.IsNullOrEmpty(encodedString))
        {
            // The false argument tells Flurl not to read '+' as a space, so a literal plus sign in
            // a name survives decoding.
            return Url.Decode(encodedString, false);
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Determines whether the specified file exists and deletes it if present.
    /// </summary>
    /// <param name="fileName">The file name involved.</param>
    /// <returns><c>true</c> if the file was found and deleted; otherwise, <c>false</c>.</returns>
    public bool IsFileDeleted(string fileName)
    {
        // File.Exists returns false for a path that is missing, null or invalid, so such input
        // gives false instead of an exception.
        if (File.Exists(fileName))
        {
            File.Delete(fileName);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads a log file line-by-line as an async stream without buffering the entire file into memory.
    /// </summary>
    /// <param name="filePath">Full path to the log file.</param>
    /// <returns>An async enumerable of log file lines.</returns>
    public async IAsyncEnumerable<string> ReadLogFileLinesAsync(string filePath)
    {
        // The same sharing flags as the synchronous readers let the log keep being written,
        // renamed or deleted during the read, and useAsync enables asynchronous file I/O.
        using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, useAsync: true);
        // Text is read as UTF-8 unless a byte-order mark names another encoding.
        using var streamReader = new StreamReader(fileStream, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 4096);

        // Lines are produced one at a time as the caller enumerates, and the file stays open until
        // the enumeration finishes or is disposed.
        while (await streamReader.ReadLineAsync() is { } line)
            yield return line;
    }
}
