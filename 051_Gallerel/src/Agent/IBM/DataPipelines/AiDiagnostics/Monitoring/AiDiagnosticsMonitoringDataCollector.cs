/*
 * Periodically turns new warning and error entries from JSON-lines diagnostic log files into a
 * plain-language status report written to a channel. GetDataAsync throttles by the configured
 * interval and validates settings, then ProcessAllDiagnosticLogFilesAsync reads the bytes past
 * each file's saved offset, keeps warning-or-higher entries newer than ClearTime, sorts them by
 * timestamp and hashes the text to skip repeat analysis. The lines are cut into chunks, each sent
 * to a chat model under a retry policy, halved again when the model reports a context limit, and
 * merged into one summary whose STATUS_ prefix or the log levels decide the reported status.
 * Per-file offsets, the last payload hash and the last run time live in fields across calls, and
 * the offsets are saved back to settings after each read.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Channels;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.IBM.Extensions;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

using Polly;
using Polly.Retry;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Monitors and analyzes the agent's diagnostic log files using AI diagnostics.
/// Configurable through service settings with support for log rotation and persisted read offsets.
/// </summary>
public class AiDiagnosticsMonitoringDataCollector(
    ILogger<AiDiagnosticsMonitoringDataCollector> logger,
    IOptions<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOption,
    IChatClientFactory chatClientFactory,
    AIDiagnosticsResult aIDiagnosticsResult,
    IServiceScopeFactory serviceScopeFactory) : IDataCollector<MonitorUnionType, AiDiagnosticsSettingsModel>
{
    /// <summary>
    /// Applied to each log line separately: property names match in any case, and trailing commas
    /// and JSON comments do not make a line count as malformed.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    /// <summary>
    /// Record to hold parsed log entry with timestamp for chronological sorting.
    /// </summary>
    private record LogEntryWrapper(
        DateTimeOffset Timestamp,
        string RawLine,
        string Level);

    /// <summary>
    /// Maps a log level string to a numeric value for comparison.
    /// </summary>
    internal static int GetSeverityRank(string? logLevel) => logLevel?.ToLowerInvariant() switch
        {
            "verbose" => 0,
            "debug" => 1,
            "information" or "info" => 2,
            "warning" or "warn" => 3,
            "error" => 4,
            "fatal" => 5,
            _ => -1
        };

    // DI-injected dependencies
    private readonly ILogger<AiDiagnosticsMonitoringDataCollector> _logger = logger;
    /// <summary>
    /// Read offsets keyed by file name only, not full path, seeded from a copy of the persisted
    /// Offsets. Reload does not refresh this from a new settings model, so it changes only through
    /// reads and PersistOffsetsAsync.
    /// </summary>
    private ConcurrentDictionary<string, long> _fileOffsets
        = aiDiagnosticsSettingsModelOption.Value.Offsets != null
        ? new ConcurrentDictionary<string, long>(aiDiagnosticsSettingsModelOption.Value.Offsets)
        : [];

    private IChatClientFactory _chatClientFactory = chatClientFactory ?? throw new ArgumentNullException(nameof(chatClientFactory));
    private readonly AIDiagnosticsResult _aIDiagnosticsResult = aIDiagnosticsResult;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;

    // Resilience policy for handling transient AI service failures
    private readonly AsyncRetryPolicy _retryPolicy = Policy
        .Handle<HttpRequestException>()
        .Or<TaskCanceledException>() // Timeout exceptions
        .WaitAndRetryAsync(
            3,
            attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
            (exception, timespan, retryCount, context) =>
            {
                // Retries up to three times after the first attempt, waiting 2^attempt seconds: 2
                // s, then 4 s, then 8 s. Only HttpRequestException and TaskCanceledException are
                // retried; any other exception reaches the caller at once.
                logger.LogWarning(exception,
                    "Transient LLM error on retry {RetryCount}. Waiting {DelaySeconds}s before next attempt.",
                    retryCount, timespan.TotalSeconds);
            });

    /// <summary>
    /// Replaced as a whole by Reload; every method reads the current model through this field or
    /// through the cfg argument passed down from GetDataAsync.
    /// </summary>
    private AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOption.Value;
    private bool _initialCollectionComplete = false;

    // Remember hash of the last payload we actually analysed
    private string _lastPayloadHash = string.Empty;

    // Throttling field to track last execution time
    private DateTime _lastProcessedTime = DateTime.MinValue;

    /// <summary>
    /// Read all data from source.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // One timestamp is taken per call and used for the throttle check, for _lastProcessedTime
        // and for every result written during this pass.
        var now = DateTime.UtcNow;

        try
        {
            var dataWritten = 0;

            // Throttle execution based on configured interval
            if (now - _lastProcessedTime >= TimeSpan.FromSeconds(_aiDiagnosticsSettingsModel.GetIntervalInSeconds()))
            {
                // Skip processing if AI Diagnostics is disabled
                if (!_aiDiagnosticsSettingsModel.Enabled)
                {
                    _logger.LogDebug("AI Diagnostics is disabled. Setting cache to indicate feature is disabled.");
                    return false;
                }

                // Lower-cased here so ValidateConfiguration can match provider names with plain
                // case labels.
                var provider = _aiDiagnosticsSettingsModel.Provider?.ToLowerInvariant();

                if (string.IsNullOrWhiteSpace(provider))
                {
                    // A missing provider is reported as UNAVAILABLE. ValidateConfiguration also
                    // rejects a null or empty provider through its default case, so the call still
                    // returns false at the next check after this write.
                    await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), "AI Diagnostics provider is not configured.", ResourceStatusCodeDto.UNAVAILABLE, now).ConfigureAwait(false);
                    Interlocked.Exchange(ref dataWritten, 1);

                    _lastProcessedTime = now;
                }

                var validationErrors = ValidateConfiguration(_aiDiagnosticsSettingsModel, provider);

                // Any configuration error stops the pass before files are read. _lastProcessedTime
                // is not updated here, so the next call tries again without waiting for the
                // interval.
                if (validationErrors.Any())
                {
                    _logger.LogWarning("AI Diagnostics is not properly configured: {Errors}. Sleeping 60s.",
                        string.Join(", ", validationErrors));
                    return false;
                }

                var isCheckCompleted = await ProcessAllDiagnosticLogFilesAsync(writer, _aiDiagnosticsSettingsModel, now, stoppingToken);

                // Set whether or not anything was written, so a pass that skipped the model call
                // on an unchanged hash still waits a full interval.
                _lastProcessedTime = now;

                if (isCheckCompleted)
                {
                    Interlocked.Exchange(ref dataWritten, 1);
                }
            }

            // Every path through the try returns here or earlier. Only a caught non-cancellation
            // exception falls through to the delay below.
            return dataWritten > 0;
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogDebug("AI Diagnostics was cancelled.");

            // Rethrown only when the stopping token itself was cancelled. Other
            // OperationCanceledExceptions, for example timeouts, go to the general handler below.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "AI Diagnostics processing failed");

            // The failure is reported as an Error result with the exception message, and then the
            // method backs off instead of returning at once.
            await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), $"AI Diagnostics processing failed: {ex.Message}", ResourceStatusCodeDto.Error, now).ConfigureAwait(false);
        }

        var timeToWait = TimeSpan.FromSeconds(_aiDiagnosticsSettingsModel.GetIntervalInSeconds());

        // Waits one interval with ±10% jitter after a failure and then returns true, so callers
        // treat the reported error as written data.
        await DelayWithJitter(timeToWait, stoppingToken);

        return true;
    }

    /// <summary>
    /// Called when settings are changed.
    /// </summary>
    public void Reload(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, CancellationToken stoppingToken)
    {
        // Swaps the settings reference. The new interval, provider and ClearTime take effect on
        // the next GetDataAsync call and the next line parsed.
        _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModel;
    }

    /// <summary>
    /// Resets the Last Processed Time for the specific configuration ID.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Clears the throttle so the next GetDataAsync call processes at once. The id argument is
        // not used.
        _lastProcessedTime = DateTime.MinValue;
    }

    #region Private Implementation

    /// <summary>
    /// Returns true when a result was written to the channel. It returns false when the log
    /// directory is missing or when the new payload matches the last analysed one.
    /// </summary>
    private async Task<bool> ProcessAllDiagnosticLogFilesAsync(ChannelWriter<MonitorUnionType> writer, AiDiagnosticsSettingsModel cfg, DateTime startTime, CancellationToken cancellationToken)
    {
        var wroteData = false;

        // Get all matching log files
        var logDir = Path.Combine(AppContext.BaseDirectory, "DiagnosticsFiles");

        // The directory is resolved against the application base directory, not the working
        // directory.
        if (!Directory.Exists(logDir))
        {
            _logger.LogWarning("Log directory not found: {Dir}", logDir);

            return wroteData;
        }

        // Newest first by last write time, so files[0] is the most recently modified file and
        // Take(1) below picks it.
        var files = Directory.GetFiles(logDir, "diagnostic.log*.json")
            .Select(f => new FileInfo(f))
            .OrderByDescending(fi => fi.LastWriteTime)
            .Select(fi => fi.FullName)
            .ToArray();

        if (files.Length == 0)
        {
            // An empty directory counts as a healthy state and is written as OK.
            await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), $"No new errors or warnings detected.", ResourceStatusCodeDto.OK, startTime).ConfigureAwait(false);
            wroteData = true;

            _logger.LogWarning("No 'diagnostic.log*.json' files found in '{Dir}'", logDir);

            return wroteData;
        }

        // Determine which files to process based on configuration
        string[] filesToProcess;
        if (cfg.ReadAllLogFiles)
        {
            filesToProcess = files; // Process all matching log files
            _logger.LogDebug("Reading all {Count} log files: {Files}", filesToProcess.Length, string.Join(", ", filesToProcess.Select(Path.GetFileName)));
        }
        else
        {
            // Rotated files are skipped in this mode, so their unread tails stay unread until
            // ReadAllLogFiles is turned on.
            filesToProcess = [.. files.Take(1)]; // Process only the most recent log file
            _logger.LogDebug("Reading only the most recently modified log file: {File}", Path.GetFileName(filesToProcess[0]));
        }

        // Collect all new entries across the files to process
        var allNewEntries = new List<LogEntryWrapper>();

        foreach (string thisFile in filesToProcess)
        {
            // Each file read also advances and persists that file's offset, whether or not any
            // lines were kept from it.
            var perFileEntries = await ReadNewLinesFromFileAsync(thisFile, cancellationToken);

            allNewEntries.AddRange(perFileEntries);
        }

        // If no new entries, exit early
        if (allNewEntries.Count == 0)
        {
            // Clearing the hash means a later pass whose payload is identical to an earlier one is
            // analysed again and not skipped.
            _lastPayloadHash = string.Empty;

            // A persistent error state on the shared result object is re-sent as Error with its
            // stored analysis, not replaced by OK.
            if (_aIDiagnosticsResult.IsPersistentError)
            {
                await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), _aIDiagnosticsResult.Analysis, ResourceStatusCodeDto.Error, startTime).ConfigureAwait(false);
                wroteData = true;

                _logger.LogDebug("No new warning/error lines detected, but persistent error state remains.");
            }
            else
            {
                await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), $"No new errors or warnings detected.", ResourceStatusCodeDto.OK, startTime).ConfigureAwait(false);
                wroteData = true;
            }

            _logger.LogDebug("No new warning/error lines across {FileCount} file(s).", filesToProcess.Length);

            return wroteData;
        }

        // Sort entries chronologically by timestamp
        var sortedEntries = allNewEntries.OrderBy(e => e.Timestamp).ToList();
        // Entries from several files are merged into one timeline. Lines with equal timestamps
        // keep their read order, because OrderBy is a stable sort.
        var sortedRawLines = sortedEntries.Select(e => e.RawLine).ToList();

        // Determine the highest severity from the log entries
        var highestSeverity = DetermineHighestSeverityFromLogs(sortedEntries);

        // Compose a stable joined text for hashing
        var joinedText = string.Join("\n", sortedRawLines);
        // The joined text is never empty here, because every kept line is non-whitespace.
        // ComputeHash therefore never returns the empty string that also marks "nothing analysed".
        var currentHash = ComputeHash(joinedText);

        // An identical sorted payload skips the model call and writes nothing, so the method
        // returns false.
        if (currentHash == _lastPayloadHash)
        {
            _logger.LogDebug("Combined payload unchanged; skipping LLM call.");

            return wroteData;
        }

        // The hash is stored before the call, so an analysis that fails is not retried for the
        // same payload. It is still reported as an error below.
        _lastPayloadHash = currentHash;

        try
        {
            // Returns one summary per chunk. A chunk that fails contributes an error text and does
            // not abort the others.
            var summary = await AnalyzeInChunksAsync(cfg, sortedRawLines, cancellationToken);

            // Extract the status and clean the analysis text
            var analysis = summary.Count == 1
                ? summary[0]
                : await CombinePartialSummariesAsync(cfg, summary, cancellationToken);

            // If a merged summary lacks a STATUS_ prefix, DetermineStatus falls back to
            // highestSeverity. That value is Error or Warning here, because only warning-or-higher
            // entries are kept.
            var payloadStatus = DetermineStatus(analysis, highestSeverity);

            _logger.LogDebug("LLM analysis succeeded with status {Status} on {Count} new lines from {FileCount} file(s). Highest log severity: {HighestSeverity}", payloadStatus, sortedRawLines.Count, filesToProcess.Length, highestSeverity);

            await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), analysis, payloadStatus, startTime).ConfigureAwait(false);
            wroteData = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "LLM analysis failed for combined entries.");

            // A failure in the model call or the merge is still reported as a result, so the
            // channel gets an Error status and not silence.
            await writer.WriteDataToTheChannelAsync(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel.GetIntervalInSeconds(), $"AI analysis failed: {ex.Message}", ResourceStatusCodeDto.Error, startTime).ConfigureAwait(false);

            wroteData = true;
        }

        return wroteData;
    }

    /// <summary>
    /// Returns the warning-or-higher entries found past the saved offset for one file. It advances
    /// that offset to the end of the last complete line read. Errors are logged and yield whatever
    /// was gathered, with the offset left unchanged.
    /// </summary>
    private async Task<List<LogEntryWrapper>> ReadNewLinesFromFileAsync(string filePath, CancellationToken cancellationToken)
    {
        var result = new List<LogEntryWrapper>();

        try
        {
            var fi = new FileInfo(filePath);
            // A file with no saved offset is read from byte 0.
            var startOffset = _fileOffsets.GetValueOrDefault(fi.Name, 0L);

            if (!fi.Exists)
            {
                // Drops the offset of a vanished file. Settings are persisted only if an entry was
                // actually removed.
                if (_fileOffsets.TryRemove(fi.Name, out _))
                {
                    await PersistOffsetsAsync().ConfigureAwait(false);
                }

                return result;
            }

            // A file shorter than its saved offset is taken as rotated or truncated and is reread
            // from the start. Example: offset 5000 with a new length of 1200 restarts at 0.
            if (fi.Length < startOffset)
            {
                _logger.LogDebug("File '{FilePath}' was truncated/rotated. Resetting offset to 0.", filePath);

                startOffset = 0;
            }

            if (fi.Length <= startOffset)
            {
                return result;
            }

            // Opened with ReadWrite and Delete sharing so the logger can keep writing, or rotate
            // the file, while it is being read.
            await using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, bufferSize: 4096, useAsync: true);

            fs.Seek(startOffset, SeekOrigin.Begin);

            // The size is fixed from the earlier FileInfo snapshot. Bytes appended after that are
            // left for the next pass.
            var buffer = new byte[fi.Length - startOffset];
            await fs.ReadExactlyAsync(buffer, cancellationToken);
            // Only bytes up to the last newline are decoded; a line still being written is left
            // for a later pass.
            var completeLength = Array.LastIndexOf(buffer, (byte)'\n') + 1;
            // Decoding stops at the last newline. Example: offset 100 and length 250 read 150
            // bytes. If the last '\n' is at buffer index 139, then 140 bytes are decoded and the
            // offset becomes 240. With no newline at all, LastIndexOf gives -1, so nothing is
            // decoded and the offset does not move.
            using var sr = new StreamReader(new MemoryStream(buffer, 0, completeLength), System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: false);

            while (!sr.EndOfStream)
            {
                // A cancellation thrown here lands in the outer catch. That catch logs a warning
                // and returns the partial result without saving the offset.
                cancellationToken.ThrowIfCancellationRequested();

                var line = await sr.ReadLineAsync(cancellationToken);

                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                try
                {
                    var obj = System.Text.Json.JsonSerializer.Deserialize<LogEntry>(line, _jsonOptions);

                    // The threshold rank is 3, so warning, warn, error and fatal pass. A null or
                    // unrecognised level ranks -1 and is dropped.
                    if (obj != null && IsSeverityAtOrAbove(obj.Level, "warning"))
                    {
                        var timestamp = obj.Timestamp;
                        var clearTimeString = _aiDiagnosticsSettingsModel.ClearTime;

                        // Parse ClearTime to a DateTimeOffset for comparison
                        DateTimeOffset cleartimeMinimum = DateTimeOffset.MinValue;

                        // ClearTime is parsed again for each line. An empty or unparsable value
                        // leaves the minimum at DateTimeOffset.MinValue, so no entry is hidden by
                        // it.
                        if (!string.IsNullOrWhiteSpace(clearTimeString) && !DateTimeOffset.TryParse(clearTimeString, out cleartimeMinimum))
                        {
                            cleartimeMinimum = DateTimeOffset.MinValue;
                        }

                        // Check if the log entry's timestamp is after the ClearTime
                        if (timestamp <= cleartimeMinimum)
                        {
                            // Entries at or before ClearTime are skipped. This lets a user clear
                            // past problems without losing the offset.
                            continue;
                        }

                        result.Add(new LogEntryWrapper(timestamp, line, obj.Level ?? "Unknown"));
                    }
                }
                catch (System.Text.Json.JsonException jsonEx)
                {
                    // Only the bad line is skipped. The offset still moves past it, so it is not
                    // reported again.
                    _logger.LogWarning(jsonEx, "Malformed JSON in file '{FilePath}', skipping line (truncated to 100 chars): {Snippet}",
                        filePath, line.Length > 100 ? line[..100] + "..." : line);
                }
            }

            // The offset moves past all complete lines decoded, including lines that were filtered
            // out or malformed.
            var newOffset = startOffset + completeLength;

            _fileOffsets[fi.Name] = newOffset;

            // Saved after every file that produced a new offset, so a restart resumes from the
            // same byte positions.
            await PersistOffsetsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error reading log file '{FilePath}'", filePath);
        }

        return result;
    }

    /// <summary>
    /// Splits the entries into chunks and analyses each chunk in turn. The returned list has
    /// exactly one entry per chunk, either a model summary or an error text, and is empty only for
    /// empty input.
    /// </summary>
    private async Task<List<string>> AnalyzeInChunksAsync(AiDiagnosticsSettingsModel cfg, List<string> errorEntries, CancellationToken cancellationToken)
    {
        if (errorEntries.Count == 0)
        {
            return [];
        }

        // **OPTIMISTIC APPROACH**: Start with a reasonable chunk size, then adapt if errors occur
        var chunks = CreateOptimisticChunks(errorEntries, cfg.GetMaxTokens());

        _logger.LogDebug("Created {ChunkCount} optimistic chunks from {EntryCount} log entries", chunks.Count, errorEntries.Count);

        var partialSummaries = new List<string>();

        foreach (var chunk in chunks)
        {
            try
            {
                var chunkSummary = await ProcessChunkWithFallback(cfg, chunk, cancellationToken);

                partialSummaries.Add(chunkSummary);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process chunk with {LineCount} lines", chunk.Count);

                // The error text becomes part of the summaries that are merged later, so the
                // failure is described in the final analysis.
                partialSummaries.Add($"**Error**: Failed to analyze {chunk.Count} log entries: {ex.Message}");
            }
        }

        return partialSummaries;

    }

    /// <summary>
    /// Creates initial optimistic chunks assuming most log entries are reasonably sized.
    /// </summary>
    private List<List<string>> CreateOptimisticChunks(List<string> entries, int maxTokens)
    {
        var chunks = new List<List<string>>();
        var current = new List<string>();

        // Start with optimistic assumption: most entries aren't extremely long
        // Use a moderate chunk size that should work for most cases
        var optimisticEntriesPerChunk = Math.Max(5, Math.Min(15, entries.Count / 4));

        _logger.LogDebug("Starting with optimistic target of {TargetEntries} entries per chunk", optimisticEntriesPerChunk);

        foreach (var entry in entries)
        {
            current.Add(entry);

            // Split chunk when we reach optimistic size OR if entry is unusually large
            if (current.Count >= optimisticEntriesPerChunk || entry.Length > 10000)
            {
                if (current.Count > 0)
                {
                    chunks.Add(current);
                    _logger.LogDebug("Created optimistic chunk with {LineCount} entries", current.Count);
                    current = [];
                }
            }
        }

        // Add final chunk if it contains data
        if (current.Count > 0)
        {
            // The remainder that is smaller than the target becomes the last chunk, so every entry
            // lands in exactly one chunk in its original order.
            chunks.Add(current);
            _logger.LogDebug("Created final optimistic chunk with {LineCount} entries", current.Count);
        }

        return chunks;
    }

    /// <summary>
    /// Process a chunk with aggressive fallback splitting if token limits are hit.
    /// </summary>
    private async Task<string> ProcessChunkWithFallback(
        AiDiagnosticsSettingsModel cfg, List<string> chunk, CancellationToken cancellationToken)
    {
        // Recursion ends at single lines. These are never split further and instead fall back to a
        // truncated excerpt.
        if (chunk.Count == 1)
        {
            // Single entry - process it directly (with snippet fallback if needed)
            return await ProcessSingleLineChunk(cfg, chunk[0], cancellationToken);
        }

        var joinedChunk = string.Join("\n", chunk);

        try
        {
            // Attempt to process the chunk as-is
            _logger.LogDebug("Attempting to process chunk with {LineCount} lines ({CharCount} chars)", chunk.Count, joinedChunk.Length);

            // Transient HTTP and timeout errors are retried around the model call. A context-limit
            // error surfaces to the filter below, after any retries that apply to its exception
            // type.
            var result = await _retryPolicy.ExecuteAsync(async ct =>
                await AnalyzeWithAiAsync(cfg, joinedChunk, ct), cancellationToken);

            _logger.LogDebug("Successfully processed chunk with {LineCount} lines", chunk.Count);

            return result;
        }
        catch (Exception ex) when (IsTokenLimitException(ex))
        {
            // Only errors whose message looks like a context or token limit lead to splitting. Any
            // other exception propagates to AnalyzeInChunksAsync.
            _logger.LogDebug("Token limit exceeded for chunk with {LineCount} lines, splitting in half", chunk.Count);

            // Split the chunk in half and process recursively
            var mid = chunk.Count / 2;

            var firstHalf = chunk.Take(mid).ToList();
            var secondHalf = chunk.Skip(mid).ToList();

            // Process both halves in parallel but handle each with fallback
            var task1 = ProcessChunkWithFallback(cfg, firstHalf, cancellationToken);
            // Both halves call the model concurrently. Because each level of splitting doubles the
            // calls, a large chunk that keeps failing can produce many requests and merges.
            var task2 = ProcessChunkWithFallback(cfg, secondHalf, cancellationToken);

            var results = await Task.WhenAll(task1, task2);

            // Combine the summaries
            var combinedSummaries = new List<string> { results[0], results[1] };

            // Every successful split adds one merge call. The merge result replaces the two half
            // summaries.
            return await CombinePartialSummariesAsync(cfg, combinedSummaries, cancellationToken);
        }
    }

    /// <summary>
    /// Process a single line chunk with snippet fallback if it's still too large.
    /// </summary>
    private async Task<string> ProcessSingleLineChunk(
        AiDiagnosticsSettingsModel cfg, string singleLine, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogDebug("Processing single line ({CharCount} chars)", singleLine.Length);

            // The same retry policy applies here as for multi-line chunks.
            var result = await _retryPolicy.ExecuteAsync(async ct =>
                await AnalyzeWithAiAsync(cfg, singleLine, ct), cancellationToken);

            return result;
        }
        catch (Exception ex) when (IsTokenLimitException(ex))
        {
            _logger.LogDebug("Single line too large ({CharCount} chars), creating fallback snippet", singleLine.Length);

            // Last resort: create a minimal analysis
            var fallbackAnalysis = await CreateFallbackSummaryAsync(singleLine);

            return fallbackAnalysis;
        }
    }

    /// <summary>
    /// Determines if an exception is due to token/context limits.
    /// </summary>
    private static bool IsTokenLimitException(Exception ex)
    {
        // Recognises context and token limit errors only by matching phrases in the message,
        // without regard to case. An error with different wording is not treated as a token limit.
        var message = ex.Message;

        return message.Contains("context_length_exceeded", StringComparison.OrdinalIgnoreCase) || message.Contains("maximum context length", StringComparison.OrdinalIgnoreCase) || message.Contains("token limit", StringComparison.OrdinalIgnoreCase) || message.Contains("context window", StringComparison.OrdinalIgnoreCase) || message.Contains("too many tokens", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Asks the model to merge partial summaries, which are joined with "---" separators, into one
    /// end-user message. The merge prompt does not ask for a STATUS_ prefix.
    /// </summary>
    private async Task<string> CombinePartialSummariesAsync(AiDiagnosticsSettingsModel cfg, List<string> partialSummaries, CancellationToken cancellationToken)
    {
        var joinedSummaries = "Merge these partial summaries into a single analysis:\n\n" +
                             string.Join("\n\n---\n\n", partialSummaries);

        var messages = new List<ChatMessage>
        {
            new(ChatRole.System, @"You are an AI diagnostics assistant whose audience is non-technical end users.
You have several partial summaries of technical log issues.
Your Task:

Merge the partial summaries into one clear, unified message (under 200 words total)
What Went Wrong: Explain the issue in plain language from the user's perspective

Example: ""You can't log in right now""


Why It Matters: Tell them the impact on their ability to use the application

Example: ""Without logging in, you can't access your reports""


Next Steps: Provide simple, actionable guidance

Prioritize easy solutions first (wait, retry, refresh)
Include support contact: support@helpdesk.example
Use encouraging, helpful language



Important:

Audience: Non-technical users only
Tone: Friendly, empathetic, Use an active voice and reassuring
Avoid: Technical jargon, error codes, developer details
Focus: User experience and practical solutions

If multiple different issues appear in the summaries, prioritize the most impactful one or group related issues together logically."),
            new(ChatRole.User, joinedSummaries)
        };

        var options = new ChatOptions
        {
            ModelId = cfg.DeploymentOrModel,
            MaxOutputTokens = Math.Min(cfg.GetMaxTokens(), 512), // Cap final summary
            Temperature = cfg.GetTemperature()
        };

        var chatClient = _chatClientFactory.GetChatClient();

        // Retried with the same policy as the chunk calls. A failure that remains propagates to
        // the caller.
        var response = await _retryPolicy.ExecuteAsync(async ct =>
            await chatClient.GetResponseAsync(messages, options, ct), cancellationToken);

        return response.Text?.Trim() ?? "No combined analysis available";
    }

    /// <summary>
    /// Makes one model call with no retry of its own; the callers wrap it in _retryPolicy. The
    /// STATUS_ERROR or STATUS_WARNING prefix the prompt demands is what DetermineStatus reads
    /// first.
    /// </summary>
    private async Task<string> AnalyzeWithAiAsync(AiDiagnosticsSettingsModel cfg, string payload, CancellationToken cancellationToken)
    {
        var systemPrompt = @"You are an AI diagnostics assistant for non-technical end users. 

CRITICAL: You must start your response with exactly one of these status indicators:
- STATUS_ERROR: (if any log entry has ""Level"":""Error"")
- STATUS_WARNING: (if all log entries are ""Level"":""Warning"")

After the status indicator, provide a concise analysis (under 200 words) with three parts:

1. **What Went Wrong**
   • Identify the most critical issue from the log entries
   • Explain in simple, non-technical language
   • Focus on user impact, not technical details

2. **Why It Matters**
   • Describe how this affects the user's ability to use the application
   • Be specific about what functionality is impacted

3. **Next Steps**
   • Provide simple, actionable advice
   • Start with easy solutions (refresh, retry, wait)
   • Include support contact: support@helpdesk.example
   • Use encouraging, helpful language

Important Guidelines:
• Audience: Non-technical end users only
• Tone: Friendly, empathetic, and reassuring
• Avoid: Technical jargon, error codes, internal system details
• Focus: User experience and practical solutions

Remember: Always start with STATUS_ERROR or STATUS_WARNING based on the actual log levels in the entries.";

        var userPrompt = $"Analyze these log entries:\n\n{payload}";

        var messages = new List<ChatMessage>
        {
            new(ChatRole.System, systemPrompt),
            new(ChatRole.User, userPrompt)
        };

        var options = new ChatOptions
        {
            ModelId = cfg.DeploymentOrModel,
            MaxOutputTokens = cfg.GetMaxTokens(),
            Temperature = cfg.GetTemperature()
        };

        var chatClient = _chatClientFactory.GetChatClient();

        // The caller's retry delegate passes its own token here. That lets the policy's
        // cancellation reach the request.
        var response = await chatClient.GetResponseAsync(messages, options, cancellationToken);

        // A null response text becomes a placeholder string. DetermineStatus then falls back to
        // the log severity for it.
        return response.Text?.Trim() ?? "No analysis available";
    }

    private static Task<string> CreateFallbackSummaryAsync(string shortPayload)
    {
        // Keeps the first 200 characters. Example: a 15,000-character line becomes 200 characters
        // plus "...".
        var snippet = shortPayload.Length <= 200
            ? shortPayload
            : shortPayload.Substring(0, 200) + "...";

        // The fixed STATUS_ERROR prefix makes DetermineStatus report Error when this excerpt is
        // the only summary.
        return Task.FromResult($"STATUS_ERROR\n\n**Log Excerpt**: {snippet}");
    }

    /// <summary>
    /// Determines the highest severity status from log entries based on their log levels.
    /// </summary>
    private static ResourceStatusCodeDto DetermineHighestSeverityFromLogs(List<LogEntryWrapper> entries)
    {
        var hasError = false;
        var hasWarning = false;

        foreach (var entry in entries)
        {
            var normalizedLevel = entry.Level?.ToLowerInvariant();

            // Fatal counts as error and warn counts as warning. Levels are compared without regard
            // to case.
            if (normalizedLevel == "error" || normalizedLevel == "fatal")
            {
                hasError = true;
            }
            else if (normalizedLevel == "warning" || normalizedLevel == "warn")
            {
                hasWarning = true;
            }
        }

        // Any single error or fatal entry outranks all warnings.
        if (hasError)
        {
            return ResourceStatusCodeDto.Error;
        }

        if (hasWarning)
        {
            return ResourceStatusCodeDto.Warning;
        }

        // Returned only when no entry has a warning or error level. That case does not arise for
        // entries from ReadNewLinesFromFileAsync.
        return ResourceStatusCodeDto.OK;
    }

    private static ResourceStatusCodeDto DetermineStatus(string analysis, ResourceStatusCodeDto logSeverity)
    {
        // An empty analysis carries no signal, so the severity from the log levels decides.
        if (string.IsNullOrWhiteSpace(analysis))
        {
            return logSeverity;
        }

        var trimmedAnalysis = analysis.TrimStart();

        // The model's own prefix wins over the log levels. Leading whitespace is ignored and case
        // does not matter.
        if (trimmedAnalysis.StartsWith("STATUS_ERROR", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceStatusCodeDto.Error;
        }

        if (trimmedAnalysis.StartsWith("STATUS_WARNING", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceStatusCodeDto.Warning;
        }

        // If status indicators are missing, fall back to log severity when it's not OK
        if (logSeverity == ResourceStatusCodeDto.Error || logSeverity == ResourceStatusCodeDto.Warning)
        {
            return logSeverity;
        }

        // Legacy fallback: check for keyword-based severity analysis
        var txt = analysis.ToLowerInvariant();

        // Keyword checks apply only when the log severity is OK. Error words are tested before
        // warning words, so the text "the job failed; potential issue" gives Error.
        if (new[] { "critical", "failure", "exception", "fatal", "crash", "failed" }.Any(k => txt.Contains(k)))
        {
            return ResourceStatusCodeDto.Error;
        }

        if (new[] { "warning", "issue", "potential", "concern" }.Any(k => txt.Contains(k)))
        {
            return ResourceStatusCodeDto.Warning;
        }

        return ResourceStatusCodeDto.OK;
    }

    /// <summary>
    /// Compares a log line's level against a minimum severity threshold.
    /// Returns true if the log level is at or above the threshold.
    /// </summary>
    private static bool IsSeverityAtOrAbove(string? logLevel, string minLevel)
    {
        // Compares numeric ranks. Example: "Error" is 4 and "warning" is 3, so it passes; "Info"
        // is 2 and fails; an unknown level is -1 and always fails.
        return GetSeverityRank(logLevel) >= GetSeverityRank(minLevel);
    }

    private static string ComputeHash(string input)
    {
        // An empty input gives an empty string, the same value as "no payload analysed yet" in
        // _lastPayloadHash.
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        using var sha = SHA256.Create();

        var bytes = System.Text.Encoding.UTF8.GetBytes(input);
        var hashBytes = sha.ComputeHash(bytes);

        // The hash is a Base64 SHA-256 of the UTF-8 bytes. It is compared only for equality
        // against the previous payload.
        return Convert.ToBase64String(hashBytes);
    }

    /// <summary>
    /// Persists the current file offsets to Settings.json via the save-protected settings service.
    /// </summary>
    private async Task PersistOffsetsAsync()
    {
        try
        {
            // A new scope is created on each call so the scoped options snapshot reflects the
            // current settings file.
            using var scope = _serviceScopeFactory.CreateScope();
            
            var settings = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value;
            
            // Only the Offsets property of the snapshot is changed. All other settings are saved
            // back as the snapshot read them.
            settings.Offsets = new Dictionary<string, long>(_fileOffsets);
            
            var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            await saveSettingsService.SaveAsync(settings).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failed save is logged and swallowed. The in-memory offsets stay advanced, so a
            // restart before the next good save rereads those bytes.
            _logger.LogWarning(ex, "Failed to persist offsets to Settings.json");
        }
    }

    private static async Task DelayWithJitter(TimeSpan baseDelay, CancellationToken cancellationToken)
    {
        // Jitter falls between -10% and +10%. Example: a 60 s base waits between 54 s and 66 s.
        double jitter = Random.Shared.NextDouble() * 0.2 - 0.1;
        double delayMs = baseDelay.TotalMilliseconds * (1 + jitter);

        // Jitter alone cannot make a positive base negative. This guard only changes anything when
        // the base delay is already negative.
        if (delayMs < 0)
        {
            delayMs = baseDelay.TotalMilliseconds;
        }

        // Cancelling the token ends the wait early with an OperationCanceledException.
        await Task.Delay(TimeSpan.FromMilliseconds(delayMs), cancellationToken);
    }

    /// <summary>
    /// Returns every problem found, not just the first. An empty list means the settings can be
    /// used; the provider is expected to be lower-cased already.
    /// </summary>
    private static List<string> ValidateConfiguration(AiDiagnosticsSettingsModel cfg, string? provider)
    {
        var errors = new List<string>();

        // A model or deployment name is required for every provider.
        if (string.IsNullOrWhiteSpace(cfg.DeploymentOrModel))
        {
            errors.Add("Model/Deployment name is required");
        }

        switch (provider)
        {
            case "azure":
            case "azureopenai":
                if (string.IsNullOrWhiteSpace(cfg.Endpoint))
                {
                    errors.Add("Endpoint is required for Azure OpenAI");
                }

                if (string.IsNullOrWhiteSpace(cfg.ApiKey))
                {
                    errors.Add("API Key is required for Azure OpenAI");
                }

                break;
            case "openai":
                if (string.IsNullOrWhiteSpace(cfg.ApiKey))
                {
                    errors.Add("API Key is required for OpenAI");
                }

                break;
            case "ollama":
                if (string.IsNullOrWhiteSpace(cfg.Endpoint))
                {
                    errors.Add("Endpoint is required for ollama");
                }

                break;
            // A null, empty or unrecognised provider ends up here. The message shows the provider
            // as originally configured, before lower-casing.
            default:
                errors.Add("Unsupported provider: " + cfg.Provider);
                break;
        }

        return errors;
    }

    #endregion
}
