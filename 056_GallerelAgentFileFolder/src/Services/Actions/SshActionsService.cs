using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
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

namespace Gallerel.Agent.FileFolder.Services.Actions
{
    /// <summary>
    /// Service for managing SSH-related actions: Edit configuration and List files operations
    /// </summary>
    public class SshActionsService : ActionsServiceBase, IActionsService
    {
        private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
        private readonly ILogger<SshActionsService> _logger;
        private readonly ISshClientFactory _sshClientFactory;
        private readonly TimeProvider _timeProvider;
        private readonly ISaveProtectedSettingsService _saveSettingsService;
        private readonly ILocationsService _locationsService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SshActionsService"/> class.
        /// </summary>
        /// <param name="settingsMonitor">The settings monitor that provides the current <see cref="AgentSettingsModel"/> configuration.</param>
        /// <param name="logger">The logger instance used to record diagnostic and error information.</param>
        /// <param name="sshClientFactory">The factory responsible for creating configured <see cref="ISshClient"/> instances.</param>
        /// <param name="timeProvider">The time provider used to calculate durations and timestamps in a deterministic way.</param>
        /// <param name="saveSettingsService">The service used to persist updated agent configuration.</param>
        /// <param name="locationsService">The service used to provide SSH monitoring locations.</param>
        public SshActionsService(
            IOptionsMonitor<AgentSettingsModel> settingsMonitor,
            ILogger<SshActionsService> logger,
            ISshClientFactory sshClientFactory,
            TimeProvider timeProvider,
            ISaveProtectedSettingsService saveSettingsService,
            ILocationsService locationsService)
        {
            _settingsMonitor = settingsMonitor;
            _logger = logger;
            _sshClientFactory = sshClientFactory;
            _timeProvider = timeProvider;
            _saveSettingsService = saveSettingsService;
            _locationsService = locationsService;
        }

