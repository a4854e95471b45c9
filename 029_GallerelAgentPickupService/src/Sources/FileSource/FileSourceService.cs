using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Gallerel.Agent.PickupService.Sources.FileSource.Helpers;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.FileSource;

/// <summary>
/// FileSourceService is the implementation of the file source service.
/// </summary>
public class FileSourceService : ISourceService, IDisposable
{
    private readonly ILogger<FileSourceService> _logger;
    private readonly ILogApiService _logApiService;
    private readonly FileHelper _fileHelper;
    private readonly ISequenceNumberGenerator _sequenceNumberGenerator;

    private ImmutableList<FileSourceConfig> _enabledConfigs = [];
    private string? _prevHash;

    // Tracks last time each configuration saw files (in-process or input)
    private readonly TimeSpan _idleThreshold = TimeSpan.FromMinutes(2);
    private readonly ConcurrentDictionary<Guid, DateTime> _lastSeen = new();

    // Track if we've attempted in-process file recovery for a specific config
    private readonly ConcurrentDictionary<Guid, bool> _didRescue = new();

    // In-process files handed to the pipeline and not yet acknowledged or backed out
    private readonly ConcurrentDictionary<string, byte> _activeClaims = new(StringComparer.OrdinalIgnoreCase);

    // Controls concurrent file MOVE operations across all folders to avoid contention
    private readonly SemaphoreSlim _moveGate = new(2);

    public string SourceName => "FileSource";

    /// <summary>
    /// Initializes a new instance of the <see cref="FileSourceService"/> class.
    /// </summary>
    /// <param name="settingsOptions">The application Options/Settings object.</param>
    /// <param name="logger">The logger to use.</param>
    /// <param name="logApiService">The service that calls downstream Log API endpoints.</param>
    /// <param name="fileHelper">Reusable helper for file operations (locking, moving, etc.). Singleton pattern for reuse.</param>
    /// <param name="sequenceNumberGenerator">The global sequence number generator that ensures ascending order of all events across all sources.</param>
    public FileSourceService(
        IOptionsMonitor<SettingsModel> settingsOptions,
        ILogger<FileSourceService> logger,
        ILogApiService logApiService,
        FileHelper fileHelper,
        ISequenceNumberGenerator sequenceNumberGenerator)
    {
        _logger = logger;
        _logApiService = logApiService;
        _fileHelper = fileHelper;
        _sequenceNumberGenerator = sequenceNumberGenerator;

        // Compute hash for settings change detection
        _enabledConfigs = [.. settingsOptions.CurrentValue.Folders
            .Where(f => f.Enabled)
            .OrderBy(c => c.SourceConfigId)];
        _prevHash = SettingsHasher.ComputeHash(_enabledConfigs);

        // Initialize the last-seen timestamps for all existing configs
        foreach (var config in _enabledConfigs)
        {
            _lastSeen[config.SourceConfigId] = DateTime.UtcNow;
        }
    }

    /// <summary>
    /// Compares a hash of the enabled folders, ordered by SourceConfigId so that reordering the
    /// config alone does not count as a change; an identical hash returns before any lock cleanup
    /// or timestamp work.
    /// </summary>
    public async Task Reload(SettingsModel newSettings, CancellationToken stoppingToken)
    {
        var enabled = newSettings.Folders
                .Where(f => f.Enabled)
                .OrderBy(f => f.SourceConfigId);

        string newHash = SettingsHasher.ComputeHash(enabled);

        if (newHash == _prevHash)
        {
            return;                                   // nothing significant changed
        }

        // The hash is stored before the folder list is swapped, so a failure later in this method
        // is not retried on the next reload with the same settings.
        _prevHash = newHash;                          // remember for next time
        _logger.LogInformation("FileSourceService settings changed, updating folder list");

        // Cleanup unused directory locks to release resources
        var pathsToCheck = enabled
            .SelectMany(cfg => new[] { cfg.Folder, cfg.BackoutFolder, Path.Combine(cfg.Folder, Core.Models.Constants.INPROCESS) })
            .Where(path => !string.IsNullOrEmpty(path))
            .ToList();

        FileHelper.CleanupUnusedDirectoryLocks(pathsToCheck);

        // Remove timestamps for configs that no longer exist
        var oldIds = _enabledConfigs.Select(c => c.SourceConfigId).ToList();
        // The query behind enabled is re-run for each enumeration; newSettings must not change
        // while this method runs.
        var newIds = enabled.Select(c => c.SourceConfigId).ToList();
        var removedIds = oldIds.Except(newIds);
        var addedIds = newIds.Except(oldIds);

        // Dropping both entries for removed ids means that if the same id is enabled again, it
        // starts with a fresh idle clock and may be rescued again.
        foreach (var removedId in removedIds)
        {
            _lastSeen.TryRemove(removedId, out _);
            _didRescue.TryRemove(removedId, out _);
        }

        // New configs get "now" as their last-seen timestamp
        foreach (var newId in addedIds)
        {
            _lastSeen[newId] = DateTime.UtcNow;
        }

        // finally store the new set
        _enabledConfigs = [.. enabled];
    }

