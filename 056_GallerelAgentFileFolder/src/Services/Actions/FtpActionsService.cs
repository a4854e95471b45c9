/*
 * Serves FTP-monitored locations to the agent's pages: it builds edit and file-list view models
 * from the current settings, returns one file as gzip-compressed bytes, and saves edited
 * thresholds back to settings. Each public method first finds the FTP location by resource name
 * and application id. Listing and download each create and connect a new FTP client and enumerate
 * files through the shared recursive listing helper, and download serves only a path found in that
 * listing. Saving edits the location object from the settings in place, persists the settings, and
 * puts the previous values back if persisting throws.
 */
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Logging;
using Gallerel.Agent.FileFolder.Models.Legacy;
using Gallerel.Agent.FileFolder.Models.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.SettingsProtection;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.FileFolder.Services.Actions;

/// <summary>
/// Service implementation for FTP resource actions (edit, list, download).
/// </summary>
public class FtpActionsService : ActionsServiceBase, IActionsService
{
    /// <summary>
    /// Read through CurrentValue on every call, so each request sees the settings as they are then;
    /// SaveThresholdsAsync edits the objects obtained this way before saving them.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
    private readonly ILogger<FtpActionsService> _logger;
    /// <summary>
    /// Supplies a new client for each listing or download; the client is disposed asynchronously
    /// when that call ends, including when it throws.
    /// </summary>
    private readonly IFtpClientFactory _ftpClientFactory;
    /// <summary>
    /// Clock for both the age-based status of each file and its Duration text.
    /// </summary>
    private readonly TimeProvider _timeProvider;
    private readonly ISaveProtectedSettingsService _saveSettingsService;
    /// <summary>
    /// Passed to the listing helper and used for the IsFileOld age checks.
    /// </summary>
    private readonly ILocationsService _locationsService;

    public FtpActionsService(
        IOptionsMonitor<AgentSettingsModel> settingsMonitor,
        ILogger<FtpActionsService> logger,
        IFtpClientFactory ftpClientFactory,
        TimeProvider timeProvider,
        ISaveProtectedSettingsService saveSettingsService,
        ILocationsService locationsService)
    {
        _settingsMonitor = settingsMonitor;
        _logger = logger;
        _ftpClientFactory = ftpClientFactory;
        _timeProvider = timeProvider;
        _saveSettingsService = saveSettingsService;
        _locationsService = locationsService;
    }

    /// <inheritdoc/>
    public Task<FilesDetailsViewModel> GetEditViewModelAsync(string resourceName, string categoryName, string applicationName)
    {
        _logger.LogDebug("GetEditViewModelAsync called for '{ResourceName}' ({CategoryName})",
            resourceName.SanitizeForLogging(), categoryName.SanitizeForLogging());

        var settings = _settingsMonitor.CurrentValue;
        // Throws KeyNotFoundException when no location matches, so no edit model is built for an
        // unknown resource.
        var folderConfig = GetFtpLocation(settings, resourceName, applicationName);

        var isEditMode = true;
        var appId = folderConfig.ApplicationId;
        // Prefers the configured name of the application that owns this location, and falls back
        // to the caller's name when no application has that id.
        var appName = settings.Monitoring.Applications.FirstOrDefault(a => a.ApplicationId == appId)?.Name ?? applicationName;

        var viewModel = new FilesDetailsViewModel
        {
            ActionName = "Edit",
            Title = "Edit",
            Name = folderConfig.Name,
            IsEditMode = isEditMode,
            Description = folderConfig.Description,
            ApplicationName = appName,
            CategoryName = categoryName,
            Filter = folderConfig.Filter,
            Sort = FileOrder.DESC,
            IncludeChildFolders = folderConfig.IncludeChildFolders,
            RootFolder = folderConfig.Folder,
            Host = folderConfig.Host,
            Port = folderConfig.Port,
            ConnectionMode = folderConfig.ConnectionMode.ToString(),
            EncryptionMode = folderConfig.EncryptionMode.ToString(),
            TimeEvaluationType = "Modified",
            ErrorTimeSpan = folderConfig.ErrorTimeSpan,
            WarningTimeSpan = folderConfig.WarningTimeSpan,
            CountEvaluationEnabled = folderConfig.CountEvaluationEnabled,
            EvaluationType = "Modified",
            WarningCount = folderConfig.WarningCount,
            ErrorCount = folderConfig.ErrorCount,
            // Pill messages
            SuccessMessage = folderConfig.SuccessMessage,
            WarningMessage = folderConfig.WarningMessage,
            ErrorMessage = folderConfig.ErrorMessage,
            // File size filter
            FilterSizeEnabled = folderConfig.FilterSizeEnabled,
            MaxSize = folderConfig.FilterSizeMax,
            MinSize = folderConfig.FilterSizeMin
        };

        // True whenever any filter is configured: a non-blank Filter, any excluded child folder,
        // any exclusion regex, or any include regex with a non-blank expression. Otherwise it
        // follows FilterSizeEnabled, so an empty Filter, empty lists and size filtering off give
        // false.
        viewModel.FilterExists = string.IsNullOrWhiteSpace(folderConfig.Filter)
                                 && folderConfig.ExcludeChildFolders.Count <= 0
                                 && folderConfig.ExcludeChildFoldersByRegEx.Count <= 0
                                 && !folderConfig.IncludeChildFoldersByRegEx.Any(x => !string.IsNullOrWhiteSpace(x.Expression))
            ? folderConfig.FilterSizeEnabled
            : true;

        viewModel.Applications = CreateViewModelApplicationsList(settings, appName);

        return Task.FromResult(viewModel);
    }