        /// <summary>
        /// Gets the view model for editing an SSH resource configuration.
        /// </summary>
        /// <param name="resourceName">Name of the SSH resource.</param>
        /// <param name="categoryName">Name of the SSH category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>View model containing resource, category, and application details for editing.</returns>
        public Task<FilesDetailsViewModel> GetEditViewModelAsync(string resourceName, string categoryName, string applicationName)
        {
            // Both names come from the caller and are logged only after passing through
            // LogSanitizer.
            _logger.LogDebug("GetEditViewModelAsync called for '{ResourceName}' ({CategoryName})", LogSanitizer.SanitizeForLogging(resourceName), LogSanitizer.SanitizeForLogging(categoryName));

            var settings = _settingsMonitor.CurrentValue;
            var locationConfig = GetSshLocation(settings, resourceName, applicationName);

            // The display name comes from the configured application whose ApplicationId matches
            // the location. The caller's applicationName is used only when no application matches.
            var applicationNameToUse = settings.Monitoring.Applications.FirstOrDefault(a => a.ApplicationId == locationConfig.ApplicationId)?.Name ?? applicationName;

            // SaveThresholdsAsync writes back only Description, CountEvaluationEnabled, the count
            // and time thresholds and the three messages. The other fields set here are not
            // persisted by it. FilterExists is true when any filter is set. For
            // IncludeChildFoldersByRegEx only entries with a non-blank Expression count, while the
            // two exclude lists count any entry.
            var viewModel = new FilesDetailsViewModel
            {
                ActionName = "Edit",
                Title = "Edit",
                Name = locationConfig.Name,
                IsEditMode = true,

                Description = locationConfig.Description,
                ApplicationName = applicationNameToUse,
                CategoryName = categoryName,

                Filter = locationConfig.Filter,
                Sort = FileOrder.DESC,
                IncludeChildFolders = locationConfig.IncludeChildFolders,
                RootFolder = locationConfig.Folder,
                Host = locationConfig.Host,
                Port = locationConfig.Port,

                // Monitoring
                TimeEvaluationType = "Modified",

                ErrorTimeSpan = locationConfig.ErrorTimeSpan,
                WarningTimeSpan = locationConfig.WarningTimeSpan,

                // Count evaluation
                CountEvaluationEnabled = locationConfig.CountEvaluationEnabled,
                EvaluationType = "Modified",
                WarningCount = locationConfig.WarningCount,
                ErrorCount = locationConfig.ErrorCount,

                // Monitoring
                SuccessMessage = locationConfig.SuccessMessage,
                WarningMessage = locationConfig.WarningMessage,
                ErrorMessage = locationConfig.ErrorMessage,
                FilterSizeEnabled = locationConfig.FilterSizeEnabled,
                MaxSize = locationConfig.FilterSizeMax,
                MinSize = locationConfig.FilterSizeMin,
                FilterExists = !string.IsNullOrWhiteSpace(locationConfig.Filter) ||
                    locationConfig.ExcludeChildFolders.Count > 0 ||
                    locationConfig.ExcludeChildFoldersByRegEx.Count > 0 ||
                    locationConfig.IncludeChildFoldersByRegEx.Any(x => !string.IsNullOrWhiteSpace(x.Expression)) ||
                    locationConfig.FilterSizeEnabled,
                Applications = CreateViewModelApplicationsList(settings, applicationNameToUse)
            };

            // No asynchronous work is done here, so an already completed task is returned.
            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Gets the view model for listing files on an SSH resource with pagination and sorting.
        /// </summary>
        /// <param name="resourceName">Name of the SSH resource.</param>
        /// <param name="categoryName">Name of the SSH category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="page">Page number for pagination (1-based).</param>
        /// <param name="pageSize">Number of files per page.</param>
        /// <returns>View model containing resource, category, application, and paginated file list.</returns>
        public async Task<FilesDetailsViewModel> GetListFilesViewModelAsync(string resourceName, string categoryName, string applicationName, int page, int pageSize = 25)
        {
            _logger.LogDebug("GetListFilesViewModelAsync called for '{ResourceName}', page {Page}", LogSanitizer.SanitizeForLogging(resourceName), page);

            // Pages below 1 are treated as the first page, so Skip never receives a negative
            // count.
            if (page <= 0)
            {
                page = 1;
            }

            var settings = _settingsMonitor.CurrentValue;
            var locationConfig = GetSshLocation(settings, resourceName, applicationName);

            // The edit model serves as the base and is then relabelled for listing with IsEditMode
            // off. It reads the settings and the location again on its own.
            var viewModel = await GetEditViewModelAsync(resourceName, categoryName, applicationName);
            viewModel.ActionName = "ListFiles";
            viewModel.Title = "List files";
            viewModel.IsEditMode = false;

            // The thresholds are shown in readable form only when the stored string parses as a
            // TimeSpan. Otherwise the configured text copied by the edit model stays.
            if (TimeSpan.TryParse(locationConfig.ErrorTimeSpan, out var errorSpan))
            {
                viewModel.ErrorTimeSpan = errorSpan.ToReadableString();
            }

            if (TimeSpan.TryParse(locationConfig.WarningTimeSpan, out var warningSpan))
            {
                viewModel.WarningTimeSpan = warningSpan.ToReadableString();
            }

            var allFiles = new List<FileRowViewModel>();

            try
            {
                var connectionGroup = new SshConnectionGroup(locationConfig);

                // The await using disposes the client when the try block exits, before the catch
                // block logs. A failed connect or listing therefore also releases it.
                await using var sshClient = _sshClientFactory.Create(connectionGroup);
                // This method takes no cancellation token, so connecting and listing run until
                // they complete or fail.
                await sshClient.ConnectAsync(CancellationToken.None);

                var sshEntries = await ListFilesRecursiveAsync(sshClient, locationConfig, locationConfig.Folder, 0, CancellationToken.None);

                var utcNow = _timeProvider.GetUtcNow();
                var displayCulture = Helpers.DisplayCultureHelper.Resolve(settings.Monitoring.CultureInfo, _logger);

                foreach (var entry in sshEntries)
                {
                    if (FilterHelper.IgnoreFile(locationConfig, entry.Name, entry.Length))
                    {
                        continue;
                    }

                    // The fixed-width "yyyy-MM-dd HH:mm:ss" form sorts as text in time order, and
                    // the sort below relies on that.
                    var utcFileDateTime = entry.LastWriteTimeUtc;
                    var dateTime = utcFileDateTime.ToString("yyyy-MM-dd HH:mm:ss");

                    // The entry time is treated as UTC by giving it a zero offset.
                    var fileDateTimeOffset = new DateTimeOffset(utcFileDateTime, TimeSpan.Zero);

                    var resourceStatusCode = ResourceStatusCodeDto.Success;
                    // The error cutoff is tested first, so a file past both cutoffs is Error, not
                    // Warning. Each cutoff is now minus its span: at 12:00 a 2-hour error span
                    // gives 10:00. How a file time compares to that cutoff is decided by
                    // IsFileOld.
                    if (_locationsService.IsFileOld(utcFileDateTime, utcNow.UtcDateTime - errorSpan))
                    {
                        resourceStatusCode = ResourceStatusCodeDto.Error;
                    }
                    else if (_locationsService.IsFileOld(utcFileDateTime, utcNow.UtcDateTime - warningSpan))
                    {
                        resourceStatusCode = ResourceStatusCodeDto.Warning;
                    }

                    // ServerTime uses the "G" pattern of the configured display culture and Time
                    // uses the "u" pattern. DateTime and TimeUtc share the fixed format above, and
                    // Folder is relative to the configured root.
                    allFiles.Add(new FileRowViewModel
                    {
                        Name = entry.Name,
                        FullPath = entry.FullName,
                        Size = Helpers.FileDisplayHelper.FormatFileSize(entry.Length),
                        DateTime = dateTime,
                        ServerTime = fileDateTimeOffset.ToString("G", displayCulture),
                        Time = utcFileDateTime.ToString("u"),
                        TimeUtc = dateTime + " (UTC)",
                        Duration = Helpers.FileDisplayHelper.FormatDuration(fileDateTimeOffset, _timeProvider),
                        StatusCode = (int)resourceStatusCode,
                        Icon = Helpers.FileDisplayHelper.GetStatusIcon(resourceStatusCode),
                        State = Helpers.FileDisplayHelper.GetStatusState(resourceStatusCode),
                        Folder = GetRelativeFolderPath(entry.FullName, locationConfig.Folder, entry.Name)
                    });
                }

            }
            catch (Exception ex)
            {
                // The error is logged with the resource name and rethrown, so the caller still
                // receives the original exception.
                _logger.LogError(ex, "Failed to enumerate SSH files for {ResourceName}", LogSanitizer.SanitizeForLogging(resourceName));
                throw;
            }

            // Files are sorted descending by the formatted time, newest first. OrderByDescending is
            // stable, so files within the same second keep their listing order.
            allFiles = allFiles.OrderByDescending(f => f.DateTime).ToList();
            var totalNumberOfItemsAvailable = allFiles.Count;
            // Example: 60 files with pageSize 25 give Ceiling(2.4) = 3 pages, and page 3 skips 50
            // files and shows 10.
            var numberOfPages = (int)Math.Ceiling(totalNumberOfItemsAvailable / (double)pageSize);

            // A page past the last yields an empty Files list, while Pagination still reports the
            // requested page.
            viewModel.Files = allFiles.Skip((page - 1) * pageSize)
                                      .Take(pageSize)
                                      .ToList();

            viewModel.Pagination = new PaginationViewModel
            {
                Page = page,
                NumberOfPages = numberOfPages,
                TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable,
                ShowingNumberOfItems = viewModel.Files.Count,
                Pages = GeneratePages(page, numberOfPages)
            };

            return viewModel;
        }

        /// <summary>
        /// Gets a file from an SSH resource for download, compressed as Gzip.
        /// </summary>
        /// <param name="resourceName">Name of the SSH resource.</param>
        /// <param name="categoryName">Name of the SSH category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="identifier">File identifier (full file path).</param>
        /// <returns>Transfer object containing the Gzip-compressed file, content type, file name, and size.</returns>
        public async Task<Transfer> GetFileForDownloadAsync(string resourceName, string categoryName, string applicationName, string identifier)
        {
            _logger.LogDebug("GetFileForDownloadAsync called for '{ResourceName}', file {Identifier}", resourceName, identifier);

            var settings = _settingsMonitor.CurrentValue;
            var locationConfig = GetSshLocation(settings, resourceName, applicationName);

            var fileTransfer = new Transfer
            {
                ContentType = "application/octet-stream",
                Format = "Zip",
                Name = Path.GetFileName(identifier)
            };

            try
            {
                var connectionGroup = new SshConnectionGroup(locationConfig);

                await using var sshClient = _sshClientFactory.Create(connectionGroup);
                await sshClient.ConnectAsync(CancellationToken.None);

                var sshEntries = await ListFilesRecursiveAsync(sshClient, locationConfig, locationConfig.Folder, 0, CancellationToken.None);
                // A path is served only if it matches, exactly and ordinally, an entry in the same
                // filtered recursive listing the file list uses. Paths outside the configured
                // folder or removed by filters are rejected. The whole tree is listed again for
                // every download.
                if (!sshEntries.Any(e => string.Equals(e.FullName, identifier, StringComparison.Ordinal)))
                {
                    throw new KeyNotFoundException($"File not found in SSH resource '{resourceName}'");
                }

                // The entire compressed file is built in memory before it is returned.
                using var memoryStream = new MemoryStream();
                // leaveOpen keeps the memory stream usable after the GZip stream is disposed.
                // Disposal must happen before ToArray because it writes the remaining compressed
                // data and the gzip footer.
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, leaveOpen: true))
                {
                    await sshClient.DownloadToStreamAsync(identifier, gzipStream, CancellationToken.None);
                }

                fileTransfer.Content = memoryStream.ToArray();
                // Size is the compressed length, not the size of the file on the server.
                fileTransfer.Size = fileTransfer.Content.Length;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to download file {Identifier} from {ResourceName}", identifier, resourceName);
                throw;
            }

