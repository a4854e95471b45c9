/*
 * Exposes the monitored SMB folder configurations to the agent's actions UI: it builds edit and
 * list-files view models, returns one file as a GZip-compressed download, and saves threshold
 * changes back to the settings. Every public method reads the current settings snapshot and finds
 * one folder configuration by resource name and application id. All file-system work runs inside a
 * delegate passed to `ISmbWindowsService.PerformFileOperation` along with the folder's share root.
 * For file listing, `GetFilesRecursive` collects the matching files, `MapFilesToViewModels`
 * assigns each one a status and display fields, and `GetListFilesViewModelAsync` sorts and
 * paginates the rows.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Logging;
using Gallerel.Agent.FileFolder.Models.Legacy;

using Gallerel.Agent.FileFolder.Models.ViewModels;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.SettingsProtection;
using System.IO.Compression;


using SettingsModel = Gallerel.Agent.FileFolder.Settings.AgentSettingsModel;

namespace Gallerel.Agent.FileFolder.Services.Actions;

/// <summary>
/// Action service for SMB (Server Message Block) file system operations.
/// Encapsulates all SMB-specific logic including UNC path handling and authentication.
/// </summary>
public class SmbActionsService : ActionsServiceBase, IActionsService
{
    /// <summary>
    /// Represents a file found during enumeration with its repository path and DateTime.
    /// </summary>
    private class FoundFile
    {
        public string Name { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public long Length { get; set; }
        /// <summary>
        /// Holds the file's last write time when `TimeEvaluationType` is `Modified`, and its
        /// creation time otherwise, in the local-time form that `FileInfo` returns.
        /// </summary>
        public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// Each method reads `CurrentValue` when it is called, so it sees the latest settings;
    /// `SaveThresholdsAsync` changes the object returned here in place before persisting it.
    /// </summary>
    private readonly IOptionsMonitor<SettingsModel> _settingsMonitor;
    private readonly ILogger<SmbActionsService> _logger;
    private readonly ISmbWindowsService _smbWindowsService;
    private readonly ILocationsService _locationsService;
    /// <summary>
    /// Supplies the current UTC time that the warning and error thresholds and the displayed
    /// durations are measured against.
    /// </summary>
    private readonly TimeProvider _timeProvider;
    private readonly ISaveProtectedSettingsService _saveSettingsService;
    private readonly IDfsService _dfsService;

    public SmbActionsService(
        IOptionsMonitor<SettingsModel> settingsMonitor,
        ILogger<SmbActionsService> logger,
        ISmbWindowsService smbWindowsService,
        ILocationsService locationsService,
        TimeProvider timeProvider,
        ISaveProtectedSettingsService saveSettingsService,
        IDfsService dfsService)
    {
        _settingsMonitor = settingsMonitor;
        _logger = logger;
        _smbWindowsService = smbWindowsService;
        _locationsService = locationsService;
        _timeProvider = timeProvider;
        _saveSettingsService = saveSettingsService;
        _dfsService = dfsService;
    }

    /// <inheritdoc/>
    public Task<FilesDetailsViewModel> GetEditViewModelAsync(
        string resourceName,
        string categoryName,
        string applicationName)
    {
        // Passing a null configuration makes the private overload look the folder up itself; it
        // throws `KeyNotFoundException` when no folder matches.
        return GetEditViewModelAsync(resourceName, categoryName, applicationName, folderConfig: null);
    }

    /// <inheritdoc/>
    private Task<FilesDetailsViewModel> GetEditViewModelAsync(
        string resourceName,
        string categoryName,
        string applicationName, SmbFolderConfiguration? folderConfig)
    {
        // When `GetListFilesViewModelAsync` has already resolved the configuration, it passes it
        // in, which skips a second lookup.
        _logger.LogDebug("GetEditViewModelAsync called for '{ResourceName}' ({CategoryName})",
            resourceName.SanitizeForLogging(),
            categoryName.SanitizeForLogging());

        var settings = _settingsMonitor.CurrentValue;

        // Get folder configuration
        folderConfig ??= GetFolderConfiguration(settings, resourceName, applicationName);

        // Map to view model
        var isEditMode = true;

        // Get the matching Application friendly name from the GUID
        var friendlyAppName = settings.Monitoring.Applications
            .FirstOrDefault(a => a.ApplicationId == folderConfig.ApplicationId)?.Name
            ?? applicationName;

        // `Sort` is always descending. `FilterExists` is true if any one criterion is active; for
        // example, an empty `Filter` with a single excluded child folder still gives true. An
        // include regex only counts if its expression is not blank.
        var viewModel = new FilesDetailsViewModel
        {
            ActionName = "Edit",
            Title = "Edit",
            Name = folderConfig.Name,
            IsEditMode = isEditMode,
            Description = folderConfig.Description,
            ApplicationName = friendlyAppName,
            CategoryName = categoryName,
            Filter = folderConfig.Filter,
            Sort = Models.ViewModels.FileOrder.DESC,
            IncludeChildFolders = folderConfig.IncludeChildFolders,
            IsDFSShare = folderConfig.IsDFSShare,
            RootFolder = folderConfig.Folder,
            TimeEvaluationType = folderConfig.TimeEvaluationType.ToString(),
            ErrorTimeSpan = folderConfig.ErrorTimeSpan,
            WarningTimeSpan = folderConfig.WarningTimeSpan,
            CountEvaluationEnabled = folderConfig.CountEvaluationEnabled,
            EvaluationType = folderConfig.TimeEvaluationType.ToString(),
            WarningCount = folderConfig.WarningCount,
            ErrorCount = folderConfig.ErrorCount,
            SuccessMessage = folderConfig.SuccessMessage,
            WarningMessage = folderConfig.WarningMessage,
            ErrorMessage = folderConfig.ErrorMessage,
            FilterSizeEnabled = folderConfig.FilterSizeEnabled,
            MaxSize = folderConfig.FilterSizeMax,
            MinSize = folderConfig.FilterSizeMin,
            FilterExists = !string.IsNullOrWhiteSpace(folderConfig.Filter)
                           || folderConfig.ExcludeChildFolders.Count > 0
                           || folderConfig.ExcludeChildFoldersByRegEx.Count > 0
                           || folderConfig.IncludeChildFoldersByRegEx.Any(x => !string.IsNullOrWhiteSpace(x.Expression))
                           || folderConfig.FilterSizeEnabled
        };

        viewModel.Applications = CreateViewModelApplicationsList(settings, friendlyAppName);

        // No asynchronous work is done, so the result is wrapped in an already completed task.
        return Task.FromResult(viewModel);
    }

    /// <inheritdoc/>
    public Task<FilesDetailsViewModel> GetListFilesViewModelAsync(
        string resourceName,
        string categoryName,
        string applicationName,
        int page,
        int pageSize = 25)
    {
        _logger.LogDebug("GetListFilesViewModelAsync called for '{ResourceName}', page {Page}",
            resourceName.SanitizeForLogging(),
            page);

        // Default to page 1 if invalid
        if (page <= 0)
        {
            // Page zero or a negative page becomes page 1; `pageSize` is used as given.
            page = 1;
        }

        var settings = _settingsMonitor.CurrentValue;
        var folderConfig = GetFolderConfiguration(settings, resourceName, applicationName);

        // The private overload returns a completed task, so `GetResult` returns at once. The call
        // can still throw `KeyNotFoundException`.
        var viewModel = GetEditViewModelAsync(resourceName, categoryName, applicationName, folderConfig).GetAwaiter().GetResult();

        // Adapt for ListFiles view
        viewModel.ActionName = "ListFiles";
        viewModel.Title = "List files";
        viewModel.IsEditMode = false;

        // Format timespans as readable strings
        if (TimeSpan.TryParse(folderConfig.ErrorTimeSpan, out var errorTimeSpan))
        {
            // The formatted text replaces the raw configuration string only if it parses;
            // otherwise the raw value from the edit model stays.
            viewModel.ErrorTimeSpan = errorTimeSpan.ToReadableString();
        }

        if (TimeSpan.TryParse(folderConfig.WarningTimeSpan, out var warningTimeSpan))
        {
            viewModel.WarningTimeSpan = warningTimeSpan.ToReadableString();
        }

        // Get files from file system
        List<FileRowViewModel> allFiles = [];

        try
        {
            // Enumeration and mapping both run inside the delegate, so all file access happens in
            // the context that `PerformFileOperation` sets up for the share root. The delegate
            // assigns the captured `allFiles`. Any failure is logged and then rethrown to the
            // caller.
            _smbWindowsService.PerformFileOperation(
                folderConfig,
                UncPathHelper.GetShareRoot(folderConfig.Folder),
                () =>
                {
                    var files = GetFilesRecursive(folderConfig.Folder, folderConfig);
                    allFiles = MapFilesToViewModels(files, folderConfig);
                });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to enumerate files for {ResourceName}", resourceName.SanitizeForLogging());
            throw;
        }

        // Order by date and paginate
        allFiles = allFiles.OrderByDescending(f => f.DateTime).ToList();

        var totalItems = allFiles.Count;
        // Example: 51 files with a page size of 25 gives 51/25 = 2.04, which rounds up to 3 pages,
        // and page 3 skips 50 files and shows 1. An empty folder gives 0 pages.
        var numberOfPages = (int)Math.Ceiling((double)totalItems / pageSize);

        viewModel.Files = allFiles
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToList();

        viewModel.Pagination = new PaginationViewModel
        {
            Page = page,
            NumberOfPages = numberOfPages,
            TotalNumberOfItemsAvailable = totalItems,
            ShowingNumberOfItems = viewModel.Files.Count,
            Pages = GeneratePages(page, numberOfPages)
        };

        return Task.FromResult(viewModel);
    }

    /// <inheritdoc/>
    public Task<Transfer> GetFileForDownloadAsync(
        string resourceName,
        string categoryName,
        string applicationName,
        string identifier)
    {
        // `identifier` is expected to be a full file path, such as the `FullPath` stored on each
        // listed row.
        _logger.LogDebug("GetFileForDownloadAsync called for '{ResourceName}', file {Identifier}",
            resourceName, identifier);

        var settings = _settingsMonitor.CurrentValue;
        var folderConfig = GetFolderConfiguration(settings, resourceName, applicationName);

        // Security validation: ensure file is under monitored monitoring configuration
        var rootPath = folderConfig.IsDFSShare ?
            _dfsService.ResolveDfsPath(folderConfig.Folder) : folderConfig.Folder;

        var fullPath = string.IsNullOrWhiteSpace(identifier) ? string.Empty : Path.GetFullPath(identifier);
        // A trailing separator is added so a root of `\\srv\share\data` matches files below it but
        // not `\\srv\share\database\x`. For a DFS share, the prefix comes from the resolved target
        // path, not the configured namespace path.
        var rootPrefix = string.IsNullOrEmpty(rootPath)
            ? string.Empty
            : Path.GetFullPath(rootPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

        // A blank identifier gives an empty `fullPath`, which fails the check against any
        // non-empty prefix. The comparison ignores case.
        if (!fullPath.StartsWith(rootPrefix, StringComparison.OrdinalIgnoreCase))
        {
            throw new FileNotFoundException("Security violation: Path is outside monitored folder.");
        }

        // `Name`, `Content` and `Size` are filled in only when the delegate below runs and reads
        // the file.
        var fileTransfer = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = "Zip"
        };

        // Use PerformFileOperation for all I/O to ensure proper impersonation
        Action fileOperation = () =>
        {
            var fileInfo = new FileInfo(fullPath);

            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException("File not found", identifier);
            }

            fileTransfer.Name = fileInfo.Name;

            using var memoryStream = new MemoryStream();

            // The inner `using` blocks dispose the GZip stream before `ToArray`, which flushes the
            // compressed data and trailer into the memory stream; reading it earlier would give
            // incomplete content.
            using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
            using (var originalFileStream = fileInfo.OpenRead())
            {
                originalFileStream.CopyTo(gzipStream);
            }

            fileTransfer.Content = memoryStream.ToArray();
            // `Size` is the compressed byte count, not the size of the original file.
            fileTransfer.Size = fileTransfer.Content.Length;
        };

        // Ensure we impersonate the user before accessing the file
        _smbWindowsService.PerformFileOperation(folderConfig, UncPathHelper.GetShareRoot(folderConfig.Folder), fileOperation);

        return Task.FromResult(fileTransfer);
    }

    /// <inheritdoc/>
    public async Task<ExecutedActionResultViewModel> SaveThresholdsAsync(
        string resourceName,
        string categoryName,
        string applicationName,
        SaveConfigurationDto data)
    {
        // Uses the same name and application match as `GetFolderConfiguration`, but returns an
        // error result instead of throwing when nothing matches.
        _logger.LogDebug("SaveThresholdsAsync called for '{ResourceName}'", resourceName);

        var settings = _settingsMonitor.CurrentValue;

        // Find and update the target folder configuration
        var folder = settings.Monitoring.Folders.FirstOrDefault(f =>
            string.Equals(f.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
            GetApplicationId(settings, applicationName) == f.ApplicationId);

        // A missing resource is reported with code "500", the same code used for a failed save.
        if (folder == null)
        {
            return new ExecutedActionResultViewModel
            {
                StatusOk = false,
                Message = $"Resource '{resourceName}' not found.",
                Code = "500",
                Title = "Error"
            };
        }

        // Update monitoring settings
        folder.Description = data.Description;
        // Only the description, count and time thresholds, and the messages change; the folder
        // path, filters and evaluation type are left as they are.
        folder.CountEvaluationEnabled = data.CountEvaluationEnabled;
        folder.ErrorCount = data.ErrorCount;
        folder.WarningCount = data.WarningCount;
        folder.ErrorTimeSpan = data.ErrorTimeSpan;
        folder.WarningTimeSpan = data.WarningTimeSpan;

        // Update outgoing messages
        folder.SuccessMessage = data.SuccessMessage;
        folder.WarningMessage = data.WarningMessage;
        folder.ErrorMessage = data.ErrorMessage;

        // Save settings
        try
        {
            // The whole settings object is persisted, not just this folder. If the save throws,
            // the in-memory folder keeps the new values while an error result is returned.
            await _saveSettingsService.SaveAsync(settings);

            return new ExecutedActionResultViewModel
            {
                StatusOk = true,
                Message = "Configuration saved successfully.",
                Code = "200",
                Title = "Success"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save configuration for {ResourceName}", resourceName);
            return new ExecutedActionResultViewModel
            {
                StatusOk = false,
                Message = $"Failed to save: {ex.Message}",
                Code = "500",
                Title = "Error"
            };
        }
    }

    #region Private helpers

    /// <summary>
    /// The resource name is matched without regard to case, the application id must be equal, and
    /// the first match wins if there are duplicates.
    /// </summary>
    private SmbFolderConfiguration GetFolderConfiguration(SettingsModel settings, string resourceName, string applicationName)
    {
        var applicationId = GetApplicationId(settings, applicationName);

        var folder = settings.Monitoring.Folders.FirstOrDefault(f =>
            string.Equals(f.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
            f.ApplicationId == applicationId);

        if (folder is null)
        {
            throw new KeyNotFoundException($"Folder configuration not found for resource '{resourceName}' and application '{applicationName}'");
        }

        return folder;
    }

    /// <summary>
    /// Each recursive call resolves the path through DFS again when `IsDFSShare` is set. A failure
    /// at the starting folder propagates to the caller, while a failure in a subfolder is logged
    /// and that branch is skipped.
    /// </summary>
    private List<FoundFile> GetFilesRecursive(string path, SmbFolderConfiguration config)
    {
        var files = new List<FoundFile>();

        // 1. Resolve path based on configuration setting
        var pathToScan = path;

        if (config.IsDFSShare)
        {
            pathToScan = _dfsService.ResolveDfsPath(path);
        }

        var dirInfo = new DirectoryInfo(pathToScan);

        // 2. Use the strict check (only enumerate if regex matches)
        var directoryFiles = _locationsService.IsChildFolderIncluded(config, dirInfo.FullName)
            ? dirInfo.GetFiles()
            : [];

        foreach (var file in directoryFiles)
        {
            // Files are dropped by name and length according to the configuration's filters.
            if (FilterHelper.IgnoreFile(config, file.Name, file.Length))
            {
                continue;
            }

            files.Add(new FoundFile
            {
                Name = file.Name,
                FullName = file.FullName, // UNC path remains here
                Length = file.Length,
                DateTime = config.TimeEvaluationType == TimeEvaluationType.Modified
                    ? file.LastWriteTime
                    : file.CreationTime
            });
        }

        // Subfolders are visited only when child folders are enabled, which limits the search to
        // the top folder by default.
        if (config.IncludeChildFolders)
        {
            foreach (var subDir in dirInfo.GetDirectories())
            {
                // Use IsChildFolderExcluded (Deny/Blacklist only)
                if (_locationsService.IsChildFolderExcluded(config, subDir.FullName))
                {
                    continue;
                }

                // Security: Skip 'Junctions' (Reparse Points) to prevent loops/leaving share
                if (subDir.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    continue;
                }

                try
                {
                    files.AddRange(GetFilesRecursive(subDir.FullName, config));
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to enumerate files in {Dir}", subDir.FullName);
                }
            }
        }
        return files;
    }

    /// <summary>
    /// Turns each found file into a row with a status, formatted UTC times, a size, an age and a
    /// relative folder.
    /// </summary>
    private List<FileRowViewModel> MapFilesToViewModels(List<FoundFile> files, SmbFolderConfiguration config)
    {
        var viewModels = new List<FileRowViewModel>();
        var now = _timeProvider.GetUtcNow();

        // If a time span does not parse, it stays `TimeSpan.Zero`, which puts that threshold at
        // the current time.
        TimeSpan.TryParse(config.ErrorTimeSpan, out var errorTimeSpan);
        TimeSpan.TryParse(config.WarningTimeSpan, out var warningTimeSpan);

        foreach (var file in files)
        {
            // Built from the original `DateTime`, so `FormatDuration` works from the file's own
            // time, while the date strings use the UTC conversion from the next line.
            var age = new DateTimeOffset(file.DateTime);
            var fileDateTimeUtc = file.DateTime.ToUniversalTime();

            var statusCode = ResourceStatusCodeDto.OK;

            // Example: with an error span of "1.00:00:00", the threshold is now minus 24 hours,
            // and that threshold is passed with the file time to `IsFileOld`. The error check
            // comes first, so a file that meets both thresholds is marked error, not warning.
            var errorThreshold = now.UtcDateTime - errorTimeSpan;
            var warningThreshold = now.UtcDateTime - warningTimeSpan;

            if (_locationsService.IsFileOld(fileDateTimeUtc, errorThreshold))
            {
                statusCode = ResourceStatusCodeDto.ERROR;
            }
            else if (_locationsService.IsFileOld(fileDateTimeUtc, warningThreshold))
            {
                statusCode = ResourceStatusCodeDto.WARNING;
            }

            viewModels.Add(new FileRowViewModel
            {
                Name = file.Name,
                FullPath = file.FullName, // Store UNC for security/identification
                Size = FileDisplayHelper.FormatFileSize(file.Length),
                DateTime = fileDateTimeUtc.ToString("yyyy-MM-dd HH:mm:ss"),
                Time = fileDateTimeUtc.ToString("u"),
                TimeUtc = fileDateTimeUtc.ToString("yyyy-MM-dd HH:mm:ss") + " (UTC)",
                Duration = FileDisplayHelper.FormatDuration(age, _timeProvider),
                StatusCode = (int)statusCode,
                Icon = FileDisplayHelper.GetStatusIcon(statusCode),
                State = FileDisplayHelper.GetStatusState(statusCode),
                Folder = GetRelativeFolderPath(file.FullName, config.Folder, file.Name)
            });
        }

        return viewModels;
    }
    #endregion
}