    /// <inheritdoc/>
    public async Task<FilesDetailsViewModel> GetListFilesViewModelAsync(string resourceName, string categoryName, string applicationName, int page, int pageSize = 25)
    {
        _logger.LogDebug("GetListFilesViewModelAsync called for '{ResourceName}', page {Page}",
            resourceName.SanitizeForLogging(), page);

        // Zero or negative pages become page 1. There is no upper clamp, so a page past the last
        // one yields an empty Files list while Pagination still reports the requested page.
        if (page <= 0)
        {
            page = 1;
        }

        var settings = _settingsMonitor.CurrentValue;
        var folderConfig = GetFtpLocation(settings, resourceName, applicationName);

        // Starts from the edit model, which repeats the location lookup, then switches it to a
        // read-only listing.
        var viewModel = await GetEditViewModelAsync(resourceName, categoryName, applicationName);
        viewModel.ActionName = "ListFiles";
        viewModel.Title = "List files";
        viewModel.IsEditMode = false;

        // Display-friendly time spans
        var hasErrorSpan = TimeSpan.TryParse(folderConfig.ErrorTimeSpan, out var errorSpan);
        // When a span does not parse, the view keeps the raw configured text and that level is
        // never assigned in the status check below; for example "01:00:00" parses as one hour.
        if (hasErrorSpan)
            viewModel.ErrorTimeSpan = errorSpan.ToReadableString();
        var hasWarningSpan = TimeSpan.TryParse(folderConfig.WarningTimeSpan, out var warningSpan);
        if (hasWarningSpan)
            viewModel.WarningTimeSpan = warningSpan.ToReadableString();

        var allFiles = new List<FileRowViewModel>();

        // Validate the FTP path before any network activity (CWE-22)
        FtpPathValidator.ThrowIfPathTraversal(folderConfig.Folder);

        try
        {
            await using var ftpClient = _ftpClientFactory.Create();
            await ftpClient.ConnectAsync(folderConfig, CancellationToken.None);

            // Recursion, filtering and exclusions are left to the helper, which starts at the
            // configured folder with depth 0.
            var ftpFiles = await FtpFileListingHelper.GetFilesRecursiveAsync(ftpClient, _locationsService, folderConfig, folderConfig.Folder, depth: 0, CancellationToken.None);

            var nowUtc = _timeProvider.GetUtcNow();

            // This culture is used only for the ServerTime text; the other time strings use fixed
            // formats.
            var displayCulture = Helpers.DisplayCultureHelper.Resolve(settings.Monitoring.CultureInfo, _logger);

            foreach (var file in ftpFiles)
            {
                // Marks the listed timestamp as UTC without shifting it, and the next line
                // converts it to the agent machine's local time zone for display.
                var modifiedUtc = DateTime.SpecifyKind(file.Modified, DateTimeKind.Utc);
                var localTime = TimeZoneInfo.ConvertTime(new DateTimeOffset(modifiedUtc, TimeSpan.Zero), TimeZoneInfo.Local);

                // Each level's cutoff is now minus its span. The error check runs first, so a file
                // past both cutoffs gets Error rather than Warning.
                var statusCode = ResourceStatusCodeDto.OK;
                if (hasErrorSpan && _locationsService.IsFileOld(modifiedUtc, nowUtc.UtcDateTime - errorSpan))
                {
                    statusCode = ResourceStatusCodeDto.Error;
                }
                else if (hasWarningSpan && _locationsService.IsFileOld(modifiedUtc, nowUtc.UtcDateTime - warningSpan))
                {
                    statusCode = ResourceStatusCodeDto.Warning;
                }

                allFiles.Add(new FileRowViewModel
                {
                    Name = file.Name,
                    FullPath = file.FullName,
                    Size = file.Size.FormatFileSize(),
                    DateTime = modifiedUtc.ToString("yyyy-MM-dd HH:mm:ss"),
                    ServerTime = localTime.ToString("G", displayCulture),
                    Time = modifiedUtc.ToString("u"),
                    TimeUtc = modifiedUtc.ToString("yyyy-MM-dd HH:mm:ss") + " (UTC)",
                    Duration = localTime.FormatDuration(_timeProvider),
                    StatusCode = (int)statusCode,
                    Icon = statusCode.GetStatusIcon(),
                    State = statusCode.GetStatusState(),
                    Folder = GetRelativeFolderPath(file.FullName, folderConfig.Folder, file.Name)
                });
            }
        }
        catch (Exception ex)
        {
            // Logged and rethrown, so the caller gets the original exception and no partial list
            // is returned.
            _logger.LogError(ex, "Failed to enumerate files for {ResourceName}", resourceName.SanitizeForLogging());
            throw;
        }

        // Sorting on the fixed-width "yyyy-MM-dd HH:mm:ss" text gives reverse chronological order,
        // newest first.
        allFiles = allFiles.OrderByDescending(f => f.DateTime).ToList();
        var totalNumberOfItems = allFiles.Count;
        // Rounds up. For example, 51 files with pageSize 25 give ceil(2.04) = 3 pages, and 0 files
        // give 0 pages.
        var numberOfPages = (int)Math.Ceiling(totalNumberOfItems / (double)pageSize);
        // Page 3 of 51 files skips 50 and takes the one remaining row.
        var resultPage = allFiles.Skip((page - 1) * pageSize).Take(pageSize).ToList();

        viewModel.Files = resultPage;
        // ShowingNumberOfItems counts only the rows on this page, while
        // TotalNumberOfItemsAvailable counts every listed file.
        viewModel.Pagination = new PaginationViewModel
        {
            Page = page,
            NumberOfPages = numberOfPages,
            TotalNumberOfItemsAvailable = totalNumberOfItems,
            ShowingNumberOfItems = viewModel.Files.Count,
            Pages = GeneratePages(page, numberOfPages)
        };
        return viewModel;
    }