            return fileTransfer;
        }

        /// <summary>
        /// Persists updated monitoring thresholds for an existing SSH resource.
        /// </summary>
        /// <param name="resourceName">The name of the resource whose configuration should be updated.</param>
        /// <param name="categoryName">The category name (unused for SSH resources, accepted for interface compatibility).</param>
        /// <param name="applicationName">The name of the application that owns the resource.</param>
        /// <param name="data">The configuration values to persist.</param>
        /// <returns>A result view model indicating whether the save operation succeeded.</returns>
        public async Task<ExecutedActionResultViewModel> SaveThresholdsAsync(string resourceName, string categoryName, string applicationName, SaveConfigurationDto data)
        {
            _logger.LogDebug("SaveThresholdsAsync called for '{ResourceName}'", resourceName);

            var settings = _settingsMonitor.CurrentValue;
            // Unlike GetSshLocation, this returns a failure result instead of throwing when
            // nothing matches. Names match ignoring case, and categoryName plays no part in the
            // match.
            var location = settings.Monitoring.SshLocations
                .FirstOrDefault(l => string.Equals(l.Name, resourceName, StringComparison.OrdinalIgnoreCase)
                    && GetApplicationId(settings, applicationName) == l.ApplicationId);

            if (location == null)
            {
                return new ExecutedActionResultViewModel { StatusOk = false, Message = $"Resource '{resourceName}' not found.", Code = "500", Title = "Error" };
            }

            // The values are written onto the location inside the monitor's current settings
            // object, and that whole object is then passed to SaveAsync. Filter, folder and
            // connection fields are left as they are.
            location.Description = data.Description;
            location.CountEvaluationEnabled = data.CountEvaluationEnabled;
            location.ErrorCount = data.ErrorCount;
            location.WarningCount = data.WarningCount;
            location.ErrorTimeSpan = data.ErrorTimeSpan;
            location.WarningTimeSpan = data.WarningTimeSpan;
            location.SuccessMessage = data.SuccessMessage;
            location.WarningMessage = data.WarningMessage;
            location.ErrorMessage = data.ErrorMessage;

            try
            {
                // Save failures are caught and returned as a result with StatusOk false and the
                // exception message, not rethrown.
                await _saveSettingsService.SaveAsync(settings);
                return new ExecutedActionResultViewModel { StatusOk = true, Message = "Configuration saved successfully.", Code = "200", Title = "Success" };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save configuration for {ResourceName}", resourceName);
                return new ExecutedActionResultViewModel { StatusOk = false, Message = $"Failed to save: {ex.Message}", Code = "500", Title = "Error" };
            }
        }

