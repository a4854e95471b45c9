/*
 * Collects the log files configured for a monitored resource and filters them by name pattern,
 * child folder and file time. It also scans their lines to build the detail rows and file lists
 * shown for that resource. There are two scanning paths. ActionGetEventsForLogFileDetails flags
 * each line that matches one pattern and is dated after the clear time. GetDetails_LogFileEvent
 * keys start lines by an extracted value, pairs each with a later end line, and grades the gap
 * against warning and error thresholds. Both paths take their cutoff from GetClearDateTime, select
 * files through the private GetLogFiles and GetFiles pair, and sort and page their rows in memory.
 * Other members build deletion messages, decode URL parts, and return one file or all selected
 * files as GZip-compressed bytes.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.LogFileParser.DataPipelines;
using Gallerel.Agent.LogFileParser.DataPipelines.ContentFile.Monitoring.Models;
using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.LogFileParser.Helpers;

/// <summary>
/// The logger captured by the primary constructor is the only state the class holds, so the results
/// of its methods depend only on their arguments, the file system and the clock.
/// </summary>
public class LfpServiceHelper(ILogger<LfpServiceHelper> logger) // NOSONAR
{
    /// <summary>
    /// Gets the list of files to parse for a given log file configuration
    /// </summary>
    public List<FileInfo> GetFilesToParse(LogFileBase logFileBase)
    {
        // This list starts empty and is only replaced after time filtering. Every early return and
        // every caught exception therefore hands the caller an empty list instead of throwing.
        var files = new List<FileInfo>();

        try
        {
            // Prevent scanning whole drive if folder is empty/null
            if (string.IsNullOrEmpty(logFileBase.Folder))
            {
                logger.LogWarning("Folder path is empty for resource '{ResourceName}'. Skipping file collection.", logFileBase.Name);
                // Only null and empty folders are stopped here. This case is logged as a warning,
                // while a configured but missing folder below is only logged at debug level.
                return files;
            }

            // Ensure folder exists
            if (!Directory.Exists(logFileBase.Folder))
            {
                // A folder that does not exist yields an empty list, so a resource whose folder is
                // absent simply has nothing to parse.
                logger.LogDebug("Folder does not exist for resource '{ResourceName}': '{Folder}'", logFileBase.Name, logFileBase.Folder);
                return files;
            }

            // Determine search option based on IncludeChildFolder
            var searchOption = logFileBase.IncludeChildFolder
                ? SearchOption.AllDirectories
                : SearchOption.TopDirectoryOnly;

            // Get search pattern (filter) or default to all files
            var searchPattern = !string.IsNullOrEmpty(logFileBase.Filter)
                ? logFileBase.Filter
                : "*.*";

            logger.LogDebug("Searching files for resource '{ResourceName}' in '{Folder}' with filter '{Filter}', IncludeChildFolders: {IncludeChildFolders}",
                logFileBase.Name, logFileBase.Folder, searchPattern, logFileBase.IncludeChildFolder);

            // Get all files matching the folder filter
            var allFiles = Directory.GetFiles(logFileBase.Folder, searchPattern, searchOption)
                .Select(f => new FileInfo(f))
                .ToList();

            // This count reflects only the wildcard search pattern. The folder regex and the time
            // filter below can still reduce it.
            logger.LogDebug("Found {FileCount} files matching filter '{Filter}' for resource '{ResourceName}'",
                allFiles.Count, searchPattern, logFileBase.Name);

            // Apply ChildFolderRegexFilter if specified and IncludeChildFolder is true
            if (logFileBase.IncludeChildFolder && !string.IsNullOrEmpty(logFileBase.ChildFolderRegexFilter))
            {
                // The inner try catches an invalid folder regex locally. The wildcard result is
                // then kept unfiltered, and the outer ArgumentException handler never sees the
                // error.
                try
                {
                    // The regex is case-sensitive and is tested against each file's full directory
                    // path, not just the child folder name. For example, "archive$" keeps files
                    // directly in a path ending in "archive" and drops those in "archive\old".
                    // Files in the root folder are tested too, so they are dropped when the root
                    // path does not match.
                    var folderRegex = new Regex(logFileBase.ChildFolderRegexFilter);
                    var beforeFilterCount = allFiles.Count;

                    // DirectoryName is null only for files at a drive root. Those files are tested
                    // against an empty string, so they survive only when the pattern can match
                    // empty text.
                    allFiles = allFiles
                        .Where(f => folderRegex.IsMatch(f.DirectoryName ?? string.Empty))
                        .ToList();

                    logger.LogDebug("Applied ChildFolderRegexFilter '{ChildFolderRegexFilter}' for resource '{ResourceName}': {BeforeCount} -> {AfterCount} files",
                        logFileBase.ChildFolderRegexFilter, logFileBase.Name, beforeFilterCount, allFiles.Count);
                }
                catch (ArgumentException regexEx)
                {
                    logger.LogWarning(regexEx, "Invalid ChildFolderRegexFilter for resource '{ResourceName}': '{ChildFolderRegexFilter}'",
                        logFileBase.Name, logFileBase.ChildFolderRegexFilter);
                }
            }

            // Apply time-based filtering (file age based on IncludeFileByTime)
            var beforeTimeFilterCount = allFiles.Count;
            // Time filtering runs after the name and folder filters. LastCreated and LastModified
            // therefore pick the newest file among those already kept.
            files = ApplyTimeBasedFiltering(allFiles, logFileBase);

            // The time-filter debug entry is written only when that filter actually removed files.
            if (beforeTimeFilterCount != files.Count)
            {
                logger.LogDebug("Applied time-based filtering (IncludeFileByTime: {IncludeFileByTime}) for resource '{ResourceName}': {BeforeCount} -> {AfterCount} files",
                    logFileBase.IncludeFileByTime, logFileBase.Name, beforeTimeFilterCount, files.Count);
            }
        }
        catch (ArgumentException argEx) when (argEx.ParamName == "searchPattern" || argEx.Message.Contains("expression"))
        {
            // The when clause sends only pattern-related ArgumentExceptions here. Any other
            // ArgumentException falls through to the general Exception handler at the end.
            logger.LogError(argEx, "Invalid filter pattern for resource '{ResourceName}'. Folder: '{Folder}', Filter: '{Filter}'. The filter must be a valid file search pattern (e.g., '*.log', '*.txt'). Regex patterns are not supported here.",
                logFileBase.Name, logFileBase.Folder, logFileBase.Filter);
        }
        catch (UnauthorizedAccessException uaEx)
        {
            // An access failure on any file or subfolder during enumeration aborts the whole call,
            // and the empty list is returned.
            logger.LogError(uaEx, "Access denied when reading files for resource '{ResourceName}'. Folder: '{Folder}', Filter: '{Filter}'. Ensure the service account has read permissions.",
                logFileBase.Name, logFileBase.Folder, logFileBase.Filter);
        }
        catch (DirectoryNotFoundException dirEx)
        {
            // DirectoryNotFoundException derives from IOException, so it has to sit before that
            // handler to be reached. It covers a folder that disappears between the Exists check
            // and the enumeration.
            logger.LogError(dirEx, "Directory not found for resource '{ResourceName}'. Folder: '{Folder}'. The folder may have been deleted or is inaccessible.",
                logFileBase.Name, logFileBase.Folder);
        }
        catch (IOException ioEx)
        {
            // Other I/O failures, such as a path that is too long, end here and also return the
            // empty list.
            logger.LogError(ioEx, "I/O error when reading files for resource '{ResourceName}'. Folder: '{Folder}', Filter: '{Filter}'",
                logFileBase.Name, logFileBase.Folder, logFileBase.Filter);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unexpected error getting files for resource '{ResourceName}'. Folder: '{Folder}', Filter: '{Filter}', IncludeChildFolders: {IncludeChildFolders}, IncludeFileByTime: {IncludeFileByTime}",
                logFileBase.Name, logFileBase.Folder, logFileBase.Filter, logFileBase.IncludeChildFolder, logFileBase.IncludeFileByTime);
        }

        // A malformed ClearDateTime makes GetClearDateTime throw inside ApplyTimeBasedFiltering.
        // That lands in the general handler and yields an empty list.
        return files;
    }

    /// <summary>
    /// Applies time-based filtering to files based on IncludeFileByTime setting
    /// </summary>
    public List<FileInfo> ApplyTimeBasedFiltering(List<FileInfo> files, LogFileBase logFileBase)
    {
        // Return all files if not configured for time-based filtering
        if (logFileBase.IncludeFileByTime == null || logFileBase.IncludeFileByTime == IncludeFileByTime.EvaluateAll)
        {
            // The same list instance comes back unchanged, not a copy, so callers that modify the
            // result also modify the input.
            return files;
        }

        // Both values are computed once before the switch, even for modes that ignore them. Any
        // mode other than the two above therefore parses ClearDateTime and can throw on malformed
        // text.
        var clearDateTime = GetClearDateTime(logFileBase);
        var timeSpan = ParseTimeSpan(logFileBase.IncludeFileTimeSpan);

        // With span 00:30:00 at 10:00, CreatedTimeSpan keeps files created at 09:30 or later. The
        // span modes use local times against DateTime.Now, while the clear modes use UTC file
        // times against the UTC clear time. Created and Modified with no clear time compare
        // against DateTime.MinValue and keep everything. CreatedClearTimeSpan keeps everything
        // when no clear time is set. LastCreated and LastModified return at most one file, and an
        // empty list for empty input. A zero span keeps only files stamped at or after the current
        // moment.
        return logFileBase.IncludeFileByTime switch
        {
            IncludeFileByTime.CreatedTimeSpan => files.Where(f => f.CreationTime >= DateTime.Now.Subtract(timeSpan)).ToList(),
            IncludeFileByTime.CreatedClearTimeSpan => files.Where(f => clearDateTime == DateTime.MinValue || f.CreationTimeUtc >= clearDateTime.Subtract(timeSpan)).ToList(),
            IncludeFileByTime.ModifiedTimeSpan => files.Where(f => f.LastWriteTime >= DateTime.Now.Subtract(timeSpan)).ToList(),
            IncludeFileByTime.Created => files.Where(f => f.CreationTimeUtc >= clearDateTime).ToList(),
            IncludeFileByTime.Modified => files.Where(f => f.LastWriteTimeUtc >= clearDateTime).ToList(),
            IncludeFileByTime.LastCreated => files.OrderByDescending(f => f.CreationTime).Take(1).ToList(),
            IncludeFileByTime.LastModified => files.OrderByDescending(f => f.LastWriteTime).Take(1).ToList(),
            _ => files
        };
    }

    /// <summary>
    /// Parses the IncludeFileTimeSpan from string to TimeSpan
    /// </summary>
    public TimeSpan ParseTimeSpan(string? timeSpanString)
    {
        // A null or empty setting means a zero span. For the span-based modes this puts the cutoff
        // at the current moment or at the clear time itself.
        if (string.IsNullOrEmpty(timeSpanString))
        {
            return TimeSpan.Zero;
        }

        // Try to parse as TimeSpan format (e.g., "0.00:30:00" or "00:30:00")
        if (TimeSpan.TryParse(timeSpanString, out TimeSpan result))
        {
            // TimeSpan.TryParse accepts a bare integer as a day count. A value such as "30000"
            // therefore returns here as 30000 days, and only integers that TimeSpan parsing
            // rejects reach the millisecond branch below.
            return result;
        }

        // Try to parse as milliseconds (e.g., "30000" for 30 seconds)
        if (int.TryParse(timeSpanString, out int milliseconds))
        {
            // This branch is reached only by integers beyond TimeSpan's day range that still fit
            // in an int. Each unit is read as one millisecond.
            return TimeSpan.FromMilliseconds(milliseconds);
        }

        // Text that neither parser accepts also yields zero rather than an error, so a typo
        // silently behaves like an empty setting.
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Marks a resource as seen in this cycle
    /// </summary>
    public void MarkResourceAsSeen(
        ResourceKeyForDeletion resourceKey,
        ConcurrentBag<ResourceKeyForDeletion> seenThisCycle,
        ConcurrentDictionary<ResourceKeyForDeletion, int> lastSeenResources)
    {
        // Mark as seen
        seenThisCycle.Add(resourceKey);

        // Reset grace counter
        lastSeenResources.AddOrUpdate(resourceKey, 0, (_, _) => 0);
    }

    /// <summary>
    /// Creates the union type used to delete a Content File resource
    /// </summary>
    public MonitorUnionType GetUnionTypeForDeletionContentFile(ResourceKeyForDeletion resourceKey)
    {
        // The message carries only the resource name, the application name and the Delete flag.
        // The two names from the key are all that identify the Content File resource it refers to.
        var unionType = new MonitorUnionType
        {
            Type = SourceType.ContentFile,
            ContentFileType = new ContentFileMonitorUnionType
            {
                CollectedData = new ContentFileCollectedData
                {
                    ResourceName = resourceKey.Name
                },
                Application = new Application
                {
                    Name = resourceKey.ApplicationName,
                },
                Delete = true
            }
        };

        return unionType;
    }

    /// <summary>
    /// Creates the union type used to delete a Log File Event resource
    /// </summary>
    public MonitorUnionType GetUnionTypeForDeletionLogFileEvent(ResourceKeyForDeletion resourceKey)
    {
        // This has the same shape as the Content File deletion message. Type is set to
        // LogFileEvent to agree with the LogFileEventType branch, which is the only branch filled
        // in.
        var unionType = new MonitorUnionType
        {
            Type = SourceType.LogFileEvent,
            LogFileEventType = new LogFileEventMonitorUnionType
            {
                CollectedData = new LogFileEventCollectedData
                {
                    ResourceName = resourceKey.Name
                },
                Application = new Application
                {
                    Name = resourceKey.ApplicationName,
                },
                Delete = true
            }
        };

        return unionType;
    }

    /// <summary>
    /// Extracts the timestamp from a log line using the configured regex and format
    /// </summary>
    internal DateTime? ExtractTimestamp(string line, Regex? dateRegex, string? dateFormat)
    {
        // Both a regex and a format are required. If either is missing the line simply has no
        // timestamp, and null is returned without trying to match.
        if (dateRegex == null || string.IsNullOrEmpty(dateFormat))
        {
            return null;
        }

        try
        {
            var match = dateRegex.Match(line);
            if (match.Success)
            {
                // The first capture group is used when the pattern has one; otherwise the whole
                // match is used. For example, "\[(\S+)\]" on "[12:05:30] start" gives "12:05:30",
                // which parses with format "HH:mm:ss". Without the group the brackets would remain
                // and the exact parse would fail.
                var timestampString = match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;

                // The exact parse uses the invariant culture and no styles, so whitespace around
                // the captured text makes it fail and the method returns null. A format containing
                // only a time yields the current date with that time.
                if (DateTime.TryParseExact(timestampString, dateFormat, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out var timestamp))
                {
                    return timestamp;
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from matching, such as a regex timeout, are logged at debug level only,
            // and the method falls through to return null.
            logger.LogDebug(ex, "Failed to extract timestamp from line");
        }

        return null;
    }

    /// <summary>
    /// Extracts the value from a log line using the configured regex
    /// </summary>
    internal string? ExtractValue(string line, Regex? valueRegex)
    {
        // A null regex means no value is configured, which is different from a pattern that simply
        // found nothing, though both return null.
        if (valueRegex == null)
        {
            return null;
        }

        try
        {
            var match = valueRegex.Match(line);
            if (match.Success)
            {
                // The group rule is the same as in ExtractTimestamp. A group 1 that exists but did
                // not take part in the match returns an empty string, not null.
                return match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
            }
        }
        catch (Exception ex)
        {
            // Failures are swallowed after a debug log entry, so callers only ever see a value or
            // null.
            logger.LogDebug(ex, "Failed to extract value from line");
        }

        return null;
    }

    /// <summary>
    /// Gets the details of a LogFile - used when not on the main page for a resource
    /// </summary>
    public LogFileEventsDetailsViewModel GetDetails_ContentLogFile(LogFile logfileConfiguration, string categoryName,
        int numberOfItems, int page, string applicationName)
    {
        // TimeSpan.Parse throws on a null or malformed ErrorTimeSpan or WarningTimeSpan. Nothing
        // in this method catches it, so the exception reaches the caller before any file is read.
        var viewModel = new LogFileEventsDetailsViewModel
        {
            Name = logfileConfiguration.Name,
            Description = logfileConfiguration.Description,

            Sort = Order.DESC,
            ErrorTimeSpan = TimeSpan.Parse(logfileConfiguration.ErrorTimeSpan).ToReadableString(),
            WarningTimeSpan = TimeSpan.Parse(logfileConfiguration.WarningTimeSpan).ToReadableString(),
            RootPath = logfileConfiguration.Folder,
            IncludeChildFolders = logfileConfiguration.IncludeChildFolder ? "Yes" : "No",
            Filter = logfileConfiguration.Filter,
            ApplicationName = applicationName,
            CategoryName = categoryName,
            IsDateMatch = logfileConfiguration.IsDateMatch,
            UseAgentTimeZone = logfileConfiguration.Match.UseAgentTimeZone
        };

        // "not set" stays when no mode is configured or when the mode's integer key has no display
        // text in TimeOptions.
        var timeOption = "not set";
        if (logfileConfiguration.IncludeFileByTime.HasValue)
        {
            // The enum value is cast to int so it can be looked up by key in the display-text
            // list.
            var timeConfig =
                TimeOptions.GetTimeOptions.FirstOrDefault(t => t.Key == (int)logfileConfiguration.IncludeFileByTime.Value);
            if (timeConfig.Value != null)
            {
                timeOption = timeConfig.Value;
            }
        }

        viewModel.TimeOption = timeOption;

        if (!string.IsNullOrWhiteSpace(logfileConfiguration.ClearDateTime))
        {
            // This value is parsed only for display. The cutoff actually used while scanning comes
            // from GetClearDateTime inside ActionGetEventsForLogFileDetails, which labels the
            // value as UTC.
            viewModel.ClearDateTime = DateTime.Parse(logfileConfiguration.ClearDateTime);
        }

        // Only the requested page of rows comes back. totalItems is the count before paging, which
        // is what the pagination model below needs to compute the page count.
        var events = ActionGetEventsForLogFileDetails(logfileConfiguration, numberOfItems, page, out var totalItems,
            out var isDateTimeRegexMatches, out int numberOfUniqueFiles);
        viewModel.NumberOfUniqueFiles = numberOfUniqueFiles;
        viewModel.Events = events;
        viewModel.Pagination = new PaginationViewModel(totalItems, page, numberOfItems);
        viewModel.Pagination.GeneratePages();
        viewModel.IsDateTimeRegexMatches = isDateTimeRegexMatches;
        return viewModel;
    }

    /// <summary>
    /// Get details for specific resource as /{baseAgentPath}/logfile/GetDetails?name=test-contentfile-OK&numberOfItems=20&page=1&applicationName=&categoryName=default
    /// </summary> 
    public LogFileEventsDetailsViewModel GetDetails_LogFileEvent(LogFileEvent lfe, string applicationName, string categoryName, int numberOfItems, int page)
    {
        // The clear time is read once. GetLogFiles reads it again itself, so file selection and
        // line evaluation use the same cutoff.
        var clearDateTime = GetClearDateTime(lfe);
        var files = GetLogFiles(lfe);

        // IsDateMatch is fixed to true because this pairing path always extracts dates from both
        // start and end lines.
        var viewModel = new LogFileEventsDetailsViewModel
        {
            Name = lfe.Name,
            Description = lfe.Description ?? string.Empty,
            Sort = Order.DESC,
            ErrorTimeSpan = TimeSpan.Parse(lfe.ErrorTimeSpan).ToReadableString(),
            WarningTimeSpan = TimeSpan.Parse(lfe.WarningTimeSpan).ToReadableString(),
            ApplicationName = applicationName,
            CategoryName = categoryName,
            IncludeChildFolders = lfe.IncludeChildFolder ? "Yes" : "No",
            RootPath = lfe.Folder,
            IsDateMatch = true,
            UseAgentTimeZoneStart = lfe.StartMatch.UseAgentTimeZone,
            UseAgentTimeZoneEnd = lfe.EndMatch.UseAgentTimeZone
        };

        // The clear time is shown only when configured. Here it is the UTC-labelled value used for
        // matching, not a separately parsed display value.
        if (clearDateTime != DateTime.MinValue)
        {
            viewModel.ClearDateTime = clearDateTime;
        }

        var timeOption = "not set";
        if (lfe.IncludeFileByTime.HasValue)
        {
            var timeConfig = TimeOptions.GetTimeOptions.FirstOrDefault(t => t.Key == (int)lfe.IncludeFileByTime.Value);
            if (timeConfig.Value != null)
            {
                timeOption = timeConfig.Value;
            }
        }

        viewModel.TimeOption = timeOption;

        var events = new List<LogFileEventsDetailsRowViewModel>();
        // Holds open start matches keyed by the extracted value. An entry leaves when its end line
        // is graded, when a second start with the same value arrives, or when the start line hits
        // the start error pattern.
        var startMatchs = new Dictionary<string, ValueDateLocationEventDetails>();
        // Keeps the last start seen for each value and is never emptied. End lines that hit the
        // error pattern can therefore still show where their start was after it left the open set.
        var removedStartMatchs = new Dictionary<string, ValueDateLocationEventDetails>();
        LogFileEventsDetailsRowViewModel? row = null;

        if (files != null)
        {
            // The file count covers every selected file, including files in which no line matches.
            viewModel.NumberOfUniqueFiles = files.Count;
        }

        // Files are read oldest created first, and both dictionaries persist across files. A start
        // in an older file can therefore pair with an end in a newer one.
        foreach (var fi in files.OrderBy(lf => lf.CreationTime))
        {
            // The share flags let the file be read while another process keeps writing to it,
            // renames it or deletes it.
            using var fileStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            using StreamReader reader = new(fileStream, System.Text.Encoding.UTF8, true, 1024);
            string line;
            int lineCount = 0;

            // ReadLine returns null at the end of the stream. The null-forgiving operator only
            // quiets the nullability warning, and the loop test still sees the null.
            while ((line = reader.ReadLine()!) != null)
            {
                lineCount++;

                // The start pattern is tested first. A line matching both the start and end
                // patterns is handled only as a start because the end test is an else branch.
                if (Regex.IsMatch(line, lfe.StartMatch.LineContains))
                {
                    row = new LogFileEventsDetailsRowViewModel();

                    // When the date pattern fails to match, the Match object is unsuccessful and
                    // its Value is an empty string.
                    var dateTimeMatch = Regex.Match(line, lfe.StartMatch.MatchDate);
                    DateTimeOffset dateTime;
                    if (!string.IsNullOrWhiteSpace(lfe.StartMatch.MatchDateGroups))
                    {
                        // With date groups configured, GetDateFromGroups returns MinValue when
                        // none of the listed groups captured. That becomes an error row at this
                        // line's position, and no value is extracted for it.
                        dateTime = GetDateFromGroups(lfe.StartMatch, dateTimeMatch);

                        if (dateTime == DateTimeOffset.MinValue)
                        {
                            row.StatusCode = ResourceStatusCodeDto.Error;
                            row.ErrorDescription = "Date part not found";
                            row.ErrorText = $"There is a problem to get the start date to use for the match evaluation. Line: {lineCount} in file: '{fi.Name}'";
                            row.StartMatchLineNumber = lineCount.ToString();
                            row.StartMatchFilename = fi.Name;
                            row.StartMatchLine = line;
                            row.StartMatchFullFilePath = fi.FullName;
                            row.CreationDateTime = fi.CreationTimeUtc;
                            row.ModifiedDateTime = fi.LastWriteTimeUtc;
                            // The continue skips the rest of the start handling, so this line
                            // opens no pending start entry.
                            viewModel.Events.Add(row);
                            continue;
                        }
                    }
                    else
                    {
                        // Without date groups the whole date match is parsed with the current
                        // culture. An unmatched date gives an empty string, and the resulting
                        // FormatException is not caught in this method.
                        dateTime = DateTimeOffset.Parse(dateTimeMatch.Value);
                    }

                    // With no clear time the cutoff stays at MinValue, so every parsed date passes
                    // the strict comparison below.
                    DateTimeOffset originDateTimeUsedForMatch = DateTimeOffset.MinValue;
                    if (clearDateTime > DateTime.MinValue)
                    {
                        // clearDateTime carries Kind Utc, so the offset becomes zero and the
                        // comparison below is between absolute instants whatever offset the line's
                        // date has.
                        originDateTimeUsedForMatch = new DateTimeOffset(clearDateTime);
                    }

                    // The comparison is strict. A start dated exactly at the clear time is
                    // ignored, just like earlier ones.
                    if (dateTime > originDateTimeUsedForMatch)
                    {
                        // If the value pattern does not match, its Value is empty. All such start
                        // lines then share the empty string as their key.
                        var valvalue = Regex.Match(line, lfe.StartMatch.MatchValue);
                        string value;
                        if (!string.IsNullOrWhiteSpace(lfe.StartMatch.MatchValueGroups))
                        {
                            // With value groups configured, the code falls back to the whole match
                            // text when none of the listed groups captured, because
                            // GetValueFromGroups returns null in that case.
                            value = GetValueFromGroups(lfe.StartMatch, valvalue) ?? valvalue.Value;
                        }
                        else
                        {
                            value = valvalue.Value;
                        }

                        // The row shows the trimmed value, but the dictionaries are keyed by the
                        // untrimmed text, so "A " and "A" are tracked as different values.
                        row.Value = value.Trim();

                        if (startMatchs.ContainsKey(value))
                        {
                            row.StatusCode = ResourceStatusCodeDto.Error;
                            row.ErrorDescription = "No 'End Match' value found";
                            row.ErrorText = $"Start match value: '{value}' on line: {lineCount} in file: '{fi.Name}' has no ending match";
                            row.StartMatchLineNumber = startMatchs[value].LineNumber.ToString();
                            row.StartMatchFilename = startMatchs[value].Filename;
                            row.StartMatchFullFilePath = startMatchs[value].Details.StartMatchFullFilePath;
                            row.StartMatchLine = startMatchs[value].Line;
                            row.DateTime = startMatchs[value].DateTime;
                            row.CreationDateTime = startMatchs[value].CreationDateTime;
                            row.ModifiedDateTime = startMatchs[value].ModifiedDateTime;
                            viewModel.Events.Add(row);
                            startMatchs.Remove(value);
                        }
                        else
                        {
                            // The entry keeps the start's date, file position, trimmed line and
                            // file times. Details carries the full path so later rows can point
                            // back to the start file.
                            var evd = new ValueDateLocationEventDetails
                            {
                                DateTime = dateTime,
                                Filename = fi.Name,
                                LineNumber = lineCount,
                                Line = line.Trim(),
                                CreationDateTime = fi.CreationTimeUtc,
                                ModifiedDateTime = fi.LastWriteTimeUtc,
                                Details = new LogFileEventsDetailsRowViewModel
                                {
                                    StartMatchFullFilePath = fi.FullName,
                                    EndMatchFullFilePath = fi.FullName
                                }
                            };
                            // Add cannot collide here because the ContainsKey test above has just
                            // ruled out an existing key.
                            startMatchs.Add(value, evd);
                            // knows duplicates, but uses the last occurrence
                            if (removedStartMatchs.ContainsKey(value))
                            {
                                removedStartMatchs[value] = evd;
                            }
                            else
                            {
                                removedStartMatchs.Add(value, evd);
                            }

                            // The start error pattern is checked only for a newly stored start. A
                            // hit reports it right away and closes it in the open set, while the
                            // copy in removedStartMatchs remains for later end-line errors.
                            if (!string.IsNullOrWhiteSpace(lfe.StartMatch.ErrorIfOnLine))
                            {
                                var startmatchError = Regex.Match(line, lfe.StartMatch.ErrorIfOnLine);
                                if (startmatchError.Success)
                                {
                                    row.StatusCode = ResourceStatusCodeDto.Error;
                                    row.ErrorDescription = $"Invalid value in Start Match";
                                    row.ErrorText =
                                        $"Found '{startmatchError.Value}' in the starting match: '{value}', it is not allowed, line: {lineCount} in file: '{fi.Name}'";
                                    row.StartMatchLineNumber = startMatchs[value].LineNumber.ToString();
                                    row.StartMatchFilename = startMatchs[value].Filename;
                                    row.StartMatchLine = startMatchs[value].Line;
                                    row.DateTime = startMatchs[value].DateTime;
                                    row.StartMatchFullFilePath = startMatchs[value].Details.StartMatchFullFilePath;
                                    row.CreationDateTime = startMatchs[value].CreationDateTime;
                                    row.ModifiedDateTime = startMatchs[value].ModifiedDateTime;
                                    viewModel.Events.Add(row);
                                    startMatchs.Remove(value);
                                }
                            }
                        }
                    }
                }
                else if (Regex.IsMatch(line, lfe.EndMatch.LineContains))
                {
                    // End lines get a fresh row. Start-side state is reached only through the
                    // value key, never through the previous row.
                    row = new LogFileEventsDetailsRowViewModel();

                    var endmatch = Regex.Match(line, lfe.EndMatch.MatchDate);
                    DateTimeOffset dt = DateTimeOffset.MinValue;
                    if (!string.IsNullOrWhiteSpace(lfe.EndMatch.MatchDateGroups))
                    {
                        dt = GetDateFromGroups(lfe.EndMatch, endmatch);

                        // The end-side error row records local file times, while the start-side
                        // error rows use UTC file times.
                        if (dt == DateTimeOffset.MinValue)
                        {
                            row.StatusCode = ResourceStatusCodeDto.Error;
                            row.ErrorDescription = "Date part not found";
                            row.ErrorText = $"There is a problem to get the end date to use for the match evaluation. Line: {lineCount} in file: '{fi.Name}'";
                            row.EndMatchFilename = fi.Name;
                            row.EndMatchLineNumber = lineCount;
                            row.EndMatchLine = line;
                            row.EndMatchFullFilePath = fi.FullName;
                            row.CreationDateTime = fi.CreationTime;
                            row.ModifiedDateTime = fi.LastWriteTime;
                            viewModel.Events.Add(row);
                            continue;
                        }
                    }
                    else
                    {
                        // As on the start side, an unmatched end date leaves an empty string, and
                        // DateTimeOffset.Parse throws on it.
                        dt = DateTimeOffset.Parse(endmatch.Value);
                    }

                    DateTimeOffset originDateTimeUsedForMatch = DateTimeOffset.MinValue;
                    if (clearDateTime > DateTime.MinValue)
                    {
                        originDateTimeUsedForMatch = new DateTimeOffset(clearDateTime);
                    }

                    // End lines dated at or before the clear time are ignored entirely and close
                    // no open start.
                    if (dt > originDateTimeUsedForMatch)
                    {
                        // The end value is extracted with the end pattern's own regex and groups.
                        // Only an identical string links an end to a start.
                        var valvalue = Regex.Match(line, lfe.EndMatch.MatchValue);
                        string value;
                        if (!string.IsNullOrWhiteSpace(lfe.EndMatch.MatchValueGroups))
                        {
                            value = GetValueFromGroups(lfe.EndMatch, valvalue);
                        }
                        else
                        {
                            value = valvalue.Value;
                        }

                        row.Value = value.Trim();


                        // The end error pattern is checked before any threshold grading and takes
                        // priority over it.
                        if (!string.IsNullOrWhiteSpace(lfe.EndMatch.ErrorIfOnLine))
                        {
                            var errorOnLine = Regex.Match(line, lfe.EndMatch.ErrorIfOnLine);
                            if (errorOnLine.Success)
                            {
                                row.StatusCode = ResourceStatusCodeDto.Error;
                                row.ErrorDescription = $"Line {lineCount} contains the value '{errorOnLine.Value}' that is not allowed according to the current monitoring settings. The Match value of End Match is '{value}'. File: '{fi.Name}'";

                                // Get the start match evd if it exists
                                ValueDateLocationEventDetails? evd = null;

                                // A still-open start is preferred; otherwise the last start ever
                                // seen for the value is used. If neither dictionary knows the
                                // value, no row is added and the end line is dropped.
                                if (startMatchs.ContainsKey(value))
                                {
                                    evd = startMatchs[value];
                                }
                                else if (removedStartMatchs.ContainsKey(value))
                                {
                                    evd = removedStartMatchs[value];
                                }

                                if (evd != null)
                                {
                                    row.StartMatchFilename = evd.Filename;
                                    row.StartMatchFullFilePath = evd.Details.StartMatchFullFilePath;
                                    row.StartMatchLineNumber = evd.LineNumber.ToString();
                                    row.StartMatchLine = evd.Line;
                                    row.DateTime = evd.DateTime;
                                    row.EndMatchFilename = fi.Name;
                                    row.EndMatchLineNumber = lineCount;
                                    row.EndMatchLine = line;
                                    row.EndMatchFullFilePath = fi.FullName;
                                    row.ErrorDescription = "Invalid value in End Match";
                                    row.ErrorText =
                                        $"Found '{errorOnLine.Value}' in the ending match: '{value}', it is not allowed, line: {lineCount} in file: '{fi.Name}'";
                                    // The duration is the end date minus the start date. For
                                    // example, a start at 10:00:00 and an end at 10:07:30 give
                                    // 00:07:30 before formatting.
                                    row.Duration = dt.Subtract(evd.DateTime).Floor().ToReadableString(
                                        1, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits);
                                    row.DurationFull = dt.Subtract(evd.DateTime).ToReadableString();
                                    row.CreationDateTime = fi.CreationTime;
                                    row.ModifiedDateTime = fi.LastWriteTime;
                                    viewModel.Events.Add(row);
                                    // Remove is harmless when the entry came from
                                    // removedStartMatchs and is no longer open; it just returns
                                    // false.
                                    startMatchs.Remove(value);
                                }

                                // Clearing the row and continuing skips the threshold checks, so
                                // an error-pattern end is reported only once.
                                row = null;
                                continue;
                            }
                        }

                        // Grading applies only when a matching start is still open. Otherwise a
                        // clean end line produces nothing.
                        if (startMatchs.ContainsKey(value))
                        {
                            // Error is tested before warning with strict comparisons. With error
                            // 00:10:00, warning 00:05:00 and a start at 10:00, an end at 10:12 is
                            // an error and one at 10:07 is a warning. An end at exactly 10:10 is a
                            // warning, and one at 10:04 is closed with no row.
                            if (startMatchs[value].DateTime.Add(TimeSpan.Parse(lfe.ErrorTimeSpan)) < dt)
                            {
                                row.StatusCode = ResourceStatusCodeDto.Error;
                                row.ErrorDescription = $"Error threshold exceeded";
                                row.ErrorText =
                                    $"The 'End match value': '{value}' on line {lineCount} in file: '{fi.Name}' exceeds the allowed error threshold. Start Match found on Line: {startMatchs[value].LineNumber} in file: '{startMatchs[value].Filename}'";
                                row.IsLate = true;
                                row.StartMatchFilename = startMatchs[value].Filename;
                                row.StartMatchFullFilePath = startMatchs[value].Details.StartMatchFullFilePath;
                                row.StartMatchLineNumber = startMatchs[value].LineNumber.ToString();
                                row.StartMatchLine = startMatchs[value].Line;
                                row.DateTime = startMatchs[value].DateTime;
                                row.EndMatchFilename = fi.Name;
                                row.EndMatchLineNumber = lineCount;
                                row.EndMatchLine = line;
                                row.EndMatchFullFilePath = fi.FullName;
                                row.Duration = dt.Subtract(startMatchs[value].DateTime).Floor().ToReadableString(
                                    1, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits);
                                row.DurationFull = dt.Subtract(startMatchs[value].DateTime).ToReadableString();
                                row.ModifiedDateTime = fi.LastWriteTime;
                                row.CreationDateTime = fi.CreationTime;
                                // Overtime is the elapsed time minus the exceeded threshold. An
                                // end at 10:12 against an error threshold of 00:10:00 gives
                                // 00:02:00.
                                var overTimeDiff =
                                    (dt - startMatchs[value].DateTime).Subtract(TimeSpan.Parse(lfe.ErrorTimeSpan));
                                row.OverTime = overTimeDiff.Floor().ToReadableString(
                                    1, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits);
                                row.OverTimeFull = overTimeDiff.ToReadableString();
                                viewModel.Events.Add(row);
                                startMatchs.Remove(value);
                                row = null;
                            }
                            else if (startMatchs[value].DateTime.Add(TimeSpan.Parse(lfe.WarningTimeSpan)) < dt)
                            {
                                row.StatusCode = ResourceStatusCodeDto.Warning;
                                row.ErrorDescription = "Warning threshold exceeded";
                                row.ErrorText =
                                    $"The 'End match value': '{value}' on line {lineCount} in file: '{fi.Name}' exceeds the allowed Warning threshold. Start Match found on Line: {startMatchs[value].LineNumber} in file: '{startMatchs[value].Filename}'";
                                row.IsLate = true;
                                row.StartMatchFilename = startMatchs[value].Filename;
                                row.StartMatchFullFilePath = startMatchs[value].Details.StartMatchFullFilePath;
                                row.StartMatchLineNumber = startMatchs[value].LineNumber.ToString();
                                row.StartMatchLine = startMatchs[value].Line;
                                row.DateTime = startMatchs[value].DateTime;
                                row.EndMatchFilename = fi.Name;
                                row.EndMatchLineNumber = lineCount;
                                row.EndMatchLine = line;
                                row.EndMatchFullFilePath = fi.FullName;
                                row.Duration = dt.Subtract(startMatchs[value].DateTime).Floor().ToReadableString(
                                    1, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits);
                                row.DurationFull = dt.Subtract(startMatchs[value].DateTime).ToReadableString();
                                row.CreationDateTime = fi.CreationTime;
                                row.ModifiedDateTime = fi.LastWriteTime;
                                // The warning overtime uses the warning threshold. An end at 10:07
                                // against 00:05:00 gives 00:02:00.
                                var overTimeDiff =
                                    (dt - startMatchs[value].DateTime).Subtract(TimeSpan.Parse(lfe.WarningTimeSpan));
                                row.OverTime = overTimeDiff.Floor().ToReadableString(
                                    1, Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits);
                                row.OverTimeFull = overTimeDiff.ToReadableString();
                                viewModel.Events.Add(row);
                                startMatchs.Remove(value);
                                row = null;
                            }
                            else
                            {
                                // A pair that finishes within both thresholds is closed silently
                                // and leaves no row.
                                startMatchs.Remove(value);
                            }
                        }
                    }
                }
            }
        }

        // Starts still open after every file has been read are judged against the current clock
        // instead of an end date.
        if (startMatchs.Count > 0)
        {
            // The clock is read once, so every leftover start is compared against the same
            // instant.
            var dtnow = DateTimeOffset.Now;
            foreach (var item in startMatchs)
            {
                // With error 00:10:00 and warning 00:05:00, a start at 10:00 is an error when now
                // is 10:15 and a warning at 10:07. At 10:03 it produces no row and stays
                // unreported.
                if (item.Value.DateTime.Add(TimeSpan.Parse(lfe.ErrorTimeSpan)) < dtnow)
                {
                    row = new LogFileEventsDetailsRowViewModel
                    {
                        StatusCode = ResourceStatusCodeDto.Error,
                        ErrorDescription = "End Match value not found",
                        ErrorText =
                            $"The expected 'End match value' has not been detected and it also exceeds the current time-based Error threshold. Start Match Value: '{item.Key}', Line start: {item.Value.LineNumber} in file: '{item.Value.Filename}'",
                        Value = item.Key,
                        StartMatchLineNumber = item.Value.LineNumber.ToString(),
                        StartMatchFilename = item.Value.Filename,
                        StartMatchFullFilePath = item.Value.Details.StartMatchFullFilePath,
                        StartMatchLine = item.Value.Line.Trim(),
                        DateTime = item.Value.DateTime,
                        Duration = dtnow.Subtract(item.Value.DateTime).Floor().ToReadableString(1,
                            Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits),
                        DurationFull = dtnow.Subtract(item.Value.DateTime).ToReadableString(),
                        CreationDateTime = item.Value.CreationDateTime,
                        ModifiedDateTime = item.Value.ModifiedDateTime,
                        IsLate = true
                    };
                    viewModel.Events.Add(row);
                }
                else if (item.Value.DateTime.Add(TimeSpan.Parse(lfe.WarningTimeSpan)) < dtnow)
                {
                    // The warning row for a leftover start trims its key and has no full file
                    // path, unlike the error row above.
                    row = new LogFileEventsDetailsRowViewModel
                    {
                        StatusCode = ResourceStatusCodeDto.Warning,
                        ErrorDescription = "End Match value not found",
                        ErrorText =
                            $"The expected 'End match value' has not been detected and it also exceeds the current time-based Warning threshold. Start Match Value: '{item.Key}', Line start: {item.Value.LineNumber} in file: '{item.Value.Filename}'",
                        Value = item.Key?.Trim(),
                        StartMatchLineNumber = item.Value.LineNumber.ToString(),
                        StartMatchFilename = item.Value.Filename,
                        StartMatchLine = item.Value.Line,
                        DateTime = item.Value.DateTime,
                        IsLate = true,
                        Duration = dtnow.Subtract(item.Value.DateTime).Floor().ToReadableString(1,
                            Gallerel.Libraries.Common.Generic.TimeSpans.DisplayFormat.TwoDigits),
                        DurationFull = dtnow.Subtract(item.Value.DateTime).ToReadableString(),
                        CreationDateTime = item.Value.CreationDateTime,
                        ModifiedDateTime = item.Value.ModifiedDateTime
                    };
                    viewModel.Events.Add(row);
                }
            }
        }

        // Pagination after getting all events
        var totalItems = viewModel.Events.Count;
        // The total is taken before paging, so the pagination covers every row found, not just the
        // current page.
        viewModel.Pagination = new PaginationViewModel(totalItems, page, numberOfItems);
        viewModel.Pagination.GeneratePages();

        // Rows are ordered by highest status code first, then oldest date, then value. Page 2 with
        // 20 items takes rows 21 to 40, and a page of 0 or less gives a negative skip, which Skip
        // treats as zero.
        viewModel.Events = [.. viewModel.Events
            .OrderByDescending(e => e.StatusCode)
            .ThenBy(f => f.DateTime).ThenBy(e => e.Value)
            .Skip(numberOfItems * (page - 1)).Take(numberOfItems)];

        // The pairing path always extracts dates, so the flag is set without checking any match.
        viewModel.IsDateTimeRegexMatches = true;
        int i = 0;
        // Index numbers the rows on the returned page starting at 0, not their position across all
        // pages.
        viewModel.Events.ForEach(e => e.Index = i++);

        return viewModel;
    }

    /// <summary>
    /// Returns the a legacy DateTime for the Clear Date and Time based on the text supplied
    /// </summary>
    public DateTime GetClearDateTime(LogFileBase logFileBase)
    {
        // MinValue is the sentinel that every caller here tests to mean no clear time is
        // configured.
        if (string.IsNullOrEmpty(logFileBase.ClearDateTime))
        {
            return DateTime.MinValue;
        }

        if (!string.IsNullOrWhiteSpace(logFileBase.ClearDateTime))
        {
            // DateTimeOffset.Parse honours an offset in the text, but .DateTime keeps only the
            // wall-clock part, which is then labelled UTC. Text with 10:00 at offset +02:00
            // becomes 10:00 UTC, not 08:00 UTC. Malformed text throws a FormatException.
            return DateTime.SpecifyKind(DateTimeOffset.Parse(logFileBase.ClearDateTime).DateTime, DateTimeKind.Utc);
        }

        // This return is reached only by text that is non-empty but contains only whitespace.
        return DateTime.MinValue;
    }

    /// <summary>
    /// Gets the associated date from the matched regular expression groups
    /// </summary>
    private static DateTimeOffset GetDateFromGroups(RegexMatch regExMatch, Match dateTimeMatch)
    {
        // MinValue is returned when none of the listed groups captured, and callers test for
        // exactly that value.
        DateTimeOffset dt1 = DateTimeOffset.MinValue;

        // MatchDateGroups is a comma-separated list of group numbers or names, and the first group
        // that captured wins. Entries are not trimmed, so "1, 2" looks up " 2" as a group name.
        foreach (var matchDateGroup in regExMatch.MatchDateGroups.Split(','))
        {
            string? date = null;
            // An entry starting with a digit is treated as a group number, and int.Parse throws on
            // entries like "1a". A number beyond the group count returns an unsuccessful group, so
            // that entry is skipped.
            if (Regex.IsMatch(matchDateGroup, @"^[0-9]{1}"))
            {
                if (dateTimeMatch.Groups[int.Parse(matchDateGroup)].Success)
                {
                    date = dateTimeMatch.Groups[int.Parse(matchDateGroup)].Value;
                }
            }
            else
            {
                if (dateTimeMatch.Groups[matchDateGroup].Success)
                {
                    date = dateTimeMatch.Groups[matchDateGroup].Value;
                }
            }

            if (date != null)
            {
                if (string.IsNullOrEmpty(regExMatch.DateTimeFormat))
                {
                    // Without a format the text is parsed flexibly with the invariant culture. If
                    // the text has no offset, it is taken as agent-local time when
                    // UseAgentTimeZone is set and as UTC otherwise, so "10:00" becomes 10:00+00:00
                    // in the second case.
                    dt1 = DateTimeOffset.Parse(date, System.Globalization.CultureInfo.InvariantCulture,
                        regExMatch.UseAgentTimeZone
                            ? System.Globalization.DateTimeStyles.None
                            : System.Globalization.DateTimeStyles.AssumeUniversal);
                    break;
                }

                // ParseExact uses the current culture because the provider is null. Text that does
                // not fit the format throws, and nothing here catches it.
                dt1 = DateTimeOffset.ParseExact(date, regExMatch.DateTimeFormat, null,
                    regExMatch.UseAgentTimeZone
                        ? System.Globalization.DateTimeStyles.None
                        : System.Globalization.DateTimeStyles.AssumeUniversal);
                break;
            }
        }

        return dt1;

    }

    /// <summary>
    /// Gets the value from the matched regular expression groups
    /// </summary>
    private static string GetValueFromGroups(RegexMatch regExMatch, Match valueMatch)
    {
        // The method returns null when no listed group captured; null! only silences the
        // nullability check. The start side falls back to the whole match in that case.
        string value = null!;

        foreach (var matchValueGroup in regExMatch.MatchValueGroups.Split(','))
        {
            // A numeric entry whose group failed moves on to the next entry without also being
            // tried as a group name.
            if (Regex.IsMatch(matchValueGroup, @"^[0-9]{1}"))
            {
                if (!valueMatch.Groups[int.Parse(matchValueGroup)].Success)
                {
                    continue;
                }

                value = valueMatch.Groups[int.Parse(matchValueGroup)].Value;
                break;
            }

            if (!valueMatch.Groups[matchValueGroup].Success)
            {
                continue;
            }

            value = valueMatch.Groups[matchValueGroup].Value;
            break;
        }

        return value;
    }

    /// <summary>
    /// Gets the log files for a given log file configuration
    /// </summary>
    private List<FileInfo> GetLogFiles(LogFileBase lfe)
    {
        // The clear time is parsed here and passed down, so every folder visited below uses the
        // same cutoff.
        var clearDateTimeUtc = GetClearDateTime(lfe);

        var now = DateTime.UtcNow;
        // The span defaults to one day when IncludeFileTimeSpan is missing or unparsable. This
        // differs from ParseTimeSpan, which gives zero and also accepts milliseconds.
        var fileTimeSpan = TimeSpan.FromDays(1);

        if (TimeSpan.TryParse(lfe.IncludeFileTimeSpan, out var parsedTimeSpan))
        {
            fileTimeSpan = parsedTimeSpan;
        }

        logger.LogDebug("Getting log files for resource '{ResourceName}'. Folder: '{Folder}', Filter: '{Filter}', ClearDateTime: {ClearDateTime}, IncludeChildFolders: {IncludeChildFolders}",
            lfe.Name, lfe.Folder, lfe.Filter, clearDateTimeUtc == DateTime.MinValue ? "Not set" : clearDateTimeUtc.ToString("o"), lfe.IncludeChildFolder);

        // GetFiles lists only the top level of the root folder. Child folders are added separately
        // below.
        var fileList = GetFiles(lfe, clearDateTimeUtc, now, fileTimeSpan);

        if (lfe.IncludeChildFolder)
        {
            // Only direct child folders are visited, so grandchildren are never scanned.
            // GetDirectories throws if the folder is missing, and nothing here catches it.
            var childFolders = Directory.GetDirectories(lfe.Folder);

            // Check for regular expression
            var filteredChildFolders = childFolders.Where(dir => string.IsNullOrEmpty(lfe.ChildFolderRegexFilter) || Regex.IsMatch(dir, lfe.ChildFolderRegexFilter, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace));

            // The child-folder regex here ignores case and pattern whitespace and is tested
            // against each child's full path. This differs from the case-sensitive test in
            // GetFilesToParse.
            foreach (var child in filteredChildFolders)
            {
                // The temporary config copies only the folder, filter and time mode, while the
                // clear time and span arrive as arguments. LastCreated and LastModified therefore
                // keep one newest file per folder, so the combined list can hold one file per
                // folder.
                fileList.AddRange(GetFiles(new LogFileBase
                {
                    Folder = child,
                    Filter = lfe.Filter,
                    IncludeFileByTime = lfe.IncludeFileByTime
                }, clearDateTimeUtc, now, fileTimeSpan));
            }
        }

        // Root files come first, followed by each child folder's files in the order GetDirectories
        // returned them.
        return fileList;
    }

    /// <summary>
    /// Get Log File details for the specified Log File configuration
    /// </summary>
    public ShowLogFilesViewModel GetLogFiles(LogFileBase logfileConfiguration, string applicationName, string categoryName, string resourceName, int numberOfItems, int page, bool isDateMatch)
    {
        // A null configuration is reported using the requested resource name, because the
        // configuration itself cannot supply one.
        if (logfileConfiguration == null)
        {
            throw new InvalidOperationException("There are no Log File configurations, and/or, there was not a match for the specified configuration name: " + resourceName);
        }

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

        var timeOption = "not set";
        if (logfileConfiguration.IncludeFileByTime.HasValue)
        {
            var timeConfig = TimeOptions.GetTimeOptions.FirstOrDefault(t => t.Key == (int)logfileConfiguration.IncludeFileByTime.Value);
            if (timeConfig.Value != null)
            {
                timeOption = timeConfig.Value;
            }
        }

        viewModel.TimeOption = timeOption;

        if (!string.IsNullOrWhiteSpace(logfileConfiguration.ClearDateTime))
        {
            // This value is parsed only for display. File selection uses the UTC-labelled value
            // from GetClearDateTime.
            viewModel.ClearDateTime = DateTime.Parse(logfileConfiguration.ClearDateTime);
        }

        var logfiles = GetLogFiles(logfileConfiguration);

        // Files are listed newest modified first, and this order carries into the paged slice
        // below.
        foreach (var item in logfiles.OrderByDescending(f => f.LastWriteTimeUtc))
        {
            // GetFiles already applied the same name check with the same filter, so this repeats
            // it.
            if (IsFileNameMatch(item.Name, logfileConfiguration.Filter))
            {
                viewModel.Files.Add(new ShowLogFilesRowViewModel
                {
                    Name = item.Name,
                    FullPath = item.FullName,
                    CreationDateTime = item.CreationTimeUtc,
                    ModifiedDateTime = item.LastWriteTimeUtc,
                    Size = ((double)item.Length).ConvertByteSizeToString()
                });
            }
        }

        // The total counts every selected file before paging, which the pagination model needs.
        var totalNumberOfItemsAvailable = logfiles.Count;

        // Page 1 takes the first numberOfItems files, and each later page skips that many files
        // per earlier page.
        viewModel.Files = [.. viewModel.Files.Skip(numberOfItems * (page - 1)).Take(numberOfItems)];
        viewModel.Pagination = new PaginationViewModel(totalNumberOfItemsAvailable, page, numberOfItems);
        viewModel.Pagination.GeneratePages();

        return viewModel;
    }

    /// <summary>
    /// Get the content for a specific file - if it exists in the directory
    /// </summary>
    public Transfer GetFile(LogFileBase logfile, string identifier)
    {
        // The payload is the file's bytes compressed with GZip. The content type marks it as raw
        // binary for download.
        var transfer = new Transfer()
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.ZIP
        };

        // The trailing separator stops the prefix test below from accepting a sibling folder, such
        // as "logs2" when the root is "logs".
        var rootPath = Path.GetFullPath(logfile.Folder);
        if (!Path.EndsInDirectorySeparator(rootPath))
        {
            rootPath += Path.DirectorySeparatorChar;
        }

        // The identifier must contain the configured folder text literally and must resolve, after
        // normalisation, to a path under the root. The ordinal comparison is case-sensitive, and
        // anything else raises FileNotFoundException.
        if (!identifier.Contains(logfile.Folder) || !Path.GetFullPath(identifier).StartsWith(rootPath, StringComparison.Ordinal))
        {
            throw new FileNotFoundException("WRONG PATH!");
        }

        var fileInfo = new FileInfo(identifier);

        transfer.Name = fileInfo.Name;

        using var outStream = new MemoryStream();
        // Disposing the GZipStream writes its final block and also closes outStream.
        // MemoryStream.ToArray still works on a closed stream, which is why it is called after
        // this block.
        using (var gzipStream = new GZipStream(outStream, CompressionMode.Compress))
        {
            // ReadWrite sharing lets a file that another process is still writing be read and sent
            // as it currently stands.
            using var fileStream = new FileStream(identifier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                CopyTo(fileStream, gzipStream);
            }
            finally
            {
                fileStream.Close();
            }

        }

        // The compressed bytes are complete only here, after the GZip block above has been
        // disposed.
        var result = outStream.ToArray();

        transfer.Size = result.Length;
        transfer.Content = result;

        return transfer;
    }

    /// <summary>
    /// Gets the log files for a given log file configuration based on various filters and time spans.
    /// </summary>
    private List<FileInfo> GetFiles(LogFileBase lfe, DateTime clearDateTimeUtc, DateTime now, TimeSpan fileTimeSpan)
    {
        var fileList = new List<FileInfo>();

        // Only the top level of the folder is listed with no search pattern. Name filtering is
        // done by IsFileNameMatch, which supports regex filters as well as wildcards.
        foreach (var fi in new DirectoryInfo(lfe.Folder).GetFiles())
        {
            if (IsFileNameMatch(fi.Name, lfe.Filter))
            {
                // Refresh reloads the cached times and length, so the tests below see the file's
                // current state.
                fi.Refresh();

                // With no clear time the cutoff stays at MinValue, so Created and Modified then
                // keep every file.
                DateTimeOffset originDateTimeUsedForMatch = DateTimeOffset.MinValue;
                if (clearDateTimeUtc > DateTime.MinValue)
                {
                    originDateTimeUsedForMatch = new DateTimeOffset(clearDateTimeUtc);
                }

                // Modified and Created keep files whose UTC times are strictly after the clear
                // time.
                if (lfe.IncludeFileByTime == Models.Settings.LogFileParser.IncludeFileByTime.Modified)
                {
                    if (new DateTimeOffset(fi.LastWriteTimeUtc) > originDateTimeUsedForMatch)
                    {
                        fileList.Add(fi);
                    }
                }
                else if (lfe.IncludeFileByTime == Models.Settings.LogFileParser.IncludeFileByTime.Created)
                {
                    if (new DateTimeOffset(fi.CreationTimeUtc) > originDateTimeUsedForMatch)
                    {
                        fileList.Add(fi);
                    }
                }
                else if (lfe.IncludeFileByTime == IncludeFileByTime.ModifiedTimeSpan)
                {
                    // Here now is UTC, so both sides carry a zero offset. With now at 12:00 and a
                    // span of 02:00:00, files last written after 10:00 UTC are kept.
                    if (new DateTimeOffset(fi.LastWriteTimeUtc) > new DateTimeOffset(now - fileTimeSpan))
                    {
                        fileList.Add(fi);
                    }
                }
                else if (lfe.IncludeFileByTime == IncludeFileByTime.CreatedTimeSpan)
                {
                    if (new DateTimeOffset(fi.CreationTimeUtc) > new DateTimeOffset(now - fileTimeSpan))
                    {
                        fileList.Add(fi);
                    }
                }
                else if (lfe.IncludeFileByTime == IncludeFileByTime.CreatedClearTimeSpan)
                {
                    // With no clear time every file is kept. Otherwise, with a clear time of 12:00
                    // UTC and a one-day span, files created after 12:00 on the previous day are
                    // kept.
                    if (clearDateTimeUtc == DateTime.MinValue || new DateTimeOffset(fi.CreationTimeUtc) > originDateTimeUsedForMatch.Subtract(fileTimeSpan))
                    {
                        fileList.Add(fi);
                    }
                }
                else if (lfe.IncludeFileByTime == null || lfe.IncludeFileByTime == IncludeFileByTime.EvaluateAll || lfe.IncludeFileByTime == IncludeFileByTime.LastCreated || lfe.IncludeFileByTime == IncludeFileByTime.LastModified)
                {
                    // Null, EvaluateAll, LastCreated and LastModified keep every file here, and
                    // the last two are trimmed below. A mode matching none of these branches drops
                    // the file.
                    fileList.Add(fi);
                }
            }
        }

        if (lfe.IncludeFileByTime == IncludeFileByTime.LastCreated || lfe.IncludeFileByTime == IncludeFileByTime.LastModified)
        {
            // Lists with zero or one file are already final. Only a longer list is reduced to its
            // newest entry.
            if (fileList.Count > 1)
            {
                if (lfe.IncludeFileByTime == IncludeFileByTime.LastCreated)
                {
                    // The sort is ascending and stable, so Last takes the newest file. On equal
                    // times it takes whichever of them was listed later.
                    fileList = [.. fileList.OrderBy(lf => lf.CreationTime)];
                }
                else if (lfe.IncludeFileByTime == IncludeFileByTime.LastModified)
                {
                    fileList = [.. fileList.OrderBy(lf => lf.LastWriteTime)];
                }

                var last = fileList.Last();
                fileList.Clear();
                fileList.Add(last);
            }
        }

        return fileList;
    }

    /// <summary>
    /// The filter is tried first as a case-insensitive, unanchored regex, so "error" matches any
    /// name containing "error". Only a pattern that is invalid as a regex, such as "*.log" with its
    /// leading asterisk, falls back to wildcard matching.
    /// </summary>
    private static bool IsFileNameMatch(string name, string? filter)
    {
        if (string.IsNullOrWhiteSpace(filter))
        {
            return true;
        }

        try
        {
            // IgnorePatternWhitespace drops unescaped spaces from the pattern, so the filter "my
            // log" matches "mylog" but not "my log".
            return Regex.IsMatch(name, filter, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
        }
        catch (ArgumentException)
        {
            // Wildcard matching ignores case by default, so "*.log" matches "App.LOG".
            return System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(filter, name);
        }
    }

    /// <summary>
    /// Builds a pagination model with its page list already generated and returns it typed as
    /// object.
    /// </summary>
    private object CreatePaginationObject(long totalItems, int currentPage, int itemsPerPage)
    {
        var obj = new PaginationViewModel(totalItems, currentPage, itemsPerPage);
        obj.GeneratePages();
        return obj;
    }

    /// <summary>
    /// Gets the Rows of the Grid in the Details View (Row data is filled asynchron)
    /// </summary>
    public List<LogFileEventsDetailsRowViewModel> ActionGetEventsForLogFileDetails(LogFile lf, int numberOfItems, int page, out long totalNumberOfItemsAvailable, out bool isDateTimeRegexMatches, out int numberOfUniqueFiles)
    {
        // The flag starts true and is overwritten by every dated matching line. It ends up
        // reflecting only the last such line, or stays true if no line reached the date step.
        isDateTimeRegexMatches = true;
        var clearDateTime = GetClearDateTime(lf);

        List<LogFileEventsDetailsRowViewModel> logFileEventsRowViewModels = [];
        LogFileEventsDetailsRowViewModel? row = null;
        // The same selection is used for the file list and the zip download, including child
        // folders and the time mode.
        var files = GetLogFiles(lf);

        if (files != null)
        {
            // The file count covers every selected file, including those in which no line matches.
            numberOfUniqueFiles = files.Count();
        }
        else
        {
            numberOfUniqueFiles = 0;
        }

        // Files are read newest modified first. This affects only how rows are collected, because
        // they are re-sorted before paging.
        foreach (var logFile in files.OrderByDescending(f => f.LastWriteTime))
        {
            using var fileStream = new FileStream(logFile.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            using StreamReader reader = new(fileStream, System.Text.Encoding.UTF8, true, 1024);

            string line;
            int lineCount = 0;

            while ((line = reader.ReadLine()!) != null)
            {
                lineCount++;

                // The same LineContains match supplies the capture groups that
                // SetLogFileEventsDetailsRowViewModel copies into MatchedValues.
                var contains = Regex.Match(line, lf.Match.LineContains);
                if (contains.Success)
                {
                    row = new LogFileEventsDetailsRowViewModel();

                    // Without date matching, every matching line becomes an error row and the
                    // clear time plays no part.
                    if (!lf.IsDateMatch)
                    {
                        // The message becomes ErrorDescription. ErrorText stays unset because no
                        // separate error text is passed.
                        SetLogFileEventsDetailsRowViewModel(row, logFile, line, lineCount, $"Error found in line #{lineCount} in the Log file '{logFile.Name}' ", contains);
                        logFileEventsRowViewModels.Add(row);
                        continue;
                    }

                    // Convert the DateTime
                    var dateTimeMatch = Regex.Match(line, lf.Match.MatchDate);
                    isDateTimeRegexMatches = dateTimeMatch.Success;

                    DateTimeOffset dateTime;

                    if (!string.IsNullOrWhiteSpace(lf.Match.MatchDateGroups))
                    {
                        dateTime = GetDateFromGroups(lf.Match, dateTimeMatch);
                        // The date is stored before the sentinel check, so an error row for a
                        // missing date group carries MinValue as its date.
                        row.DateTime = dateTime;

                        if (dateTime == DateTimeOffset.MinValue)
                        {
                            SetLogFileEventsDetailsRowViewModel(row, logFile, line, lineCount, $"Found no match date to use for the match evaluation. Line: {lineCount} in file: '{logFile.Name}'", contains, "Found no match date to use for the match evaluation");
                            logFileEventsRowViewModels.Add(row);
                            continue;
                        }
                    }
                    else if (!DateTimeOffset.TryParse(dateTimeMatch.Value, out dateTime))
                    {
                        // TryParse turns an unparsable or missing date into an error row instead
                        // of an exception, unlike the pairing path.
                        SetLogFileEventsDetailsRowViewModel(row, logFile, line, lineCount, $"Found no match date to use for the match evaluation. Line: {lineCount} in file: '{logFile.Name}'", contains, "Found no match date to use for the match evaluation");
                        logFileEventsRowViewModels.Add(row);
                        continue;
                    }

                    DateTimeOffset originDateTimeUsedForMatch = DateTimeOffset.MinValue;
                    if (clearDateTime > DateTime.MinValue)
                    {
                        originDateTimeUsedForMatch = new DateTimeOffset(clearDateTime);
                    }

                    // Compare the dates

                    // -1 The value of this DateTime is earlier in time than the value of the (right) object.
                    // 0 The values of the two instances are equal.
                    // 1 The value of this DateTime is later in time than the value of the (right) object.
                    var difference = new DateTimeComparer(DateTimeComparer.Precision.Milliseconds).Compare(originDateTimeUsedForMatch, dateTime);

                    // A negative result means the cutoff is earlier than the line's date. Only
                    // those lines become rows, and lines at or before the cutoff are skipped.
                    if (difference < 0)
                    {
                        // Is  less than
                        SetLogFileEventsDetailsRowViewModel(row, logFile, line, lineCount, $"Error found in line #{lineCount} in the Log file '{logFile.Name}' ", contains);
                        logFileEventsRowViewModels.Add(row);
                    }
                }

            }


        }

        // Get totalNumberOfItemsAvailable
        totalNumberOfItemsAvailable = logFileEventsRowViewModels.Count;


        // Rows are ordered by highest status first, then newest date, then value. The pairing path
        // sorts dates oldest first instead.
        logFileEventsRowViewModels = [.. logFileEventsRowViewModels.OrderByDescending(e => e.StatusCode).ThenByDescending(f => f.DateTime).ThenBy(e => e.Value)];

        // This counter numbers rows within the returned page starting at 0. Despite its name it is
        // never used to skip rows.
        int skip = 0;
        if (page > 1)
        {
            // For page 1 or lower nothing is skipped. Page 3 with 20 items skips 40 rows.
            logFileEventsRowViewModels = [.. logFileEventsRowViewModels.Skip((page - 1) * numberOfItems)];
        }

        List<LogFileEventsDetailsRowViewModel> logFileEventsDetailsRowViewModels = [];
        // Take returns fewer rows than requested on the last page and none when the skip has
        // passed the end.
        foreach (var item in logFileEventsRowViewModels.Take(numberOfItems))
        {
            item.Index = skip++;
            logFileEventsDetailsRowViewModels.Add(item);
        }

        return logFileEventsDetailsRowViewModels;
    }

    /// <summary>
    /// Every row built here is marked as an error. logtext goes to ErrorDescription, and ErrorText
    /// is replaced only when a non-empty value is passed. With LineContains "ERROR (\w+)" on "ERROR
    /// Timeout x", MatchedValues holds group 1 "Timeout" and Value becomes "Timeout".
    /// </summary>
    private static void SetLogFileEventsDetailsRowViewModel(LogFileEventsDetailsRowViewModel resource, FileInfo logFile, string line,
        int lineNumber,
        string logtext, Match match,
        string ErrorText = null)
    {
        if (!string.IsNullOrEmpty(ErrorText))
        {
            resource.ErrorText = ErrorText;
        }

        resource.StatusCode = ResourceStatusCodeDto.Error;
        resource.ErrorDescription = logtext;
        resource.StartMatchLineNumber = lineNumber.ToString();
        resource.StartMatchFilename = logFile.Name;
        resource.StartMatchFullFilePath = logFile.FullName;
        resource.StartMatchLine = line.Trim();
        resource.CreationDateTime = logFile.CreationTimeUtc;
        resource.ModifiedDateTime = logFile.LastWriteTimeUtc;

        if (match != null)
        {
            resource.MatchedValues = [];
            // Group 0, the whole match, is skipped. Named groups are included under their group
            // numbers.
            for (int i = 1; i < match.Groups.Count; i++)
            {
                resource.MatchedValues.Add(new MatchedValue { GroupNumber = i.ToString(), Value = match.Groups[i].Value.Trim() });
            }

            // The value is the first captured group when the pattern has groups, otherwise the
            // trimmed whole match. For example, "ERROR \w+" on the same line gives "ERROR
            // Timeout".
            resource.Value = resource.MatchedValues.Count() > 0 ? resource.MatchedValues[0].Value?.Trim() : match.Value.Trim();
        }
    }

    /// <summary>
    /// Get All Files (matching the filter etc within the root) and creates a zip byte[]
    /// </summary> 
    public Transfer GetAllFilesAsZip(LogFileBase logfile)
    {
        var transferInfo = new Transfer()
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.ZIP
        };

        // The download selects files exactly as the file list and detail views do, including child
        // folders and the time mode.
        var files = GetLogFiles(logfile);

        // The archive name is a fresh GUID on every call, so repeated downloads never share a
        // name.
        transferInfo.Name = Guid.NewGuid() + ".zip";

        using var outStream = new MemoryStream();
        using (var gzipStream = new GZipStream(outStream, CompressionMode.Compress))
        {
            // The selected files are first packed into a Zip archive in memory. That archive is
            // then compressed again with GZip, so the payload is a GZip stream wrapping a Zip
            // archive.
            using var zipStream = MessagePackageStream(files);
            try
            {
                CopyTo(zipStream, gzipStream);
            }
            finally
            {
                zipStream.Close();
            }
        }

        // The bytes are read only after the GZip block is disposed, so its trailer is included.
        var result = outStream.ToArray();

        transferInfo.Size = result.Length;
        transferInfo.Content = result;

        return transferInfo;
    }

    /// <summary>
    /// Create a Zip Stream with the supplied Files
    /// </summary>
    private Stream MessagePackageStream(List<FileInfo> fileList)
    {
        // Every file is copied into memory before it is added to the archive, so memory use grows
        // with the total size of the selected files.
        var ms = new MemoryStream();
        var zipOutputStream = new ZipOutputStream(ms);

        foreach (var logfile in fileList)
        {
            // The whole file is read through a ReadWrite share into its own buffer before zipping,
            // so the archive entry reflects the file at that moment.
            var fileInStream = new MemoryStream();
            using (var fileStream = new FileStream(logfile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    CopyTo(fileStream, fileInStream);
                }
                finally
                {
                    fileStream.Close();
                }
            }

            fileInStream.Position = 0;

            // Entries are named by file name only, without the folder path. Files from different
            // child folders therefore appear side by side at the archive root.
            var zipEntry = new ZipEntry(logfile.Name)
            {
                DateTime = logfile.LastWriteTime
            };

            zipOutputStream.PutNextEntry(zipEntry);
            // StreamUtils.Copy copies the buffered file into the current entry using a 4096-byte
            // buffer.
            StreamUtils.Copy(fileInStream, zipOutputStream, new byte[4096]);
            zipOutputStream.CloseEntry();
        }

        zipOutputStream.IsStreamOwner = false; // False stops the Close also Closing the underlying stream.
        zipOutputStream.Close(); // Must finish the ZipOutputStream before using outputMemStream.

        // Rewinding lets the caller read the finished archive from its first byte.
        ms.Position = 0;
        return ms;
    }

    /// <summary>
    /// Copy the src stream to the dest stream
    /// </summary>
    private void CopyTo(Stream src, Stream dest)
    {
        // The 4096-byte buffer is reused for every read.
        byte[] bytes = new byte[4096];
        int cnt;

        // Read returns 0 only at the end of the stream. Each shorter read is written out by its
        // count, so no stale buffer bytes are copied.
        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
        {
            dest.Write(bytes, 0, cnt);
        }
    }

    public bool IsFileDeleted(string fileName)
    {
        // A missing file returns false. Exceptions from the delete itself, such as access denied,
        // propagate to the caller.
        if (System.IO.File.Exists(fileName))
        {
            System.IO.File.Delete(fileName);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Encode a string to prepare for UrlEncoding (if encodeURI => decodeURI)
    /// </summary>
    public (string resourceName, string applicationName, string categoryName) StandardUrlEncoded(string resourceName, string applicationName, string categoryName)
    {
        // The three parts are decoded independently, and each null or empty part comes back as an
        // empty string.
        resourceName = this.UrlEncodedToString(resourceName);
        applicationName = this.UrlEncodedToString(applicationName);
        categoryName = this.UrlEncodedToString(categoryName);
        return (resourceName, applicationName, categoryName);
    }

    /// <summary>
    /// Converts the from UrlEncode to a string
    /// </summary>
    private string UrlEncodedToString(string encodedString)
    {
        if (!string.IsNullOrEmpty(encodedString))
        {
            // Flurl decodes percent escapes with interpretPlusAsSpace set to false, so a "+" stays
            // a plus sign rather than becoming a space.
            return Flurl.Url.Decode(encodedString, false);
        }
        return string.Empty;
    }
}