    /// <inheritdoc/>
    public async Task<Transfer> GetFileForDownloadAsync(string resourceName, string categoryName, string applicationName, string identifier)
    {
        _logger.LogDebug("GetFileForDownloadAsync called for '{ResourceName}', file {Identifier}", resourceName, identifier);

        var settings = _settingsMonitor.CurrentValue;
        var folderConfig = GetFtpLocation(settings, resourceName, applicationName);

        // Validate user-supplied path before use in any FTP operation (CWE-22)
        FtpPathValidator.ThrowIfPathTraversal(identifier);

        var fileTransfer = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = "Zip"
        };

        try
        {
            // The download name is the last segment of the requested path; Path.GetFileName also
            // splits on '/'.
            fileTransfer.Name = Path.GetFileName(identifier);

            await using var ftpClient = _ftpClientFactory.Create();
            await ftpClient.ConnectAsync(folderConfig, CancellationToken.None);

            // A path is served only if it matches an entry of the same listing the file list uses,
            // so a path outside the configured folder is refused.
            var ftpFiles = await FtpFileListingHelper.GetFilesRecursiveAsync(ftpClient, _locationsService, folderConfig, folderConfig.Folder, depth: 0, CancellationToken.None);
            // The match is exact and case-sensitive, so a path that differs in case or slashes
            // from the listed FullName is refused. The whole tree is listed on each download.
            if (!ftpFiles.Any(f => string.Equals(f.FullName, identifier, StringComparison.Ordinal)))
            {
                // Thrown inside the try, so it is also logged by the catch below and then
                // rethrown.
                throw new KeyNotFoundException($"File not found in FTP resource '{resourceName}'");
            }

            // The whole compressed file is held in memory before it is returned.
            using var memoryStream = new MemoryStream();
            // leaveOpen keeps memoryStream usable after the gzip stream is disposed. Disposal
            // writes the final compressed block, so ToArray must run after this block ends or the
            // output would be truncated.
            using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, leaveOpen: true))
            {
                await ftpClient.DownloadToStreamAsync(identifier, gzipStream, CancellationToken.None);
            }

            fileTransfer.Content = memoryStream.ToArray();
            fileTransfer.Size = fileTransfer.Content.Length;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to download file {Identifier} from {ResourceName}", identifier, resourceName);
            throw;
        }

        return fileTransfer;
    }

    /// <inheritdoc/>
    public async Task<ExecutedActionResultViewModel> SaveThresholdsAsync(string resourceName, string categoryName, string applicationName, SaveConfigurationDto data)
    {
        _logger.LogDebug("SaveThresholdsAsync called for '{ResourceName}'", resourceName);

        var settings = _settingsMonitor.CurrentValue;
        // This lookup is written out instead of using GetFtpLocation, so a missing location
        // returns a failure result with code "500" instead of throwing.
        var folderConfig = settings.Monitoring.FtpLocations.FirstOrDefault(f =>
            string.Equals(f.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
            GetApplicationId(settings, applicationName) == f.ApplicationId);

        if (folderConfig == null)
        {
            return new()
            {
                StatusOk = false,
                Message = $"Resource '{resourceName}' not found.",
                Code = "500",
                Title = "Error"
            };
        }

        // Snapshots exactly the nine fields overwritten below so the catch can restore them. A
        // field added to the update must also be added to this tuple and to the restore.
        var previous = (folderConfig.Description, folderConfig.CountEvaluationEnabled, folderConfig.ErrorCount, folderConfig.WarningCount, folderConfig.ErrorTimeSpan, folderConfig.WarningTimeSpan, folderConfig.SuccessMessage, folderConfig.WarningMessage, folderConfig.ErrorMessage);

        // Update monitoring thresholds and rules only
        folderConfig.Description = data.Description;
        folderConfig.CountEvaluationEnabled = data.CountEvaluationEnabled;
        folderConfig.ErrorCount = data.ErrorCount;
        folderConfig.WarningCount = data.WarningCount;
        folderConfig.ErrorTimeSpan = data.ErrorTimeSpan;
        folderConfig.WarningTimeSpan = data.WarningTimeSpan;
        folderConfig.SuccessMessage = data.SuccessMessage;
        folderConfig.WarningMessage = data.WarningMessage;
        folderConfig.ErrorMessage = data.ErrorMessage;

        try
        {
            // Persists the whole settings object, not only this location.
            await _saveSettingsService.SaveAsync(settings);

            return new()
            {
                StatusOk = true,
                Message = "Configuration saved successfully.",
                Code = "200",
                Title = "Success"
            };
        }
        catch (Exception ex)
        {
            (folderConfig.Description, folderConfig.CountEvaluationEnabled, folderConfig.ErrorCount, folderConfig.WarningCount, folderConfig.ErrorTimeSpan, folderConfig.WarningTimeSpan, folderConfig.SuccessMessage, folderConfig.WarningMessage, folderConfig.ErrorMessage) = previous;
            // By now the in-memory location holds its earlier values again, and the exception
            // message is passed back to the caller in Message.
            _logger.LogError(ex, "Failed to save configuration for {ResourceName}", resourceName);

            return new()
            {
                StatusOk = false,
                Message = $"Failed to save: {ex.Message}",
                Code = "500",
                Title = "Error"
            };
        }
    }

    /// <summary>
    /// Matches the name case-insensitively and the application id exactly. When several locations
    /// match, the first one wins. Throws KeyNotFoundException when none match.
    /// </summary>
    private FtpLocationConfiguration GetFtpLocation(AgentSettingsModel settings, string resourceName, string applicationName)
    {
        var appId = GetApplicationId(settings, applicationName);
        var folderConfig = settings.Monitoring.FtpLocations.FirstOrDefault(f =>
            string.Equals(f.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
            f.ApplicationId == appId);

        if (folderConfig == null)
        {
            throw new KeyNotFoundException($"FTP configuration not found for resource '{resourceName}' and application '{applicationName}'");
        }

        return folderConfig;
    }
}