        /// <summary>
        /// Gets the SSH location configuration for a resource and application.
        /// </summary>
        /// <param name="settings">The agent settings.</param>
        /// <param name="resourceName">Name of the SSH resource.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>The SSH location configuration.</returns>
        /// <exception cref="KeyNotFoundException">Thrown when the SSH resource is not found.</exception>
        private SshLocationConfiguration GetSshLocation(AgentSettingsModel settings, string resourceName, string applicationName)
        {
            var appId = GetApplicationId(settings, applicationName);

            // The name matches ignoring case and the application matches by id. With duplicates,
            // the first configured location wins.
            return settings.Monitoring.SshLocations.FirstOrDefault(l => string.Equals(l.Name, resourceName, StringComparison.OrdinalIgnoreCase) && l.ApplicationId == appId)
                ?? throw new KeyNotFoundException($"SSH configuration not found for resource '{resourceName}' and application '{applicationName}'");
        }

        /// <summary>
        /// Recursively lists files from SSH server, respecting include/exclude child folder settings.
        /// </summary>
        /// <param name="sshClient">The SSH client.</param>
        /// <param name="location">The SSH location configuration.</param>
        /// <param name="path">The current directory path.</param>
        /// <param name="depth">Current recursion depth.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of files found recursively.</returns>
        private async Task<List<SshDirectoryEntry>> ListFilesRecursiveAsync(
            ISshClient sshClient,
            SshLocationConfiguration location,
            string path,
            int depth,
            CancellationToken cancellationToken)
        {
            var result = new List<SshDirectoryEntry>();

            // The root folder is depth 0, so at most ten directory levels are listed and anything
            // deeper is dropped without notice. The cap also ends recursion through symbolic links
            // that lead back to an ancestor folder.
            if (depth >= 10)
            {
                return result;
            }

            var entries = await sshClient.ListDirectoryAsync(path, cancellationToken);

            // This decides only whether files directly in this folder are collected. Recursion
            // into its subfolders below happens either way.
            var countFilesInThisDirectory = _locationsService.IsChildFolderIncluded(location, path);

            foreach (var entry in entries)
            {
                if (IncludeFile(location, entry))
                {
                    if (countFilesInThisDirectory)
                    {
                        result.Add(entry);
                    }
                }
                else if (entry.IsSymbolicLink)
                {
                    // A null target skips the link. An included target is added in place of the
                    // link entry, and a target directory is followed only when IncludeChildFolders
                    // is set.
                    var linkTarget = await sshClient.GetFileInfoAsync(entry.FullName, cancellationToken);

                    if (linkTarget != null && IncludeFile(location, linkTarget))
                    {
                        if (countFilesInThisDirectory)
                        {
                            result.Add(linkTarget);
                        }
                    }
                    else if (location.IncludeChildFolders && linkTarget != null && linkTarget.IsDirectory && !linkTarget.IsRegularFile)
                    {
                        // Recursion continues at the link's own path, entry.FullName.
                        result.AddRange(await ListFilesRecursiveAsync(sshClient, location, entry.FullName, depth + 1, cancellationToken));
                    }
                }
            }

            if (location.IncludeChildFolders)
            {
                // Symbolic links are left out here because the loop above already handled them.
                // Including them would traverse linked folders twice.
                var childFolders = entries.Where(e => e.IsDirectory && !e.IsRegularFile && !e.IsSymbolicLink).ToList();

                foreach (var folder in childFolders)
                {
                    // An excluded folder is skipped along with everything beneath it.
                    if (!_locationsService.IsChildFolderExcluded(location, folder.FullName))
                    {
                        result.AddRange(await ListFilesRecursiveAsync(sshClient, location, folder.FullName, depth + 1, cancellationToken));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether a file should be included based on location settings.
        /// </summary>
        /// <param name="location">The SSH location configuration.</param>
        /// <param name="entry">The file entry.</param>
        /// <returns>True if file should be included; otherwise false.</returns>
        private static bool IncludeFile(SshLocationConfiguration location, SshDirectoryEntry entry)
        {
            if (FilterHelper.IgnoreFile(location, entry.Name, entry.Length))
            {
                return false;
            }

            // Symbolic links never count here, so the caller resolves them through
            // GetFileInfoAsync.
            if (entry.IsRegularFile && !entry.IsSymbolicLink)
            {
                return true;
            }

            // Catch-all for cases where type bits are absent.
            if (!entry.IsSocket && !entry.IsNamedPipe && !entry.IsCharacterDevice && !entry.IsDirectory && !entry.IsBlockDevice && !entry.IsRegularFile && !entry.IsSymbolicLink)
            {
                return true;
            }

            // Directories, devices, sockets and pipes are excluded.
            return false;
        }
    }
}