    /// <summary>
    /// Returns true when at least one file, either a new input file or a rescued in-process file,
    /// was put on the internal channel, even if a worker later skipped it or failed on it. Returns
    /// false when no configuration is healthy.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken ct)
    {
        int wroteAny = 0;

        var configs = await _enabledConfigs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, ct);

        if (configs.Count == 0)
        {
            _logger.LogDebug("No file source configurations found.");
            return false;     // nothing to do
        }

        // Use a bounded channel for file enumeration, with a limit based on CPU count
        var fileWorkers = Math.Min(4, Environment.ProcessorCount);
        // The channel holds 100 items per worker, so with 4 workers at most 400 files wait before
        // the producer blocks on WriteAsync.
        var fileChannelCapacity = fileWorkers * 100;

        var fileChannelOptions = new BoundedChannelOptions(fileChannelCapacity)
        {
            FullMode = BoundedChannelFullMode.Wait
        };
        var fileChannel = Channel.CreateBounded<FileInfo>(fileChannelOptions);

        // Producer: parallel enumerate files
        var producer = Task.Run(async () =>
        {
            try
            {
                foreach (var cfg in configs)
                {
                    try
                    {
                        var now = DateTime.UtcNow;

                        // Fast-fail UNC/local directory inaccessibility so we don’t spin
                        var accessible = await _fileHelper.CheckDirectoryAccessAsync(cfg.Folder, ct);

                        if (!accessible)
                        {
                            _logger.LogError("Cannot access folder {Folder}", cfg.Folder);
                            continue;
                        }

                        // Produce input files and count them
                        var files = _fileHelper.GetFilesRecursive(cfg).ToList();

                        // Only a non-empty folder resets the idle clock and clears the rescue
                        // flag, so a folder that stays empty is rescued at most once until files
                        // show up again.
                        if (files.Count > 0)
                        {
                            _lastSeen[cfg.SourceConfigId] = now;
                            _didRescue.TryRemove(cfg.SourceConfigId, out _);    // allow another rescue later
                        }

                        await Parallel.ForEachAsync(files, new ParallelOptions
                        {
                            CancellationToken = ct,
                            MaxDegreeOfParallelism = fileWorkers
                        }, async (file, pCt) =>
                        {
                            try
                            {
                                using var enumTimer = FileProcessingMetrics.StartEnumerateTimer();
                                FileProcessingMetrics.IncrementBacklog();
                                // Interlocked keeps the flag write atomic, since the parallel loop
                                // bodies set it from several threads.
                                Interlocked.Exchange(ref wroteAny, 1);
                                await fileChannel.Writer.WriteAsync(file, pCt);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Error processing file {File} in configuration {ConfigId}", file.FullName, cfg.SourceConfigId);
                                FileProcessingMetrics.IncrementErrors();
                            }
                        });

                        // Rescue in-process files if folder is idle over threshold
                        var previousTime = _lastSeen.GetValueOrDefault(cfg.SourceConfigId, DateTime.MinValue);

                        // Needs all three conditions: no input files this pass, no rescue yet
                        // since files were last seen, and more than 2 minutes since they were last
                        // seen. previousTime defaults to MinValue, so a config with no timestamp
                        // counts as idle at once.
                        if (files.Count == 0 && !_didRescue.ContainsKey(cfg.SourceConfigId) && (now - previousTime) > _idleThreshold)
                        {
                            // Try just once to avoid looping forever if the rescue can't complete
                            _didRescue.TryAdd(cfg.SourceConfigId, true);

                            var inProcessPath = Path.Combine(cfg.Folder, Core.Models.Constants.INPROCESS);

                            if (Directory.Exists(inProcessPath))
                            {
                                // Only in-process files not written for the whole idle window and
                                // not still claimed by the pipeline are requeued, which leaves files
                                // that are still being moved or handled untouched.
                                var cutoff = now - _idleThreshold;

                                foreach (var filePath in Directory.EnumerateFiles(inProcessPath, "*", SearchOption.AllDirectories))
                                {
                                    var file = new FileInfo(filePath);

                                    if (file.LastWriteTimeUtc < cutoff && !_activeClaims.ContainsKey(file.FullName))
                                    {
                                        FileProcessingMetrics.IncrementBacklog();
                                        Interlocked.Exchange(ref wroteAny, 1);
                                        await fileChannel.Writer.WriteAsync(file, ct);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error in file source configuration {Config}", cfg.SourceConfigId);
                        FileProcessingMetrics.IncrementErrors();
                    }
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (ChannelClosedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error enumerating files");
                FileProcessingMetrics.IncrementErrors();
            }
            finally
            {
                fileChannel.Writer.TryComplete();
            }
        }, ct);

        var fileWorker = Enumerable.Range(0, fileWorkers).Select(_ =>
        {
            return Task.Run(async () =>
            {
                await foreach (var file in fileChannel.Reader.ReadAllAsync(ct))
                {
                    FileProcessingMetrics.DecrementBacklog();

                    // A locked file is dropped for this pass without being moved. The producer
                    // will see it again on a later call.
                    if (_fileHelper.IsFileLocked(file))
                    {
                        continue;
                    }

                    try
                    {
                        // Locate matching config
                        var cfg = configs.FirstOrDefault(c =>
                        {
                            // A file belongs to a config when its path relative to that folder
                            // neither climbs out with ".." nor stays rooted, which happens on a
                            // different drive. The first match in list order wins when folders are
                            // nested.
                            var relative = Path.GetRelativePath(c.Folder, file.FullName);
                            return !relative.StartsWith("..", StringComparison.Ordinal) && !Path.IsPathRooted(relative);
                        });

                        if (cfg is null)
                        {
                            _logger.LogError("File {File} does not belong to any configuration - this should never happen", file.FullName);
                            continue;
                        }

                        // Empty‐file handling
                        if (file.Length == 0)
                        {
                            // Empty files never reach the in-process folder. Depending on config
                            // they are either deleted or moved to the backout folder, and no
                            // sequence number is used up.
                            if (cfg.RemoveEmptyFiles)
                            {
                                _fileHelper.RemoveEmptyFile(file);
                            }
                            else
                            {
                                await _fileHelper.TryMoveFileToBackoutFolderAsync(
                                    new FileInfoType { File = file }, cfg, ct);
                            }
                            continue;
                        }

                        var inProcPath = Path.Combine(cfg.Folder, Core.Models.Constants.INPROCESS);
                        Directory.CreateDirectory(inProcPath);

                        using var copyTimer = FileProcessingMetrics.StartCopyTimer();

                        // Throttle the actual MOVE/COPY to limit disk contention
                        await _moveGate.WaitAsync(ct);

                        string inProcFile;

                        try
                        {
                            var destPath = Path.Combine(inProcPath, file.Name);
                            // The file is moved under its bare name, so input files in subfolders
                            // with the same name end up at the same in-process path.
                            inProcFile = _fileHelper.SafeMoveFile(file, destPath, false, ct);
                        }
                        finally
                        {
                            _moveGate.Release();
                        }

                        // The file stays claimed until its handler acknowledges or backs it out.
                        _activeClaims[inProcFile] = 0;

                        // The sequence number is taken only after a successful move, so a failed
                        // move never uses one. Numbers are in ascending order of assignment, which
                        // is not the order in which workers write to the output channel.
                        var payload = new UnionType
                        {
                            Type = SourceType.File,
                            FileInfoType = new()
                            {
                                File = new FileInfo(inProcFile),
                                InProcessFileFullPath = inProcFile
                            },
                            SourceConfigId = cfg.SourceConfigId,
                            EventNumber = _sequenceNumberGenerator.GetNext(),
                            OnProcessingComplete = () => _activeClaims.TryRemove(inProcFile, out _)
                        };

                        await writer.WriteAsync(payload, ct);
                        FileProcessingMetrics.IncrementFilesRead();
                    }
                    catch (OperationCanceledException)
                    {
                        throw; // normal shutdown path – propagate to outer try/finally
                    }
                    catch (ChannelClosedException)
                    {
                        // A closed output channel ends this worker and closes the file channel so
                        // the producer stops waiting. Any files left stay in their input or
                        // in-process folder for a later pass.
                        fileChannel.Writer.TryComplete();
                        return; // channel completed, exit quietly
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Error processing file {File}", file.FullName);
                        FileProcessingMetrics.IncrementErrors();
                    }
                }
            }, ct);
        }).ToArray();

        // Use Task.WhenAll to await all file workers and the producer task without try/catch inside the outer task
        await Task.WhenAll([.. fileWorker, producer]);

        return wroteAny == 1;
    }

    public void Dispose() => _moveGate.Dispose();
}
