using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Helpers;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging
{
    /// <summary>
    /// FileSource collector that scans the configured folders and hands discovered files to the pipeline:
    /// Level 1: Configurations are scanned one after another by a single producer
    /// Level 2: Per-configuration parallel file discovery and parallel consumers
    /// Error isolation: If one config fails, others continue processing normally
    /// </summary>
    public class FileSourceDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
    {
        private readonly ILogger<FileSourceDataCollector> _logger;
        private readonly ILogApiService _logApiService;
        private readonly FileHelper _fileHelper;
        private readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;
        private string _prevHash;
        private readonly ISettingsHashService _settingsHashService;

        // Track currently configured FileConfigs based on hash
        private ImmutableList<FileConfig> _enabledConfigs = [];

        // Tracks currently claimed files to prevent duplicate discovery during planning.
        private readonly ConcurrentDictionary<string, byte> _activeClaims = new(StringComparer.OrdinalIgnoreCase);

        public FileSourceDataCollector(
            IOptionsMonitor<AgentSettingsModel> settingsOptions,
            ILogger<FileSourceDataCollector> logger,
            ILogApiService logApiService,
            FileHelper fileHelper,
            ISequenceNumberGeneratorService sequenceNumberGenerator,
            ISettingsHashService settingsHashService)
        {
            _logger = logger;
            _logApiService = logApiService;
            _fileHelper = fileHelper;
            _sequenceNumberGenerator = sequenceNumberGenerator;
            // Ordering by ConfigurationId makes the hash independent of the order of entries in
            // settings. Reload uses the same ordering, so its hashes compare with this one.
            _enabledConfigs = [.. settingsOptions.CurrentValue.Logging.Files
                .Where(f => f.Enabled)
                .OrderBy(c => c.ConfigurationId)];
            _settingsHashService = settingsHashService;
            // Compute the initial hash for configs
            _prevHash = _settingsHashService.ComputeHash(_enabledConfigs);

            _logger.LogDebug("FileSourceDataCollector initialized with {Count} enabled configurations", _enabledConfigs.Count);
            _logger.LogDebug("FileSourceDataCollector configuration hash: {Hash}", _prevHash);
        }

        public string SourceName => "FileSource";

        /// <summary>
        /// Scans all healthy file configurations and writes the discovered files to the pipeline.
        ///
        /// Producer:
        /// - Checks folder access per configuration
        /// - Discovers regular files and recoverable hidden files in parallel
        ///   (parallelism = Min(4, Environment.ProcessorCount))
        /// - Writes them to a bounded channel, waiting when it is full
        ///
        /// Consumers (same number as file workers):
        /// - Skip locked files and files that are not ready yet
        /// - Remove or back out empty files
        /// - Claim the file, mark it hidden and write a LogUnionType to the pipeline
        /// - Release the claim and clear the hidden flag if the handoff fails
        /// </summary>
        public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
        {
            _logger.LogDebug("GetDataAsync called for FileSource");

            var wroteAny = 0;

            // LEVEL 1: Get healthy file configurations.
            ImmutableList<FileConfig> configs = await GlobalExtensions.GetHealthyConfigurationAsync(
                _enabledConfigs,
                _logApiService,
                _logger,
                SourceName,
                stoppingToken);

            // When no config is healthy, the method returns before any channel or task is created.
            if (configs.Count == 0)
            {
                _logger.LogDebug("No file source configurations found.");
                return false;
            }

            _logger.LogDebug("Processing {Count} healthy FileSource configurations", configs.Count);

            // LEVEL 2: Process files within each configuration in parallel
            // Number of file processors (processor cores, at most 4).
            var fileWorkers = Math.Min(4, Environment.ProcessorCount);

            // Capacity: allow ~100 files buffered per worker so scanner can run ahead of the consumers
            var capacity = fileWorkers * 100;

            _logger.LogDebug("FileSource using {Workers} file workers with channel capacity {Capacity}", fileWorkers, capacity);

            // With Wait mode the producer pauses while the buffer is full, so no file is dropped
            // and memory stays bounded at the capacity.
            Channel<FileInfo> fileChannel = Channel.CreateBounded<FileInfo>(new BoundedChannelOptions(capacity)
            {
                FullMode = BoundedChannelFullMode.Wait
            });

            // Producer: scan directories and write files to channel (with backpressure when full).
            var producerTask = Task.Run(async () =>
            {
                try
                {
                    foreach (var cfg in configs)
                    {
                        try
                        {
                            _logger.LogDebug("Checking directory access for folder: {Folder}", cfg.Folder);

                            var directoryExists = await _fileHelper.CheckDirectoryAccessAsync(cfg.Folder, stoppingToken);
                            if (!directoryExists)
                            {
                                _logger.LogError("Cannot access folder {Folder}", cfg.Folder);
                                // An unreachable folder skips only this config; the remaining
                                // configs are still scanned.
                                continue;
                            }

                            var recursiveArchiveFiles = _fileHelper.GetFilesRecursive(cfg);
                            _logger.LogDebug("Found {Count} files in folder {Folder}", recursiveArchiveFiles.Count, cfg.Folder);

                            // The regular files of a config are all written before its hidden
                            // files are enumerated. Hidden files claimed during this pass are then
                            // filtered out of the recovery list.
                            await Parallel.ForEachAsync(
                                recursiveArchiveFiles,
                                new ParallelOptions
                                {
                                    CancellationToken = stoppingToken,
                                    MaxDegreeOfParallelism = fileWorkers
                                },
                                async (file, pCt) =>
                                {
                                    try
                                    {
                                        // This records discovery, not delivery. It is set before
                                        // the channel write, so the method returns true even if
                                        // every write or handoff later fails or the file is
                                        // skipped by a consumer.
                                        Interlocked.Exchange(ref wroteAny, 1); // Mark discovered

                                        // Wait for room in the channel instead of dropping any file
                                        await fileChannel.Writer.WriteAsync(file, pCt);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError(ex, "Error processing file {File} in configuration {ConfigId}", file.FullName, cfg.ConfigurationId);
                                    }
                                });

                            // Hidden files: recover abandoned files from a previous process.
                            var recoverableHiddenFiles = _fileHelper
                                .GetFilesRecursive(cfg, includeHidden: true)
                                .Where(file => !_activeClaims.ContainsKey(file.FullName))
                                .ToList();

                            _logger.LogDebug(
                                "Found {Count} recoverable hidden files in folder {Folder}",
                                recoverableHiddenFiles.Count,
                                cfg.Folder);

                            await Parallel.ForEachAsync(
                                recoverableHiddenFiles,
                                new ParallelOptions
                                {
                                    CancellationToken = stoppingToken,
                                    MaxDegreeOfParallelism = fileWorkers
                                },
                                async (file, pCt) =>
                                {
                                    try
                                    {
                                        Interlocked.Exchange(ref wroteAny, 1); // Mark discovered

                                        await fileChannel.Writer.WriteAsync(file, pCt);
                                    }
                                    catch (Exception ex)
                                    {
                                        _logger.LogError(ex, "Error recovering hidden file {File} in configuration {ConfigId}", file.FullName, cfg.ConfigurationId);
                                    }
                                });
                        }
                        catch (Exception ex) when (ex is not OperationCanceledException)
                        {
                            _logger.LogError(ex, "Error in file source configuration {Config}", cfg.ConfigurationId);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrowing skips the generic log below, but finally still completes the
                    // channel. The exception then surfaces through Task.WhenAll.
                    throw; // shutdown requested, let it propagate
                }
                catch (ChannelClosedException)
                {
                    throw; // expected during shutdown
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error enumerating files");
                }
                finally
                {
                    // Completing in finally lets every consumer's ReadAllAsync finish, even after
                    // an error or cancellation. Without it Task.WhenAll below would wait forever.
                    fileChannel.Writer.Complete();
                }
            }, stoppingToken);

            // Consumers: read from channel (waits when empty = low CPU) and mark hidden last.
            Task[] consumerTasks = [.. Enumerable.Range(0, fileWorkers).Select(_ => Task.Run(async () =>
            {
                await foreach (FileInfo file in fileChannel.Reader.ReadAllAsync(stoppingToken))
                {
                    // Check if file is locked before processing.
                    if (_fileHelper.IsFileLocked(file))
                    {
                        _logger.LogDebug("File is locked, skipping: {File}", file.FullName);

                        // Locked files are skipped without a claim or a hidden flag, so a later
                        // scan picks them up again.
                        continue;
                    }

                    // Find the config for this file.
                    FileConfig? cfg = configs.FirstOrDefault(c =>
                    {
                        var relative = Path.GetRelativePath(c.Folder, file.FullName);
                        // A file belongs to a config when its path relative to that folder neither
                        // climbs out with ".." nor is rooted, which happens for a different drive.
                        // With nested folders the first matching config in the list wins.
                        return !relative.StartsWith("..", StringComparison.Ordinal) && !Path.IsPathRooted(relative);
                    });

                    if (cfg == null)
                    {
                        // Fail fast — this should never happen if enumeration is correct.
                        _logger.LogError("File {File} does not belong to any configuration - this should never happen", file.FullName);

                        continue;
                    }

                    // Check file age (SendIfAgeExceeds) BEFORE marking as hidden.
                    if (!_fileHelper.IsFileReadyForProcessing(file, cfg))
                    {
                        // Not-ready files are left untouched and are picked up again by a later
                        // scan.
                        _logger.LogDebug("File is not ready for processing yet, skipping: {File}", file.FullName);

                        continue;
                    }

                    // Claim the file before hiding it, so recovery scans cannot treat the local handoff as a new source.
                    var claimPath = file.FullName;

                    try
                    {
                        // Handle empty files immediately — they won't produce a usable message,
                        // so we delete or back them out without going through the consumer.
                        if (file.Length == 0)
                        {
                            _logger.LogDebug("File is empty: {File}, RemoveEmptyFiles: {RemoveEmpty}",
                                file.FullName, cfg.RemoveEmptyFiles);

                            if (cfg.RemoveEmptyFiles) // File will be removed from source folder before this loop is complete.
                            {
                                _fileHelper.RemoveEmptyFile(file);

                                continue;
                            }

                            await _fileHelper.TryMoveFileToBackoutFolderAsync(new FileInfoType { File = file }, cfg, stoppingToken);
                            continue;
                        }

                        // Claim only files that may continue as LogUnionType. Empty files were handled above and should not occupy a write slot until the consumer processes them.
                        if (!_activeClaims.TryAdd(claimPath, 0))
                        {
                            _logger.LogDebug("File already claimed, skipping duplicate scan result: {File}", claimPath);
                            continue;
                        }

                        var claimTransferredToPipeline = false;

                        try
                        {
                            _logger.LogDebug("Marking file as hidden: {File}", file.FullName);

                            // Mark ONCE.
                            file.Attributes |= FileAttributes.Hidden;

                            _logger.LogDebug("Creating LogUnionType for file: {File}, Size: {Size} bytes", file.FullName, file.Length);

                            // Create FileInfoType ONCE - reused downstream.
                            var logUnionType = new LogUnionType
                            {
                                Type = SourceType.File,
                                FileInfoType = new FileInfoType
                                {
                                    File = file,
                                    InProcessFileFullPath = file.FullName
                                },
                                SourceConfigId = cfg.ConfigurationId,
                                EventNumber = _sequenceNumberGenerator.GetNext(),
                                OnProcessingComplete = () => _activeClaims.TryRemove(claimPath, out var _)
                            };

                            // Pre-compute size - reused for metrics, buffer, batching.
                            logUnionType.Size = logUnionType.FileInfoType.File.Length;

                            await writer.WriteAsync(logUnionType, stoppingToken);

                            // Set only after WriteAsync returns. From here on the claim belongs to
                            // the pipeline and is released by OnProcessingComplete, so the finally
                            // block must not release it or clear the hidden flag.
                            claimTransferredToPipeline = true;
                        }
                        finally
                        {
                            // On a failed or cancelled handoff, the claim is released first and
                            // then the hidden flag is cleared. The file then becomes an ordinary
                            // candidate again for the next scan.
                            if (!claimTransferredToPipeline)
                            {
                                ReleaseClaim(claimPath);
                                TryClearHiddenFlag(file);
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw; // shutdown requested, let it propagate
                    }
                    catch (ChannelClosedException)
                    {
                        // This stops only this consumer. The others end on their own when the
                        // channel completes.
                        break; // expected during shutdown
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error processing file {File}", file.FullName);
                    }
                }
            }, stoppingToken))];

            // The producer and all consumers are awaited together. An exception from any of them,
            // such as cancellation, is rethrown here.
            await Task.WhenAll(consumerTasks.Prepend(producerTask));

            // When the loop completes, check if any data was written
            return wroteAny == 1;
        }

        /// <summary>
        /// Reloads settings for this data collector.
        /// Rebuilds comparison lists only if the FileConfiguration has actually changed.
        /// </summary>
        /// <param name="newSettings">The updated settings model.</param>
        /// <param name="stoppingToken">Cancellation token for safe shutdown.</param>
        public void Reload(AgentSettingsModel newSettings, CancellationToken stoppingToken)
        {
            _logger.LogDebug("Reload called for FileSource");

            // This is a deferred query. The hash, the folder list and the new config list below
            // each enumerate it again over newSettings.
            var newConfigs = newSettings.Logging.Files
                .Where(f => f.Enabled)
                .OrderBy(f => f.ConfigurationId);

            // Compute hash of the new configuration
            string newHash = _settingsHashService.ComputeHash(newConfigs);

            // If config hasn't changed, nothing to do
            if (newHash == _prevHash)
            {
                _logger.LogDebug("FileSource configuration hash unchanged, skipping reload");
                return;
            }

            // Config has changed, update hash and rebuild accordingly
            _prevHash = newHash;
            _logger.LogInformation("FileSourceService settings changed, updating folder list");
            _logger.LogDebug("New FileSource configuration hash: {Hash}", newHash);

            // Currently configured file and backout root folders.
            var configuredFolders = newConfigs
                .SelectMany(cfg => new[] { cfg.Folder, cfg.BackoutFolder })
                .Where(path => !string.IsNullOrEmpty(path))
                .ToList();

            // Remove temp lock files/directories for folders that are no longer configured.
            FileHelper.CleanupUnusedDirectoryLocks(configuredFolders);

            // Only the reference is swapped. A GetDataAsync call already running keeps the list it
            // read at its start, and the next call picks up this one.
            _enabledConfigs = [.. newConfigs];
        }

        /// <summary>
        /// Not used by the file source.
        /// </summary>
        public void ResetLastProcessedTimeForConfiguration(Guid Id) { }

        public void Dispose()
        {
            _logger.LogDebug("Disposing FileSourceDataCollector");
        }

        // ==================== File Claim Methods ====================

        /// <summary>
        /// Releases a claimed file path after pipeline completion or failed handoff.
        /// </summary>
        private void ReleaseClaim(string path)
        {
            // Remove explicitly on pipeline completion or failed handoff.
            _ = _activeClaims.TryRemove(path, out _);
        }

        /// <summary>
        /// Clears the hidden attribute from the file (e.g., if processing was cancelled).
        /// </summary>
        private void TryClearHiddenFlag(FileInfo file)
        {
            try
            {
                // Query disk directly - bypass the possibly-cached snapshot's Exists/Attributes.
                file.Refresh();

                if (!file.Exists)
                {
                    return;
                }

                // Only clear the Hidden flag - don't touch other attributes.
                file.Attributes &= ~FileAttributes.Hidden;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to clear hidden flag for file {File}", file.FullName);
            }
        }
    }
}
