/*
 * Periodically scans JSON log files in a DiagnosticsFiles folder under the application base
 * directory and reads only warning-or-higher entries appended since each file's saved byte offset.
 * A chat model turns those entries into a plain-language health message. GetDataAsync limits work
 * to once per configured interval and validates provider settings, then
 * ProcessAllDiagnosticLogFilesAsync reads the files, sorts entries by time and hashes the joined
 * lines to skip a repeat payload. AnalyzeInChunksAsync and ProcessChunkWithFallback send the lines
 * in chunks, halving a chunk on token-limit errors and merging partial answers with a second model
 * call. DetermineStatus picks the final status, and every outcome is written to the channel
 * through the shared AIDiagnosticsResult. Per-file offsets live in a concurrent dictionary and are
 * saved back to settings after each file read.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.LogFileParser.Extensions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

using Polly;
using Polly.Retry;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// AI-powered diagnostics monitoring data collector
/// </summary>
public class AiDiagnosticsMonitoringDataCollector(
    ILogger<AiDiagnosticsMonitoringDataCollector> logger,
    IOptions<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOption,
    IChatClientFactory chatClientFactory,
    AIDiagnosticsResult aIDiagnosticsResult,
    IServiceScopeFactory serviceScopeFactory) : IDataCollector<MonitorUnionType, AiDiagnosticsSettingsModel>
{
    private readonly ILogger<AiDiagnosticsMonitoringDataCollector> _logger = logger;
    /// <summary>
    /// Settings in use for each pass; Reload swaps the whole object, so a pass reads whichever
    /// instance was current when it fetched this field.
    /// </summary>
    private AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOption.Value;
    /// <summary>
    /// Byte offsets keyed by file name only, not full path, seeded from the persisted Offsets map
    /// so reading resumes where an earlier run stopped.
    /// </summary>
    private ConcurrentDictionary<string, long> _fileOffsets = aiDiagnosticsSettingsModelOption.Value.Offsets is not null
        ? new ConcurrentDictionary<string, long>(aiDiagnosticsSettingsModelOption.Value.Offsets)
        : [];
    /// <summary>
    /// A null factory fails at construction rather than on the first model call.
    /// </summary>
    private IChatClientFactory _chatClientFactory = chatClientFactory ?? throw new ArgumentNullException(nameof(chatClientFactory));
    /// <summary>
    /// One shared result instance is passed to every channel write, and its IsPersistentError and
    /// Analysis members are read when no new entries appear.
    /// </summary>
    private readonly AIDiagnosticsResult _aIDiagnosticsResult = aIDiagnosticsResult;
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private bool _initialCollectionComplete;
    /// <summary>
    /// SHA-256 text of the last payload sent for analysis; empty means nothing is remembered, so
    /// the next non-empty payload is always analyzed.
    /// </summary>
    private string _lastPayloadHash = string.Empty;
    /// <summary>
    /// Starts at MinValue, so the first call always passes the interval gate in GetDataAsync.
    /// </summary>
    private DateTime _lastProcessedTime = DateTime.MinValue;

    /// <summary>
    /// Retries only HttpRequestException and TaskCanceledException, up to 3 times, waiting
    /// 2^(attempt+1) seconds: 2 s, 4 s, then 8 s. Token-limit and other errors are not retried and
    /// reach the callers' catch filters.
    /// </summary>
    private readonly ResiliencePipeline _retryPolicy = new ResiliencePipelineBuilder()
        .AddRetry(new RetryStrategyOptions
        {
            ShouldHandle = new PredicateBuilder()
                .Handle<HttpRequestException>()
                .Handle<TaskCanceledException>(),
            MaxRetryAttempts = 3,
            DelayGenerator = args =>
                new ValueTask<TimeSpan?>(TimeSpan.FromSeconds(Math.Pow(2, args.AttemptNumber + 1))),
            OnRetry = args =>
            {
                // AttemptNumber is zero-based, so the logged retry count starts at 1.
                logger.LogWarning(args.Outcome.Exception,
                    "Transient LLM error on retry {RetryCount}. Waiting {DelaySeconds}s before next attempt.",
                    args.AttemptNumber + 1, args.RetryDelay.TotalSeconds);
                return default;
            }
        })
        .Build();

    /// <summary>
    /// [DataCollector] Retrieves and processes log file data for AI-based analysis, and writes results to the channel.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="stoppingToken"></param>
    /// <returns></returns>
    public async Task<bool> GetDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken stoppingToken)
    {
        // Taken once and reused as the timestamp for every write in this pass and as the new
        // last-processed time.
        var startTime = DateTime.UtcNow;

        try
        {
            var dataWritten = 0;

            // Skips all work until the interval has elapsed since the last processed pass.
            // Example: with a 60 s interval and a last run 45 s ago, the method returns false
            // without writing or delaying.
            if (startTime - _lastProcessedTime >= TimeSpan.FromSeconds(_aiDiagnosticsSettingsModel.GetIntervalInSeconds()))
            {
                // Disabled returns false before any write, so no status is produced while the
                // feature is off.
                if (!_aiDiagnosticsSettingsModel.Enabled)
                {
                    _logger.LogDebug("AI Diagnostics is disabled. Setting cache to indicate feature is disabled.");
                    return false;
                }

                // Lowercased so ValidateConfiguration can match provider names case-insensitively;
                // null stays null.
                var provider = _aiDiagnosticsSettingsModel.Provider?.ToLowerInvariant();
                if (string.IsNullOrWhiteSpace(provider))
                {
                    // A blank provider reports an unavailable status and records the time, and
                    // execution then continues into validation below.
                    await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                        _aIDiagnosticsResult,
                        _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                        "AI Diagnostics provider is not configured.",
                        Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_UNAVAILABLE,
                        startTime
                    ).ConfigureAwait(false);

                    Interlocked.Exchange(ref dataWritten, 1);

                    _lastProcessedTime = startTime;
                }

                // Collects every missing setting at once, so the log lists all problems rather
                // than only the first.
                var configErrors = ValidateConfiguration(_aiDiagnosticsSettingsModel, provider!);
                if (configErrors.Any())
                {
                    _logger.LogWarning("AI Diagnostics is not properly configured: {Errors}. Sleeping 60s.", string.Join(", ", configErrors));
                    return dataWritten > 0;
                }

                // Does the reading, analysis and channel writes. Its result only tells whether
                // something was written.
                var processingResult = await ProcessAllDiagnosticLogFilesAsync(writer, _aiDiagnosticsSettingsModel, startTime, stoppingToken);

                // Recorded after processing completes, so a pass that throws leaves the old time
                // and is retried on the next call once the delay below finishes.
                _lastProcessedTime = startTime;

                if (processingResult)
                {
                    Interlocked.Exchange(ref dataWritten, 1);
                }
            }

            // The try block returns here on every non-throwing path, so the delay at the end runs
            // only after the general catch.
            return dataWritten > 0;
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            // Cancellation requested by the host propagates, so the caller's loop can stop without
            // an error status being written.
            _logger.LogDebug("AI Diagnostics was cancelled.");
            throw; // Re-throw to maintain cancellation semantics
        }
        catch (Exception ex)
        {
            // Any other failure is turned into an error status on the channel, followed by a
            // jittered wait of one interval.
            _logger.LogError(ex, "AI Diagnostics processing failed");

            await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                _aIDiagnosticsResult,
                _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                "AI Diagnostics processing failed: " + ex.Message,
                Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR,
                startTime
            ).ConfigureAwait(false);
        }

        // After a failure, wait before the next iteration
        var intervalSeconds = TimeSpan.FromSeconds(_aiDiagnosticsSettingsModel.GetIntervalInSeconds());
        // Waits about one interval (±10%) before returning true, so a repeated failure is not
        // retried in a tight loop.
        await DelayWithJitter(intervalSeconds, stoppingToken);
        return true;
    }

    /// <summary>
    /// Reloads configuration settings for AI-based monitoring data collection.
    /// </summary>
    /// <param name="aiDiagnosticsSettingsModel"></param>
    /// <param name="stoppingToken"></param>
    public void Reload(AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel, CancellationToken stoppingToken)
    {
        // Offsets and the stored payload hash are kept, so a reload does not re-read lines that
        // were already processed.
        _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModel;
    }

    /// <summary>
    /// Resets the last processed time for AI-based monitoring data collection when a resource is reloaded.
    /// </summary>
    /// <param name="Id"></param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Clears the interval gate so the next GetDataAsync call processes immediately; the Id
        // argument is not consulted.
        _lastProcessedTime = DateTime.MinValue;
    }

    /// <summary>
    /// Returns true when a status was written to the channel. It returns false when the log folder
    /// is missing or when the payload matches the previous one.
    /// </summary>
    private async Task<bool> ProcessAllDiagnosticLogFilesAsync(
        ChannelWriter<MonitorUnionType> writer,
        AiDiagnosticsSettingsModel cfg,
        DateTime startTime,
        CancellationToken cancellationToken)
    {
        var wroteData = false;

        // Logs are looked up relative to the application base directory, not the working
        // directory.
        var logDir = Path.Combine(AppContext.BaseDirectory, "DiagnosticsFiles");
        if (!Directory.Exists(logDir))
        {
            _logger.LogWarning("Log directory not found: {Dir}", logDir);
            return wroteData;
        }

        // Newest file first by last write time, so Take(1) below picks the file currently being
        // written.
        var diagnosticsFilePathArray = Directory
            .GetFiles(logDir, "diagnostic.log*.json")
            .Select(f => new FileInfo(f))
            .OrderByDescending(fi => fi.LastWriteTime)
            .Select(fi => fi.FullName)
            .ToArray();

        // An existing but empty folder counts as healthy and reports OK.
        if (diagnosticsFilePathArray.Length == 0)
        {
            await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                _aIDiagnosticsResult,
                _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                "No new errors or warnings detected.",
                Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_OK,
                startTime
            ).ConfigureAwait(false);

            wroteData = true;
            _logger.LogWarning("No 'diagnostic.log*.json' files found in '{Dir}'", logDir);
            return wroteData;
        }

        // Choose a single file or all, based on configuration
        string[] filesToProcess;
        // ReadAllLogFiles reads every matching file, each from its own offset; otherwise only the
        // newest file is read and the offsets of older files stay as they were.
        if (cfg.ReadAllLogFiles)
        {
            filesToProcess = diagnosticsFilePathArray;
            _logger.LogDebug("Reading all {Count} log files: {Files}", filesToProcess.Length,
                string.Join(", ", filesToProcess.Select(Path.GetFileName)));
        }
        else
        {
            // The array is non-empty here because the empty case returned above.
            filesToProcess = [.. diagnosticsFilePathArray.Take(1)];
            _logger.LogDebug("Reading only the most recently modified log file: {File}", Path.GetFileName(filesToProcess[0]));
        }

        // ===== STEP 1: Read all new lines from all chosen log files =====
        var allNewEntries = new List<LogEntryWrapper>();

        // Each read advances and persists that file's offset, so its lines are not returned again
        // by later passes unless the file shrinks.
        foreach (var filePath in filesToProcess)
        {
            var fileEntries = await ReadNewLinesFromFileAsync(filePath, cancellationToken);
            allNewEntries.AddRange(fileEntries);
        }

        // ===== STEP 2: If no new lines at all, handle “no changes” logic =====
        if (allNewEntries.Count == 0)
        {
            // Clearing the hash means the same content arriving after a quiet pass is analyzed
            // again rather than skipped.
            _lastPayloadHash = string.Empty;

            // If a persistent error still exists, resend it so LKV stays healthy/visible
            if (_aIDiagnosticsResult.IsPersistentError)
            {
                // When the shared result carries a persistent error, the previous analysis is
                // re-sent with an error status instead of an all-clear.
                await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                    _aIDiagnosticsResult,
                    _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                    _aIDiagnosticsResult.Analysis!, // same analysis string
                    Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR,
                    startTime
                ).ConfigureAwait(false);

                wroteData = true;
                _logger.LogDebug("No new warning/error lines detected, but persistent error state remains.");
            }
            else
            {
                // Normal “all clear” path
                await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                    _aIDiagnosticsResult,
                    _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                    "No new errors or warnings detected.",
                    Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_OK,
                    startTime
                ).ConfigureAwait(false);

                wroteData = true;
            }

            _logger.LogDebug("No new warning/error lines across {FileCount} file(s).", filesToProcess.Length);
            return wroteData;
        }

        // ===== STEP 3: Sort all new entries by timestamp and build a single payload =====

        // Sort by LogEntry.Timestamp – oldest to newest
        var sortedEntries = allNewEntries
            .OrderBy(e => e.Timestamp)
            .ToList();

        // OrderBy is stable, so entries with equal timestamps keep the order of the newest-first
        // file reads.
        var sortedRawLines = sortedEntries.Select(e => e.RawLine).ToList();

        // Determine highest severity from logs themselves
        var highestLogSeverity = DetermineHighestSeverityFromLogs(sortedEntries);

        // Build single combined payload
        var combinedPayload = string.Join("\n", sortedRawLines);
        // ComputeHash of the newline-joined raw lines; the payload is never empty here because
        // blank lines were filtered during reading.
        var combinedHash = ComputeHash(combinedPayload);

        // An identical payload returns false without writing anything to the channel.
        if (combinedHash == _lastPayloadHash)
        {
            _logger.LogDebug("Combined payload unchanged; skipping LLM call.");
            return wroteData;
        }

        // Stored before analysis, so if the model call fails, an identical payload on a later pass
        // is still skipped.
        _lastPayloadHash = combinedHash;

        // One summary is used as-is; several are merged by a further model call. DetermineStatus
        // then prefers a status prefix in the final text and otherwise uses the log severity,
        // which is error or warning here because reading keeps only those levels.
        try
        {
            // Analyze the sorted entries in optimistic chunks
            var partialSummaries = await AnalyzeInChunksAsync(cfg, sortedRawLines, cancellationToken);

            // Combine chunk summaries into one final LLM analysis if needed
            var combinedAnalysis = partialSummaries.Count == 1
                ? partialSummaries[0]
                : await CombinePartialSummariesAsync(cfg, partialSummaries, cancellationToken);

            // Combine LLM status with deterministic log severity
            var finalStatus = DetermineStatus(combinedAnalysis, highestLogSeverity);

            _logger.LogDebug("LLM analysis succeeded with status {Status} on {Count} new lines from {FileCount} file(s). Highest log severity: {HighestSeverity}",
                finalStatus, sortedRawLines.Count, filesToProcess.Length, highestLogSeverity);

            await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                _aIDiagnosticsResult,
                _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                combinedAnalysis!,
                finalStatus,
                startTime
            ).ConfigureAwait(false);

            wroteData = true;
        }
        catch (Exception ex)
        {
            // The error status carries the exception message but leaves the stored hash and
            // offsets as they were.
            _logger.LogError(ex, "LLM analysis failed for combined entries.");

            // For failures, report ERROR but do NOT alter severity based on it
            await writer.WriteDataToTheChannelAsync<AIDiagnosticsResult>(
                _aIDiagnosticsResult,
                _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                $"AI analysis failed: {ex.Message}",
                Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR,
                startTime
            ).ConfigureAwait(false);

            wroteData = true;
        }

        return wroteData;
    }

    /// <summary>
    /// Reads new log lines from a file, starting from the last offset, and parses them into  <see cref="LogEntryWrapper"/> objects
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<List<LogEntryWrapper>> ReadNewLinesFromFileAsync(string filePath, CancellationToken cancellationToken)
    {
        // Collects only warning-or-higher entries newer than ClearTime; an empty list means
        // nothing new was found or the file could not be read.
        var result = new List<LogEntryWrapper>();

        try
        {
            var fi = new FileInfo(filePath);
            // Missing keys default to 0, so a file seen for the first time is read from its start.
            var previousPosition = _fileOffsets.GetValueOrDefault(fi.Name, 0L);

            // If file doesn't exist, remove offset entry (if any) and skip
            if (!fi.Exists)
            {
                // Offsets are persisted only when an entry was actually removed.
                if (_fileOffsets.TryRemove(fi.Name, out _))
                {
                    await PersistOffsetsAsync().ConfigureAwait(false);
                }
                return result;
            }

            // Reset if file was rotated or truncated
            if (fi.Length < previousPosition)
            {
                // Example: a saved offset of 5000 with a 1200-byte file means the file was
                // replaced or cut, so reading restarts at byte 0.
                _logger.LogDebug("File '{FilePath}' was truncated/rotated. Resetting offset to 0.", filePath);
                previousPosition = 0L;
            }

            // Nothing new to read
            if (fi.Length <= previousPosition)
            {
                // Equal length means no bytes were appended since the last read.
                return result;
            }

            // These sharing flags let the logging process keep appending to, renaming or deleting
            // the file while it is open here.
            await using var fs = new FileStream(filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete,
                bufferSize: 4096,
                useAsync: true);

            // The reader is created after the seek, so decoding starts at the saved byte offset.
            fs.Seek(previousPosition, SeekOrigin.Begin);
            var buffer = new byte[fi.Length - previousPosition];
            await fs.ReadExactlyAsync(buffer, cancellationToken);
            // Only bytes up to the last newline are decoded; a line still being written is left
            // for a later pass.
            var completeLength = Array.LastIndexOf(buffer, (byte)'\n') + 1;
            using var reader = new StreamReader(new MemoryStream(buffer, 0, completeLength), Encoding.UTF8, detectEncodingFromByteOrderMarks: false);

            while (!reader.EndOfStream)
            {
                // Checked once per line, so a long file can be abandoned between lines.
                cancellationToken.ThrowIfCancellationRequested();

                var line = await reader.ReadLineAsync(cancellationToken);

                // Blank lines are skipped before parsing, so they never produce a JSON warning.
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                try
                {
                    // Each line is parsed independently, so a JsonException affects only that
                    // line.
                    var logEntry = JsonSerializer.Deserialize<LogEntry>(line, _jsonOptions);

                    // Only process warning, error, fatal
                    if (logEntry != null && IsSeverityAtOrAbove(logEntry.Level, "warning"))
                    {
                        // The level filter keeps warning, warn, error and fatal in any casing; a
                        // missing or unrecognized level scores -1 and is dropped.
                        var ts = logEntry.Timestamp;          // DateTimeOffset
                        // Entries at or before a parsable ClearTime are dropped. An empty or
                        // unparsable ClearTime leaves MinValue, so no entry is dropped by time.
                        var clearTimeString = _aiDiagnosticsSettingsModel.ClearTime;
                        var clearTime = DateTimeOffset.MinValue;
                        if (!string.IsNullOrWhiteSpace(clearTimeString) && !DateTimeOffset.TryParse(clearTimeString, out clearTime))
                        {
                            clearTime = DateTimeOffset.MinValue; // Clear all logs
                        }

                        if (ts <= clearTime)
                            continue;

                        // The raw line is kept verbatim because it becomes both the model prompt
                        // text and the hashed payload.
                        result.Add(new LogEntryWrapper(ts, line, logEntry.Level ?? "Unknown"));
                    }
                }
                catch (JsonException ex)
                {
                    // Only the first 100 characters go into the log, followed by "...", to keep
                    // log entries short.
                    _logger.LogWarning(ex,
                        "Malformed JSON in file '{FilePath}', skipping line (truncated to 100 chars): {Snippet}",
                        filePath, line.Length > 100 ? line[..100] + "..." : line);
                }
            }

            // Save new offset
            var newPosition = previousPosition + completeLength;
            // The new offset is the end of the last complete line read, stored under the file
            // name.
            _fileOffsets[fi.Name] = newPosition;

            // Persisted after every successful read, so a restart resumes from here.
            await PersistOffsetsAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Any other failure leaves the offset unchanged and returns the entries collected up
            // to that point.
            _logger.LogWarning(ex, "Error reading log file '{FilePath}'", filePath);
        }

        return result;
    }

    /// <summary>
    /// Analyzes log entries in optimistic chunks, handling token limits through intelligent fallback
    /// </summary>
    private async Task<List<string>> AnalyzeInChunksAsync(
        AiDiagnosticsSettingsModel cfg,
        List<string> errorEntries,
        CancellationToken cancellationToken)
    {
        // With no entries there are no chunks and no model calls.
        if (errorEntries.Count == 0)
            return [];

        // Chunks keep the sorted order of the entries.
        var chunks = CreateOptimisticChunks(errorEntries, cfg.GetMaxTokens());

        _logger.LogDebug("Created {ChunkCount} optimistic chunks from {EntryCount} log entries",
                        chunks.Count, errorEntries.Count);

        var partialSummaries = new List<string>();

        // Chunks run one after another. A failing chunk becomes placeholder text, so the other
        // chunks still contribute to the merge.
        foreach (var chunk in chunks)
        {
            try
            {
                var summary = await ProcessChunkWithFallback(cfg, chunk, cancellationToken);
                partialSummaries.Add(summary);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to process chunk with {LineCount} lines", chunk.Count);

                // Add a placeholder summary for the failed chunk
                partialSummaries.Add($"**Error**: Failed to analyze {chunk.Count} log entries: {ex.Message}");
            }
        }

        return partialSummaries;
    }

    /// <summary>
    /// Creates optimistic chunks - tries to maximize lines per chunk initially
    /// </summary>
    private List<List<string>> CreateOptimisticChunks(List<string> entries, int maxTokens)
    {
        // Calculate target lines per chunk but cap it reasonably
        var optimisticLinesPerChunk = Math.Max(5, Math.Min(15, entries.Count / 4));


        // The target is count/4 clamped to 5..15. Example: 100 entries give 15 per chunk, 40 give
        // 10, and 12 give 5.
        _logger.LogDebug("Starting with optimistic target of {TargetEntries} entries per chunk", optimisticLinesPerChunk);

        var chunks = new List<List<string>>();
        var currentChunk = new List<string>();

        // A line longer than 10000 characters closes the current chunk right after being added.
        // Example: with target 5, a long third line yields a 3-line chunk.
        foreach (var entry in entries)
        {
            currentChunk.Add(entry);

            // If we've hit our optimistic target, start a new chunk
            if (currentChunk.Count >= optimisticLinesPerChunk || entry.Length > 10000)
            {
                if (currentChunk.Count > 0)
                {
                    chunks.Add(currentChunk);
                    _logger.LogDebug("Created optimistic chunk with {LineCount} entries", currentChunk.Count);
                    currentChunk = [];
                }
            }
        }

        // Add any remaining entries
        if (currentChunk.Count > 0)
        {
            // The last partial chunk may be smaller than the target.
            chunks.Add(currentChunk);
            _logger.LogDebug("Created final optimistic chunk with {LineCount} entries", currentChunk.Count);
        }

        return chunks;
    }

    /// <summary>
    /// Processes a chunk with fallback strategy if token limits are exceeded
    /// </summary>
    private async Task<string> ProcessChunkWithFallback(AiDiagnosticsSettingsModel cfg, List<string> chunk, CancellationToken cancellationToken)
    {
        // Single lines never split further; they fall back to a truncated excerpt instead.
        if (chunk.Count == 1)
        {
            // Single line - process it on its own, with a fallback snippet if it is too big
            var singleLineResult = await ProcessSingleLineChunk(cfg, chunk[0], cancellationToken);
            return singleLineResult;
        }

        // Lines are joined with newlines to form one prompt.
        var joinedChunk = string.Join("\n", chunk);

        try
        {
            _logger.LogDebug("Attempting to process chunk with {LineCount} lines ({CharCount} chars)",
                chunk.Count, joinedChunk.Length);

            // The retry covers only transient errors; a token-limit failure passes straight
            // through to the filters below.
            var result = await _retryPolicy.ExecuteAsync(async (ct) =>
                {
                    var response = await AnalyzeWithAiAsync(cfg, joinedChunk, ct);
                    return response;
                }, cancellationToken);

            _logger.LogDebug("Successfully processed chunk with {LineCount} lines", chunk.Count);
            return result;
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            // Listed before the token-limit filter, so cancellation wins even if the message also
            // matches a token-limit phrase.
            cancellationToken.ThrowIfCancellationRequested();
            throw;
        }
        catch (Exception ex) when (IsTokenLimitException(ex))
        {
            // Example: 7 lines split into 3 and 4. Both halves recurse concurrently, down to
            // single lines if needed.
            _logger.LogDebug("Token limit exceeded for chunk with {LineCount} lines, splitting in half", chunk.Count);

            // Split the chunk in half and process each half
            var midPoint = chunk.Count / 2;
            var firstHalf = chunk.Take(midPoint).ToList();
            var secondHalf = chunk.Skip(midPoint).ToList();

            var firstHalfTask = ProcessChunkWithFallback(cfg, firstHalf, cancellationToken);
            var secondHalfTask = ProcessChunkWithFallback(cfg, secondHalf, cancellationToken);

            // If either half fails for a reason other than token limits, the exception propagates
            // to AnalyzeInChunksAsync.
            var results = await Task.WhenAll(firstHalfTask, secondHalfTask);

            // Combine the results
            var combinedResults = new List<string> { results[0], results[1] };
            // The two half-summaries are merged by another model call, so each split adds one
            // merge request.
            var combinedResult = await CombinePartialSummariesAsync(cfg, combinedResults, cancellationToken);

            return combinedResult;
        }
    }

    /// <summary>
    /// Processes a single line chunk, creating a curated snippet if the line is too large
    /// </summary>
    private async Task<string> ProcessSingleLineChunk(AiDiagnosticsSettingsModel cfg, string singleLine, CancellationToken cancellationToken)
    {
        try
        {
            _logger.LogDebug("Processing single line ({CharCount} chars)", singleLine.Length);

            // The same retry rules apply here as for multi-line chunks.
            var result = await _retryPolicy.ExecuteAsync(async (ct) =>
            {
                var response = await AnalyzeWithAiAsync(cfg, singleLine, ct);
                return response;
            }, cancellationToken);

            return result;
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            cancellationToken.ThrowIfCancellationRequested();
            throw;
        }
        catch (Exception ex) when (IsTokenLimitException(ex))
        {
            // Even single line is too big - create fallback snippet
            _logger.LogDebug("Single line too large ({CharCount} chars), creating fallback snippet", singleLine.Length);

            // No model call is made; the line becomes a truncated excerpt marked as an error.
            var fallbackSummary = await CreateFallbackSummaryAsync(singleLine);
            return fallbackSummary;
        }
    }

    /// <summary>
    /// Determines if an exception is related to token limits
    /// </summary>
    private static bool IsTokenLimitException(Exception ex)
    {
        // Detection is by case-insensitive phrases in the exception message only, not by exception
        // type.
        var message = ex.Message;

        return message.IndexOf("context_length_exceeded", StringComparison.OrdinalIgnoreCase) >= 0 ||
               message.IndexOf("maximum context length", StringComparison.OrdinalIgnoreCase) >= 0 ||
               message.IndexOf("token limit", StringComparison.OrdinalIgnoreCase) >= 0 ||
               message.IndexOf("context window", StringComparison.OrdinalIgnoreCase) >= 0 ||
               message.IndexOf("too many tokens", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private async Task<string> CombinePartialSummariesAsync(AiDiagnosticsSettingsModel cfg, List<string> partialSummaries, CancellationToken cancellationToken)
    {
        // Summaries are separated by "---" lines so the model can tell them apart.
        var combinePrompt = "Merge these partial summaries into a single analysis:\n\n" +
                           string.Join("\n\n---\n\n", partialSummaries);

        var messages = new List<Microsoft.Extensions.AI.ChatMessage>
            {
                new(Microsoft.Extensions.AI.ChatRole.System,
                @"You are an AI diagnostics assistant whose audience is non-technical end users.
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
                new(Microsoft.Extensions.AI.ChatRole.User, combinePrompt)
            };

        // Output is capped at 512 tokens. Example: a GetMaxTokens of 2000 gives 512, and 300 gives
        // 300.
        var options = new Microsoft.Extensions.AI.ChatOptions
        {
            ModelId = cfg.DeploymentOrModel,
            MaxOutputTokens = Math.Min(cfg.GetMaxTokens(), 512),
            Temperature = cfg.Temperature
        };

        // Use IChatClient through the factory
        var chatClient = _chatClientFactory.GetChatClient();

        Microsoft.Extensions.AI.ChatResponse response;
        try
        {
            // Retry on transient exceptions with exponential backoff
            response = await _retryPolicy.ExecuteAsync(async (ct) =>
            {
                // A chat client is fetched from the factory per call and wrapped in the
                // transient-error retry.
                var r = await chatClient.GetResponseAsync(
                    messages,
                    options,
                    ct
                );
                return r;
            }, cancellationToken);
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            cancellationToken.ThrowIfCancellationRequested();
            throw;
        }

        // A null response text yields a fixed placeholder; this prompt asks for no status prefix,
        // so DetermineStatus falls back to log severity for merged text.
        return response.Text?.Trim() ?? "No combined analysis available";
    }

    private async Task<string> AnalyzeWithAiAsync(AiDiagnosticsSettingsModel cfg, string payload, CancellationToken cancellationToken)
    {
        // The required STATUS_ERROR or STATUS_WARNING prefix is what DetermineStatus looks for at
        // the start of the response.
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

        var userPrompt = "Analyze these log entries:\n\n" + payload;

        var messages = new List<Microsoft.Extensions.AI.ChatMessage>
            {
                new(Microsoft.Extensions.AI.ChatRole.System, systemPrompt),
                new(Microsoft.Extensions.AI.ChatRole.User, userPrompt)
            };

        // Uses cfg.MaxTokens directly, unlike the merge call, which uses GetMaxTokens capped at
        // 512.
        var options = new Microsoft.Extensions.AI.ChatOptions
        {
            ModelId = cfg.DeploymentOrModel,
            MaxOutputTokens = cfg.MaxTokens,
            Temperature = cfg.Temperature
        };

        var chatClient = _chatClientFactory.GetChatClient();

        // No retry here; both callers wrap this method in the retry pipeline.
        var response = await chatClient.GetResponseAsync(
            messages,
            options,
            cancellationToken
        );

        // Trimming keeps a leading status prefix at the very start for DetermineStatus.
        return response.Text?.Trim() ?? "No analysis available";
    }

    /// <summary>
    /// Creates a minimal summary when even a single line is too large for token limits
    /// </summary>
    private static Task<string> CreateFallbackSummaryAsync(string shortPayload)
    {
        // Example: a 450-character line becomes its first 200 characters plus "...". The
        // STATUS_ERROR prefix makes DetermineStatus report an error when this is the only summary.
        const int limit = 200;

        // Safely truncate the payload
        var shortLine = shortPayload.Length <= limit
            ? shortPayload
            : shortPayload[..limit] + "...";

        // Return a nicely formatted minimal summary
        var result = "STATUS_ERROR\n\n" +
                     "**Log Excerpt**: " + shortLine;

        return Task.FromResult(result);
    }

    /// <summary>
    /// Determines the highest severity level from the log entries themselves (deterministic)
    /// </summary>
    private static Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto DetermineHighestSeverityFromLogs(List<LogEntryWrapper> entries)
    {
        var hasError = false;
        var hasWarning = false;

        foreach (var entry in entries)
        {
            // Levels are compared lowercased, so "Error" and "FATAL" both count as errors.
            var lvl = entry.Level?.ToLowerInvariant();

            if (lvl is "error" or "fatal")
                hasError = true;
            else if (lvl is "warning" or "warn")
                hasWarning = true;
        }

        // Any error or fatal entry outranks any number of warnings.
        if (hasError)
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR;

        if (hasWarning)
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_WARNING;

        return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_OK;
    }

    /// <summary>
    /// Determines the final status by combining LLM recommendation with deterministic log severity.
    /// Uses explicit status indicators (STATUS_ERROR/STATUS_WARNING) from LLM, with log severity as baseline.
    /// </summary>
    private static Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto DetermineStatus(string? analysis, Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto logSeverity)
    {
        // Empty analysis text defers to the severity computed from the log entries.
        if (string.IsNullOrWhiteSpace(analysis))
            return logSeverity; // Fallback to log severity if no analysis

        // Leading whitespace is ignored and the prefix match is case-insensitive. Example: "
        // status_warning: ..." gives WARNING.
        var text = analysis.TrimStart();

        // Prefer explicit status indicator from LLM if present
        if (text.StartsWith("STATUS_ERROR", StringComparison.OrdinalIgnoreCase))
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR;
        if (text.StartsWith("STATUS_WARNING", StringComparison.OrdinalIgnoreCase))
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_WARNING;

        // If LLM didn't provide an explicit status, use log severity as the primary indicator
        if (logSeverity is Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR or Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_WARNING)
            return logSeverity;

        // If log severity is OK, check LLM analysis for concerning keywords
        var txt = analysis.ToLowerInvariant();
        // Keywords are checked by substring, with the error list first. Example: text containing
        // both "failed" and "issue" gives ERROR.
        if (new[] { "critical", "failure", "exception", "fatal", "crash", "failed" }.Any(txt.Contains))
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_ERROR;
        if (new[] { "warning", "issue", "potential", "concern" }.Any(txt.Contains))
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_WARNING;

        return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.STATUS_OK;
    }

    /// <summary>
    /// Case-insensitive names let "Level" or "level" bind; trailing commas and comments in a line
    /// do not break parsing.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    /// <summary>
    /// Unrecognized or null levels map to -1, below every named level, so they never pass a
    /// threshold of warning.
    /// </summary>
    internal static int SeverityOrder(string? lvl) => lvl?.ToLowerInvariant() switch
    {
        "verbose" => 0,
        "debug" => 1,
        "information" or "info" => 2,
        "warning" or "warn" => 3,
        "error" => 4,
        "fatal" => 5,
        _ => -1
    };

    /// <summary>
    /// Example: "Warn" scores 3 and "warning" scores 3, so it passes; "Information" scores 2 and
    /// fails.
    /// </summary>
    private static bool IsSeverityAtOrAbove(string? logLevel, string minLevel)
        => SeverityOrder(logLevel) >= SeverityOrder(minLevel);

    private static string ComputeHash(string input)
    {
        // An empty input hashes to an empty string, the same value used to mean "no stored hash".
        if (string.IsNullOrEmpty(input)) return string.Empty;
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        // Base64 of the 32-byte digest gives a compact text for equality checks.
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Persists the current file offsets to the Settings.json file
    /// </summary>
    private async Task PersistOffsetsAsync()
    {
        try
        {
            // A new scope is needed because IOptionsSnapshot is scoped and cannot come from the
            // root provider.
            using var scope = _serviceScopeFactory.CreateScope();

            // Fresh options snapshot for the scope
            var freshCfg = scope.ServiceProvider
                                .GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>()
                                .Value;

            // The fresh snapshot keeps other settings current while only Offsets is replaced with
            // a copy of the in-memory map.
            freshCfg.Offsets = new Dictionary<string, long>(_fileOffsets);

            var saveSvc = scope.ServiceProvider
                               .GetRequiredService<ISaveProtectedSettingsService>();

            await saveSvc.SaveAsync(freshCfg).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A save failure is logged but not thrown, so reading continues and the in-memory
            // offsets stay ahead of the saved ones.
            _logger.LogWarning(ex, "Failed to persist offsets to Settings.json");
        }
    }

    private static async Task DelayWithJitter(TimeSpan baseDelay, CancellationToken cancellationToken)
    {
        // Add ±10% random jitter to baseDelay
        var jitterFactor = Random.Shared.NextDouble() * 0.2 - 0.1; // −0.1 to +0.1
        // Example: a 60 s base delay gives a wait between 54000 and 66000 ms.
        var jitterMs = baseDelay.TotalMilliseconds * (1 + jitterFactor);

        // A negative result falls back to the unjittered delay.
        if (jitterMs < 0) jitterMs = baseDelay.TotalMilliseconds;

        await Task.Delay(TimeSpan.FromMilliseconds(jitterMs), cancellationToken);
    }

    /// <summary>
    /// Validates AI diagnostics configuration based on the provider
    /// </summary>
    private static List<string> ValidateConfiguration(AiDiagnosticsSettingsModel cfg, string provider)
    {
        // A model or deployment name is required for every provider.
        var errors = new List<string>();

        // Common validation
        if (string.IsNullOrWhiteSpace(cfg.DeploymentOrModel))
        {
            errors.Add("Model/Deployment name is required");
        }

        // Provider-specific validation
        switch (provider)
        {
            // "azure" and "azureopenai" both need an endpoint and an API key.
            case "azure":
            case "azureopenai":
                if (string.IsNullOrWhiteSpace(cfg.Endpoint))
                    errors.Add("Endpoint is required for Azure OpenAI");
                if (string.IsNullOrWhiteSpace(cfg.ApiKey))
                    errors.Add("API Key is required for Azure OpenAI");
                break;

            // "openai" needs only an API key.
            case "openai":
                if (string.IsNullOrWhiteSpace(cfg.ApiKey))
                    errors.Add("API Key is required for OpenAI");
                break;
            // "ollama" needs only an endpoint.
            case "ollama":
                if (string.IsNullOrWhiteSpace(cfg.Endpoint))
                    errors.Add("Endpoint is required for ollama");
                break;
            // Any other value, including a null provider, lands here; the message shows
            // cfg.Provider as configured, not lowercased.
            default:
                errors.Add($"Unsupported provider: {cfg.Provider}");
                break;
        }

        return errors;
    }

    /// <summary>
    /// Represents a wrapper for a log entry, containing metadata and the raw log line. This record is primarily used for processing and analyzing log data.
    /// </summary>
    /// <param name="Timestamp"></param>
    /// <param name="RawLine"></param>
    /// <param name="Level"></param>
    private record LogEntryWrapper(DateTimeOffset Timestamp, string RawLine, string Level);
}
