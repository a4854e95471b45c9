/*
 * Collects one result per enabled log-file-event watch on each call and writes it to a channel as
 * a MonitorUnionType. CollectLogFileEventsAsync walks the enabled watches and skips any processed
 * within the configured interval. For the rest it calls CollectLogFileEventDataAsync, which lists
 * the files and hands them to CollectCorrelatedEventsAsync to pair start and end lines by an
 * extracted correlation value. The first cycle ends with a single completion message. Every later
 * cycle passes the keys seen to ProcessMissingResourcesAsync, which counts missed cycles and
 * writes deletion messages once a key reaches DELETION_THRESHOLD.
 */
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Helpers;
using Gallerel.Agent.LogFileParser.Models;
using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.LogFileParser.DataPipelines.LogFileEvent.Monitoring
{
	/// <summary>
	/// State lives across calls: the throttle map, the missed-cycle counters and the first-cycle
	/// flag persist for the instance's lifetime, so the same instance must serve every cycle.
	/// </summary>
	public class LogFileEventMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
	{
		private readonly ILogger<LogFileEventMonitorDataCollector> _logger;
		private readonly LfpServiceHelper _serviceHelper;
		/// <summary>
		/// Replaced wholesale by Reload; each cycle reads whatever value it holds when that cycle
		/// starts.
		/// </summary>
		private Gallerel.Agent.LogFileParser.Settings.Monitoring _monitoringConfig;
		/// <summary>
		/// Maps each resource key to its count of consecutive missed cycles.
		/// ProcessMissingResourcesAsync increments keys absent from the cycle's seen bag and
		/// removes a key once its deletion message is written.
		/// </summary>
		private ConcurrentDictionary<ResourceKeyForDeletion, int> _lastSeenResources = new();

		/// <summary>
		/// Number of consecutive collection cycles a LogFileEvent must be missing from before a deletion message is sent.
		/// Guards against false positives from transient enumeration failures (UNC glitch, directory mid-write, etc.).
		/// </summary>
		private const int DELETION_THRESHOLD = 3;

		/// <summary>
		/// Decides what the finally block of CollectLogFileEventsAsync does: the one-off completion
		/// message while false, missing-resource processing afterwards. Reload does not reset it.
		/// </summary>
		private bool _initialCollectionComplete = false;
		/// <summary>
		/// Keyed by watch ConfigurationId; holds the UTC start time of the last cycle whose message
		/// was written for that watch.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessedTime = new();

		public LogFileEventMonitorDataCollector(ILogger<LogFileEventMonitorDataCollector> logger, IOptions<AgentSettingsModel> options, LfpServiceHelper serviceHelper)
		{
			_logger = logger;
			_serviceHelper = serviceHelper;
			// A null Monitoring section makes construction fail with an ArgumentNullException
			// naming options.
			_monitoringConfig = options.Value.Monitoring ?? throw new ArgumentNullException(nameof(options));
		}

		/// <summary>
		/// Returns false when cancelled before starting or when an exception escapes the cycle,
		/// such as a cancelled write in its finally block. Errors caught inside the cycle still
		/// return true.
		/// </summary>
		public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
		{
			try
			{
				if (stoppingToken.IsCancellationRequested)
				{
					this._logger.LogWarning("LogFileEvent data collection was canceled");
					return false;
				}

				await CollectLogFileEventsAsync(writer, stoppingToken);

				return true;
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Error occurred while collecting LogFileEvent data");
				return false;
			}
		}

		public void Reload(AgentSettingsModel? settings, CancellationToken stoppingToken)
		{
			this._logger.LogInformation("Reloading LogFileEvent configuration...");

			_monitoringConfig = settings.Monitoring;
			// Clearing the throttle map makes every enabled watch due on the next cycle, so
			// changed settings apply at once. Missed-cycle counters and the first-cycle flag are
			// kept.
			_lastProcessedTime.Clear();

			this._logger.LogInformation("Configuration reloaded successfully");
		}

		private async Task CollectLogFileEventsAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
		{
			// Receives the keys of watches whose message was built this cycle;
			// ProcessMissingResourcesAsync treats every tracked key not in it as missed.
			var seenThisCycle = new ConcurrentBag<ResourceKeyForDeletion>();
			var globalInterval = _monitoringConfig.IntervalInSeconds;
			var logFileEventName = string.Empty;

			try
			{
				// An early return here still runs the finally block, so with no watches
				// configured, tracked keys keep accumulating missed cycles.
				if (_monitoringConfig.LogFileEvents == null || !_monitoringConfig.LogFileEvents.Any())
				{
					return;
				}

				// Disabled watches are never marked seen, so once tracked they count as missing
				// like removed ones.
				foreach (var logFileEvent in _monitoringConfig.LogFileEvents.Where(x => x.Enabled).ToList())
				{
					// Held outside the loop so the catch can name the watch that failed. An
					// exception ends the whole cycle, leaving later watches until the next call.
					logFileEventName = logFileEvent.Name;

					if (stoppingToken.IsCancellationRequested)
					{
						this._logger.LogWarning("Operation was canceled while processing LogFileEvent '{Name}'", logFileEvent.Name);
						break;
					}

					// Setup all Parameters here for easier/more readable/traceable code below
					var associatedApplication = _monitoringConfig.Applications.FirstOrDefault(x => x.ApplicationId == logFileEvent.ApplicationId);

					// A watch whose ApplicationId matches no configured application is logged and
					// skipped, so the remaining watches are still collected this cycle.
					if (associatedApplication == null)
					{
						this._logger.LogError("Associated application not found with applicationId {ApplicationId} for LogFileEvent '{Name}'", logFileEvent.ApplicationId, logFileEvent.Name);
						continue;
					}

					var startTs = DateTime.UtcNow;

					if (_lastProcessedTime.TryGetValue(logFileEvent.ConfigurationId, out var lastTime))
					{
						// Example: IntervalInSeconds 60, last processed at 12:00:00. At 12:00:45
						// the gap is 45 s, so the watch is skipped; at 12:01:00 the gap equals 60
						// s and it runs.
						if (startTs - lastTime < TimeSpan.FromSeconds(globalInterval))
						{
							continue;
						}
					}

					// *** No Actions required, just collect results here ***
					LogFileEventCollectedData collectedData = await CollectLogFileEventDataAsync(logFileEvent);

					// TimeItTookToCreate covers only data collection and message building,
					// measured from startTs.
					var unionMessage = new MonitorUnionType
					{
						Type = SourceType.LogFileEvent,

						LogFileEventType = new Models.LogFileEventMonitorUnionType
						{
							CollectedData = collectedData,

							Application = new Application
							{
								ApplicationId = associatedApplication.ApplicationId,
								Name = associatedApplication.Name,
								Description = associatedApplication.Description
							}
						},

						TimeItTookToCreate = DateTime.UtcNow - startTs,
						ResourceUpdateInterval = TimeSpan.FromSeconds(globalInterval)
					};

					// The key combines the watch name, the LogFileEvent category name and the
					// application name; changing any of them makes the old key look missing.
					var resourceKey = new ResourceKeyForDeletion(logFileEvent.Name, CategoryTypeService.LogFileEvent.Name, associatedApplication.Name);
					_serviceHelper.MarkResourceAsSeen(resourceKey, seenThisCycle, _lastSeenResources);

					await writer.WriteAsync(unionMessage, stoppingToken).ConfigureAwait(false);

					// Stored only after the write succeeds, and as startTs rather than the current
					// time, so the interval runs from one cycle start to the next.
					_lastProcessedTime[logFileEvent.ConfigurationId] = startTs;

					this._logger.LogDebug("Collected LogFileEvent data for '{Name}': {EventCount} events from {FileCount} files",
						logFileEvent.Name, collectedData.CorrelatedEvents?.Count ?? 0, collectedData.FilesParsed?.Count ?? 0);
				}
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Error processing LogFileEvent '{Name}'", logFileEventName);
			}
			finally
			{
				// Runs even after an exception or early return. The first cycle writes a single
				// completion message instead of checking for missing keys; every later cycle
				// checks.
				if (!_initialCollectionComplete)
				{
					_initialCollectionComplete = true;

					var unionMessage = new MonitorUnionType
					{
						Type = SourceType.LogFileEvent,

						LogFileEventType = new Models.LogFileEventMonitorUnionType
						{
							InitialCollectionComplete = true,
						},
					};

					// A cancelled write throws out of this finally block to GetDataAsync, which
					// logs it and returns false.
					await writer.WriteAsync(unionMessage, stoppingToken).ConfigureAwait(false);
				}
				else
				{
					await ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
				}
			}
		}

		private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<ResourceKeyForDeletion> seenThisCycle, CancellationToken ct)
		{
			// Identify resources that are in our tracking dictionary but were NOT seen this cycle
			var missingResources = new List<ResourceKeyForDeletion>();

			// ToList takes a snapshot so entries can be updated and removed during the loop. Bag
			// membership uses the key type's equality.
			foreach (var (resourceKey, _) in _lastSeenResources.ToList())
			{
				if (!seenThisCycle.Contains(resourceKey))
				{
					// Resource not seen this cycle - increment its counter
					var cyclesMissing = _lastSeenResources.AddOrUpdate(
						resourceKey,
						1,
						(_, oldCount) => oldCount + 1);

					// Example: a key missing in three consecutive cycles reads 1, 2, then 3, and
					// reaches the threshold on the third. The add value of 1 applies only if the
					// key vanished between the snapshot and this call.
					if (cyclesMissing >= DELETION_THRESHOLD)
					{
						// Resource has been missing for threshold cycles - mark for deletion
						missingResources.Add(resourceKey);
						this._logger.LogInformation(
							"LogFileEvent: Entity '{Key}' not seen for {Cycles} cycles, marking for deletion",
							resourceKey, cyclesMissing);
					}
					else
					{
						// Not yet reached threshold - keep tracking
						this._logger.LogDebug(
							"LogFileEvent: Entity '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
							resourceKey, cyclesMissing, DELETION_THRESHOLD);
					}
				}
			}

			// Send deletion messages for resources that exceeded the threshold
			foreach (var resourceKey in missingResources)
			{
				// Each deletion runs on its own, so one failed write does not stop the others. A
				// failed key stays tracked and is tried again next cycle with a higher count.
				try
				{
					this._logger.LogInformation("LogFileEvent: Sending deletion message for '{Key}'", resourceKey);

					// Only LogFileEvent-category keys are accepted; any other key throws into the
					// catch below and stays tracked.
					if (resourceKey.CategoryType != CategoryTypeService.LogFileEvent.Name)
					{
						throw new ArgumentException("Unknown category in resource key", nameof(resourceKey));
					}

					// Build the deletion message
					var deletionMessage = _serviceHelper.GetUnionTypeForDeletionLogFileEvent(resourceKey);

					// Send to output channel
					await writer.WriteAsync(deletionMessage, ct);

					// Remove from tracking dictionary after sending
					_lastSeenResources.TryRemove(resourceKey, out _);

					this._logger.LogDebug("LogFileEvent: Removed '{Key}' from tracking dictionary after deletion", resourceKey);
				}
				catch (Exception ex)
				{
					this._logger.LogError(ex, "LogFileEvent: Error sending deletion message for LogFileEvent '{Key}'", resourceKey);
				}
			}
		}

		private async Task<LogFileEventCollectedData> CollectLogFileEventDataAsync(Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFileEvent logFileEvent)
		{
			// Empty lists let callers read counts without null checks, even after an early return.
			var collectedData = new LogFileEventCollectedData
			{
				ResourceName = logFileEvent.Name,
				FilesParsed = [],
				CorrelatedEvents = []
			};

			try
			{
				List<FileInfo> filesToParse;
				try
				{
					// Access and I/O errors while listing return the empty result without
					// ErrorMessage. Other exceptions reach the outer catch and are classified.
					filesToParse = _serviceHelper.GetFilesToParse(logFileEvent);
				}
				catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
				{
					this._logger.LogError(ex, "Could not list files for LogFileEvent '{Name}' in folder '{Folder}'", logFileEvent.Name, logFileEvent.Folder);
					return collectedData;
				}

				// Files are recorded before parsing, so a later parse failure still reports which
				// files were attempted.
				collectedData.FilesParsed = filesToParse.Select(f => f.FullName).ToList();

				if (filesToParse.Count == 0)
				{
					this._logger.LogDebug("No files found for LogFileEvent '{Name}'", logFileEvent.Name);
					return collectedData;
				}

				await CollectCorrelatedEventsAsync(logFileEvent, filesToParse, collectedData);
			}
			catch (Exception ex)
			{
				this._logger.LogError(ex, "Error collecting data for LogFileEvent '{Name}'", logFileEvent.Name);
				// Pairs closed before the failure stay in CorrelatedEvents next to the error; open
				// starts are not added.
				collectedData.ErrorMessage = ex.Message;
				collectedData.ExceptionType = ClassifyException(ex);
			}

			return collectedData;
		}

		private async Task CollectCorrelatedEventsAsync(Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.LogFileEvent logFileEvent, List<FileInfo> files, LogFileEventCollectedData collectedData)
		{
			var startMatch = logFileEvent.StartMatch;
			var endMatch = logFileEvent.EndMatch;
			var logFileEventName = logFileEvent.Name;

			// Both 'line contains' expressions are required; without them no line is read and the
			// result holds no events.
			if (string.IsNullOrEmpty(startMatch.LineContains) || string.IsNullOrEmpty(endMatch.LineContains))
			{
				this._logger.LogWarning("LogFileEvent '{Name}' has no 'Line contains' expression for the Start Match or the End Match, so no lines are evaluated", logFileEventName);
				return;
			}

			var startRegex = LfpServiceHelper.CreateRegex(startMatch.LineContains, "Start Match - Line contains", logFileEventName);
			var endRegex = LfpServiceHelper.CreateRegex(endMatch.LineContains, "End Match - Line contains", logFileEventName);
			// The date, value and error regexes are used with ?., so a missing one passes
			// Match.Empty to the helpers or, for the error checks, skips the check.
			var startDateRegex = LfpServiceHelper.CreateRegex(startMatch.MatchDate, "Start Match - Match date", logFileEventName);
			var endDateRegex = LfpServiceHelper.CreateRegex(endMatch.MatchDate, "End Match - Match date", logFileEventName);
			var startValueRegex = LfpServiceHelper.CreateRegex(startMatch.MatchValue, "Start Match - Match value", logFileEventName);
			var endValueRegex = LfpServiceHelper.CreateRegex(endMatch.MatchValue, "End Match - Match value", logFileEventName);
			var startErrorRegex = LfpServiceHelper.CreateRegex(startMatch.ErrorIfOnLine, "Start Match - Error if on line", logFileEventName);
			var endErrorRegex = LfpServiceHelper.CreateRegex(endMatch.ErrorIfOnLine, "End Match - Error if on line", logFileEventName);

			var clearDate = _serviceHelper.GetClearDateTime(logFileEvent);
			// Start and end lines dated at or before this offset are counted as cleared and
			// skipped. The log shows 'Not set' when the clear date is DateTime.MinValue.
			var clearTimeOffset = LfpServiceHelper.GetClearTimeOffset(clearDate);

			this._logger.LogDebug("Evaluating {FileCount} file(s) for LogFileEvent '{Name}'. Clear Date Time: {ClearDateTime}",
				files.Count, logFileEventName, clearDate == DateTime.MinValue ? "Not set" : clearDate.ToString("o"));

			var events = collectedData.CorrelatedEvents;
			// Shared across all files, so a start in one file can be closed by an end in a later
			// one.
			var unclosedStarts = new Dictionary<string, CorrelatedEvent>(); // correlation value to open correlation

			// Files are read oldest write first, so across rotated files a start usually comes
			// before its end.
			foreach (var file in files.OrderBy(f => f.LastWriteTime))
			{
				var lineNumber = 0;
				var clearedLines = 0;

				try
				{
					await foreach (var line in _serviceHelper.ReadLogFileLinesAsync(file.FullName))
					{
						lineNumber++;

						// A line that matches the start pattern is never also tested as an end
						// line.
						if (startRegex.IsMatch(line))
						{
							var lineDate = _serviceHelper.GetLineDate(startMatch, startDateRegex?.Match(line) ?? Match.Empty);

							// A start line without a usable date stops this file and, through the
							// Issue check after the file, every later file.
							if (lineDate == DateTimeOffset.MinValue)
							{
								collectedData.Issue = CreateIssue(LogFileEventIssueType.StartDateNotFound, logFileEventName, file, lineNumber);
								break;
							}

							if (lineDate <= clearTimeOffset)
							{
								clearedLines++;
								continue;
							}

							// A start line without a value match, or whose value comes back null,
							// is skipped without raising an issue.
							var valueMatch = startValueRegex?.Match(line) ?? Match.Empty;

							if (!valueMatch.Success)
							{
								continue;
							}

							var correlationValue = _serviceHelper.GetLineValue(startMatch, valueMatch);

							if (correlationValue == null)
							{
								continue;
							}

							// Example: two starts with value 'A' and no end for 'A' between them
							// raise DuplicateStart at the second line.
							if (unclosedStarts.ContainsKey(correlationValue))
							{
								collectedData.Issue = CreateIssue(LogFileEventIssueType.DuplicateStart, logFileEventName, file, lineNumber, value: correlationValue);
								break;
							}

							unclosedStarts.Add(correlationValue, new CorrelatedEvent
							{
								StartTime = lineDate,
								StartLine = line,
								ExtractedValue = correlationValue,
								FilePath = file.FullName,
								StartLineNumber = lineNumber,
								CreationDateTime = file.CreationTimeUtc,
								ModifiedDateTime = file.LastWriteTimeUtc,
							});

							// The start is added first and removed again on an error match, so an
							// erroring start never appears as an unclosed event.
							if (startErrorRegex != null && startErrorRegex.IsMatch(line))
							{
								unclosedStarts.Remove(correlationValue);
								collectedData.Issue = CreateIssue(LogFileEventIssueType.ErrorIfOnStartLine, logFileEventName, file, lineNumber, value: correlationValue);
								break;
							}

							continue;
						}

						if (endRegex.IsMatch(line))
						{
							var lineDate = _serviceHelper.GetLineDate(endMatch, endDateRegex?.Match(line) ?? Match.Empty);

							if (lineDate == DateTimeOffset.MinValue)
							{
								collectedData.Issue = CreateIssue(LogFileEventIssueType.EndDateNotFound, logFileEventName, file, lineNumber);
								break;
							}

							if (lineDate <= clearTimeOffset)
							{
								clearedLines++;
								continue;
							}

							// The error check runs before pairing, so an end line with an error
							// match never closes its start. After that issue, unclosed starts are
							// not reported either.
							var correlationValue = _serviceHelper.GetLineValue(endMatch, endValueRegex?.Match(line) ?? Match.Empty);
							var errorMatch = endErrorRegex?.Match(line);

							if (errorMatch != null && errorMatch.Success)
							{
								collectedData.Issue = CreateIssue(LogFileEventIssueType.ErrorIfOnEndLine, logFileEventName, file, lineNumber, value: correlationValue, matchedText: errorMatch.Value);
								break;
							}

							// Example: a start for 'A' at 10:00:00 and an end at 10:00:05 give a
							// Duration of 5 s. An end with no open start for its value is dropped.
							if (correlationValue != null && unclosedStarts.Remove(correlationValue, out var openEvent))
							{
								openEvent.EndTime = lineDate;
								openEvent.Duration = lineDate - openEvent.StartTime;
								openEvent.EndLine = line;
								openEvent.EndFilePath = file.FullName;
								openEvent.EndLineNumber = lineNumber;

								events.Add(openEvent);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Wraps any read or match failure with the file and line number.
					// CollectLogFileEventDataAsync catches it, and ClassifyException sees the
					// wrapper type, not the inner one.
					throw new InvalidOperationException($"There is a problem evaluating Log File: '{file.FullName}' at line {lineNumber}. Please review the diagnostics log file for additional information", ex);
				}

				this._logger.LogDebug("LogFileEvent '{Name}': checked '{FilePath}', {LineCount} line(s) read, {ClearedLines} start/end line(s) ignored by the Clear Date Time", logFileEventName, file.FullName, lineNumber, clearedLines);

				// An issue ends the whole evaluation: later files are not read and unclosed starts
				// are not appended.
				if (collectedData.Issue != null)
				{
					return;
				}
			}

			// Starts that never saw their ending line by the end of the period are incomplete correlations
			events.AddRange(unclosedStarts.Values);
		}

		/// <summary>
		/// Logs a warning and builds the issue with the file's short name; every caller stores it
		/// in collectedData.Issue and breaks out of the line loop.
		/// </summary>
		private LogFileEventIssue CreateIssue(LogFileEventIssueType type, string resourceName, FileInfo file, int lineNumber, string? value = null, string? matchedText = null)
		{
			this._logger.LogWarning("LogFileEvent '{Name}': {IssueType} on line {LineNumber} in '{FilePath}'. The lines after it are not evaluated", resourceName, type, lineNumber, file.FullName);

			return new LogFileEventIssue
			{
				Type = type,
				LineNumber = lineNumber,
				FileName = file.Name,
				Value = value,
				MatchedText = matchedText,
			};
		}

		private ExceptionType? ClassifyException(Exception ex)
		{
			// Type patterns are tested in order. An ArgumentException counts as InvalidRegex only
			// if its message contains lowercase 'regex'; anything unmatched is UnknownError.
			return ex switch
			{
				FileNotFoundException => ExceptionType.FileNotFound,
				DirectoryNotFoundException => ExceptionType.FileNotFound,
				UnauthorizedAccessException => ExceptionType.AccessDenied,
				RegexMatchTimeoutException => ExceptionType.TimeoutError,
				ArgumentException when ex.Message.Contains("regex") => ExceptionType.InvalidRegex,
				FormatException => ExceptionType.ParsingError,
				_ => ExceptionType.UnknownError
			};
		}

		public void ResetLastProcessedTimeForConfiguration(Guid Id)
		{
			// DateTime.MinValue makes the elapsed time exceed any interval, so this configuration
			// runs on the next cycle.
			_lastProcessedTime[Id] = DateTime.MinValue;
		}
	}
}
