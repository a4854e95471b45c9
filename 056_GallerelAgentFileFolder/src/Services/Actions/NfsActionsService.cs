/*
 * Serves the actions for one configured NFS monitoring location: the edit form, a paged file
 * listing with age-based status, a single-file download and saving thresholds. Each action first
 * finds the location in the current settings by resource name and application ID. Listing and
 * download run inside the NFS service's group operation. There they pick the longest exported
 * device that prefixes the target path, mount it, work on paths relative to it, and unmount in a
 * finally block only if the mount succeeded. Saving edits the location inside the live settings
 * object and then persists that whole object.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Nfs.Models;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Agent.FileFolder.Helpers;
using Gallerel.Agent.FileFolder.Models.Legacy;
using Gallerel.Agent.FileFolder.Models.ViewModels;
using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.SettingsProtection;
using NFSLibrary.NFSClient;
using System.IO.Compression;
using System.Text;

namespace Gallerel.Agent.FileFolder.Services.Actions
{
    /// <summary>
    /// The listing and download paths use the same device-matching, mount and unmount sequence. Any
    /// new operation that touches the NFS client should follow that pattern so no mount is left
    /// open.
    /// </summary>
    public class NfsActionsService : ActionsServiceBase, IActionsService
    {
        private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
        private readonly ILogger<NfsActionsService> _logger;
        private readonly INfsService _nfsService;
        private readonly TimeProvider _timeProvider;
        private readonly ISaveProtectedSettingsService _saveSettingsService;
        private readonly INfsLocationService _locationService;

        public NfsActionsService(
            IOptionsMonitor<AgentSettingsModel> settingsMonitor,
            ILogger<NfsActionsService> logger,
            INfsService nfsService,
            TimeProvider timeProvider,
            ISaveProtectedSettingsService saveSettingsService,
            INfsLocationService nfsLocationService)
        {
            this._settingsMonitor = settingsMonitor;
            this._logger = logger;
            this._nfsService = nfsService;
            this._timeProvider = timeProvider;
            this._saveSettingsService = saveSettingsService;
            this._locationService = nfsLocationService;
        }

        /// <summary>
        /// Builds the view model synchronously and wraps it in a completed task. It throws
        /// KeyNotFoundException through GetNfsLocation when no location matches, and
        /// GetListFilesViewModelAsync builds on this result.
        /// </summary>
        public Task<FilesDetailsViewModel> GetEditViewModelAsync(string resourceName, string categoryName, string? applicationName)
        {
            this._logger.LogDebug("{Method} called", nameof(GetEditViewModelAsync));

            var settings = _settingsMonitor.CurrentValue;
            var location = this.GetNfsLocation(settings, resourceName, applicationName);

            // A null, empty or whitespace category is shown as "NFS".
            var category = string.IsNullOrWhiteSpace(categoryName) ? "NFS" : categoryName;

            // Uses the display name of the application whose ID matches the location's. If none
            // matches, it falls back to the name the caller passed in.
            var application = settings.Monitoring.Applications.FirstOrDefault(a => a.ApplicationId == location.ApplicationId)?.Name
                ?? applicationName;

            // Sort is fixed to descending, and TimeEvaluationType and EvaluationType both get the
            // same enum text. The time spans are copied as raw strings here; the listing view
            // reformats them later.
            var viewModel = new FilesDetailsViewModel
            {
                ActionName = "Edit",
                Title = "Edit",
                Name = location.Name,
                IsEditMode = true,
                Description = location.Description,
                ApplicationName = application,
                CategoryName = category,
                Filter = location.Filter,
                Sort = FileOrder.DESC,
                IncludeChildFolders = location.IncludeChildFolders,
                RootFolder = location.Folder,
                Host = location.Host,
                Version = MapVersion(location.Version),
                UsePrivilegedPorts = location.UsePrivilegedPorts,
                TimeEvaluationType = location.TimeEvaluationType.ToString(),
                EvaluationType = location.TimeEvaluationType.ToString(),
                ErrorTimeSpan = location.ErrorTimeSpan,
                WarningTimeSpan = location.WarningTimeSpan,
                CountEvaluationEnabled = location.CountEvaluationEnabled,
                WarningCount = location.WarningCount,
                ErrorCount = location.ErrorCount,
                SuccessMessage = location.SuccessMessage,
                WarningMessage = location.WarningMessage,
                ErrorMessage = location.ErrorMessage,
                FilterSizeEnabled = location.FilterSizeEnabled,
                MaxSize = location.FilterSizeMax,
                MinSize = location.FilterSizeMin
            };

            // True when any filter applies: a non-blank pattern, any excluded folder, any
            // excluded-folder regex, an include regex with a non-blank expression, or the size
            // filter. An include list whose expressions are all blank counts as no filter.
            viewModel.FilterExists = !(string.IsNullOrWhiteSpace(location.Filter)
                && location.ExcludeChildFolders.Count <= 0
                && location.ExcludeChildFoldersByRegEx.Count <= 0
                && !location.IncludeChildFoldersByRegEx.Any(x => !string.IsNullOrWhiteSpace(x.Expression)))
                || location.FilterSizeEnabled;

            // Builds the application choices for the form, with the resolved application name
            // passed in.
            viewModel.Applications = ActionsServiceBase.CreateViewModelApplicationsList(settings, application);

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Reuses the edit model, lists every matching file over NFS, sorts them newest first and
        /// returns one page. Enumeration errors are logged and rethrown unchanged.
        /// </summary>
        public async Task<FilesDetailsViewModel> GetListFilesViewModelAsync(string resourceName, string categoryName, string applicationName, int page, int pageSize = 25)
        {
            this._logger.LogDebug("{Method} called", nameof(GetListFilesViewModelAsync));

            // Page numbers are 1-based, so zero or negative values are clamped to the first page.
            if (page <= 0)
            {
                page = 1;
            }

            var settings = _settingsMonitor.CurrentValue;
            var location = this.GetNfsLocation(settings, resourceName, applicationName);

            // The edit model resolves the same location again and throws if it is missing. Only
            // the action, title and edit flag are overridden afterwards.
            var viewModel = await this.GetEditViewModelAsync(resourceName, categoryName, applicationName);
            viewModel.ActionName = "ListFiles";
            viewModel.Title = "List files";
            viewModel.IsEditMode = false;

            // TryParse leaves a zero span when the text does not parse. In that case the cutoffs
            // below equal the current time, and the view keeps the raw string from the edit model.
            TimeSpan errorSpan = TimeSpan.Zero;
            TimeSpan warningSpan = TimeSpan.Zero;
            if (TimeSpan.TryParse(location.ErrorTimeSpan, out errorSpan))
            {
                viewModel.ErrorTimeSpan = errorSpan.ToReadableString();
            }

            if (TimeSpan.TryParse(location.WarningTimeSpan, out warningSpan))
            {
                viewModel.WarningTimeSpan = warningSpan.ToReadableString();
            }

            List<FileRowViewModel> files;

            try
            {
                files = this._nfsService.ExecuteGroupOperation(new NfsConnectionGroup(location), client =>
                {
                    var fileRows = new List<FileRowViewModel>();
                    var mounted = false;

                    try
                    {
                        // Longest device first makes the most specific export win. With exports
                        // "/exports" and "/exports/in", the folder "/exports/in/x" matches
                        // "/exports/in".
                        var exportedDevices = client.GetExportedDevices().OrderByDescending(d => d.Length).ToList();
                        var matchedDevice = exportedDevices.FirstOrDefault(device => IsUnderDevice(location.Folder, device));

                        if (matchedDevice is null)
                        {
                            throw new DirectoryNotFoundException($"Could not locate the NFS folder: {location.Folder}");
                        }

                        // Gives the part of the folder below the export; in the example above that
                        // is "/x". GetFilesRecursive trims the leading slash and switches to
                        // backslashes.
                        var relativePath = location.Folder.Substring(matchedDevice.Length);
                        client.MountDevice(matchedDevice);
                        // Set only after MountDevice returns, so the finally block never unmounts
                        // a device that was not mounted.
                        mounted = true;

                        // Keeps plain files and the "N/A" placeholders for unreadable folders,
                        // then applies the location's name and size filter to real files only.
                        // Items built without attributes carry both the file and directory flags,
                        // so the first condition drops them here.
                        var nfsFileItems = GetFilesRecursive(client, relativePath, location).Where(f => (f.IsFile && !f.IsDirectory) || (f.IsDirectory && f.Name == "N/A")).Where(f => f.Name == "N/A" || !FilterHelper.IgnoreFile(location, f.Name, f.Size)).ToList();
                        // Cutoffs are now minus each span. At 12:00 UTC with an error span of 2
                        // hours, the error cutoff is 10:00.
                        var now = this._timeProvider.GetUtcNow().UtcDateTime;
                        var error = now - errorSpan;
                        var warning = now - warningSpan;
                        var localTimeZone = TimeZoneInfo.Local;

                        foreach (var nfsFileItem in nfsFileItems)
                        {
                            // A placeholder becomes a row with UNKNOWN status, blank times and its
                            // actions hidden by the "ng-hide" class. Its path is the folder that
                            // could not be listed.
                            if (nfsFileItem.Name == "N/A")
                            {
                                fileRows.Add(new FileRowViewModel
                                {
                                    Name = nfsFileItem.Name,
                                    FullPath = CombineDevicePath(matchedDevice, nfsFileItem.Path),
                                    Size = nfsFileItem.Size.FormatFileSize(),
                                    DateTime = string.Empty,
                                    Time = string.Empty,
                                    Duration = string.Empty,
                                    StatusCode = (int)ResourceStatusCodeDto.UNKNOWN,
                                    Icon = FileDisplayHelper.GetStatusIcon(ResourceStatusCodeDto.UNKNOWN),
                                    State = FileDisplayHelper.GetStatusState(ResourceStatusCodeDto.UNKNOWN),
                                    HideActions = "ng-hide"
                                });

                                continue;
                            }

                            // Only Created selects the creation time; every other evaluation type
                            // uses the modification time.
                            var referenceTime = location.TimeEvaluationType == TimeEvaluationType.Created
                                ? nfsFileItem.CreateDateTime
                                : nfsFileItem.ModifiedDateTime;

                            // Passes the agent's local time zone and the NFS timestamp to the
                            // location service. The UTC value of the result is used both for the
                            // age checks and for display.
                            var utcTime = this._locationService.GetFileTimeFromTimeZone(localTimeZone, referenceTime);
                            var time = utcTime.UtcDateTime;
                            var stateCode = ResourceStatusCodeDto.OK;

                            // The error cutoff is checked first, so a file past both cutoffs is
                            // reported as ERROR. WARNING applies only when the error check fails.
                            if (this._locationService.IsFileOld(time, error))
                            {
                                stateCode = ResourceStatusCodeDto.ERROR;
                            }
                            else if (this._locationService.IsFileOld(time, warning))
                            {
                                stateCode = ResourceStatusCodeDto.WARNING;
                            }

                            // Prefixes the matched export, giving a full NFS path that the
                            // download action can match back to this device.
                            var fullPath = CombineDevicePath(matchedDevice, nfsFileItem.FullName);

                            fileRows.Add(new FileRowViewModel
                            {
                                Name = nfsFileItem.Name,
                                FullPath = fullPath,
                                Size = nfsFileItem.Size.FormatFileSize(),
                                DateTime = time.ToString("yyyy-MM-dd HH:mm:ss"),
                                Time = time.ToString("u"),
                                TimeUtc = time.ToString("yyyy-MM-dd HH:mm:ss") + " (UTC)",
                                Duration = FileDisplayHelper.FormatDuration(utcTime, _timeProvider),
                                StatusCode = (int)stateCode,
                                Icon = FileDisplayHelper.GetStatusIcon(stateCode),
                                State = FileDisplayHelper.GetStatusState(stateCode),
                                Folder = GetRelativeFolderPath(fullPath, location.Folder, nfsFileItem.Name)
                            });
                        }

                        return fileRows;
                    }
                    finally
                    {
                        if (mounted)
                        {
                            // Runs on both success and exception, so the device is released before
                            // the group operation returns or the exception propagates.
                            client.UnMountDevice();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Failed to enumerate files");
                // Rethrows after logging, so the caller gets the original exception and no partial
                // list.
                throw;
            }

            // The "yyyy-MM-dd HH:mm:ss" strings sort lexically in reverse time order, newest first.
            // Placeholder rows have an empty DateTime and sort to the end.
            files = files.OrderByDescending(f => f.DateTime).ToList();

            // Compute file counts based on files found BEFORE applying pagination
            int numberOfTotalFiles = files.Count;
            // For example, 53 files with a page size of 25 give 3 pages; no files give 0 pages.
            int numberOfPages = (int)Math.Ceiling((double)numberOfTotalFiles / pageSize);

            // Page 3 skips 50 rows and takes the remaining 3. A page past the end yields an empty
            // list while Page keeps the requested number.
            viewModel.Files = files.Skip((page - 1) * pageSize).Take(pageSize).ToList();
            viewModel.Pagination = new PaginationViewModel
            {
                Page = page,
                NumberOfPages = numberOfPages,
                TotalNumberOfItemsAvailable = numberOfTotalFiles,
                ShowingNumberOfItems = viewModel.Files.Count,
                Pages = ActionsServiceBase.GeneratePages(page, numberOfPages),
            };

            return viewModel;
        }

        /// <summary>
        /// Returns the file as GZip-compressed bytes. NFS or path errors do not throw; they return
        /// a compressed error text with the same name instead. A missing location still throws
        /// before the try block.
        /// </summary>
        public Task<Transfer> GetFileForDownloadAsync(string resourceName, string categoryName, string applicationName, string identifier)
        {
            this._logger.LogDebug("{Method} called", nameof(GetFileForDownloadAsync));

            var settings = _settingsMonitor.CurrentValue;
            var location = this.GetNfsLocation(settings, resourceName, applicationName);
            // The download name is the last path segment after backslashes become slashes. For
            // "x\a.txt" that gives "a.txt".
            var transfer = new Transfer
            {
                ContentType = "application/octet-stream",
                Format = "Zip",
                Name = Path.GetFileName(identifier.Replace('\\', '/')),
            };

            try
            {
                var (zipBytes, size) = this._nfsService.ExecuteGroupOperation(new NfsConnectionGroup(location), client =>
                {
                    var mounted = false;

                    try
                    {
                        var exportedDevices = client.GetExportedDevices()
                            .OrderByDescending(d => d.Length)
                            .ToList();

                        // identifier is the full NFS path which may span multiple exported devices.
                        // Normalise backslashes to forward slashes for consistent comparison.
                        var normalizedIdentifier = identifier.Replace('\\', '/');
                        // Both sides are normalised to forward slashes here, so identifiers
                        // written with backslashes still match.
                        var matchedDevice = exportedDevices.FirstOrDefault(device => IsUnderDevice(normalizedIdentifier, device.Replace('\\', '/')));

                        // Fall back to matching the configured root folder (for files stored directly in the location root)
                        matchedDevice ??= exportedDevices.FirstOrDefault(device => IsUnderDevice(location.Folder, device));

                        if (matchedDevice is null)
                        {
                            throw new FileNotFoundException("Could not map the file path to an exported NFS device. Path: " + identifier, identifier);
                        }

                        // For identifier "/exports/in/x/a.txt" and device "/exports/in", the first
                        // branch yields "x/a.txt".
                        var normalizedDevice = matchedDevice.Replace('\\', '/');

                        // Compute the path relative to the matched device.
                        // When the identifier is a full NFS path, strip the device prefix.
                        // When matching via the location root folder, build the path from the remainder of the
                        // location folder (below the device) combined with the identifier.
                        string fileFullName;
                        if (normalizedIdentifier.StartsWith(normalizedDevice, StringComparison.OrdinalIgnoreCase))
                        {
                            fileFullName = normalizedIdentifier.Substring(normalizedDevice.Length).TrimStart('/');
                        }
                        else
                        {
                            // Used when the identifier does not start with the device, such as a
                            // name relative to the location root. For folder "/exports/in/x",
                            // device "/exports/in" and identifier "a.txt", this yields "x/a.txt".
                            fileFullName = BuildReadPath(location.Folder, matchedDevice, normalizedIdentifier);
                        }

                        // Checked before mounting, so a rejected path never mounts the device. It
                        // is reported as FileNotFoundException and ends up in the error content.
                        if (!IsWithinLocationFolder(location.Folder, matchedDevice, fileFullName))
                        {
                            throw new FileNotFoundException("The file path is outside the configured NFS folder. Path: " + identifier, identifier);
                        }

                        client.MountDevice(matchedDevice);
                        mounted = true;

                        using var stream = new MemoryStream();
                        // The client is given backslash paths, as in GetFilesRecursive. Because
                        // the callback is synchronous, the read is awaited by blocking.
                        client.ReadFileAsync(fileFullName.Replace('/', '\\'), stream).GetAwaiter().GetResult();
                        // Rewinds the buffer the read just filled, so the copy below starts at the
                        // first byte.
                        stream.Position = 0;

                        using var outStream = new MemoryStream();
                        // Disposing the GZipStream writes its final block. leaveOpen keeps
                        // outStream usable so ToArray can read the finished data afterwards.
                        using (var gzip = new GZipStream(outStream, CompressionMode.Compress, leaveOpen: true))
                        {
                            stream.CopyTo(gzip);
                        }

                        var zipBytes = outStream.ToArray();
                        // The reported size is the compressed length, not the original file size.
                        return (zipBytes, zipBytes.Length);
                    }
                    finally
                    {
                        if (mounted)
                        {
                            client.UnMountDevice();
                        }
                    }
                });

                transfer.Content = zipBytes;
                transfer.Size = size;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Failed to read NFS file");
                // The error text is compressed the same way as a real file, so the caller handles
                // one content format either way.
                var errorBytes = Encoding.UTF8.GetBytes($"Failed to download file: '{identifier}'. Error: {ex.Message}");
                using var errorOut = new MemoryStream();
                using (var gzip = new GZipStream(errorOut, CompressionMode.Compress, leaveOpen: true))
                {
                    gzip.Write(errorBytes, 0, errorBytes.Length);
                }

                transfer.Content = errorOut.ToArray();
                transfer.Size = transfer.Content.Length;
            }

            return Task.FromResult(transfer);
        }

        /// <summary>
        /// Copies the description, count and time thresholds and the messages into the stored
        /// location, then saves all settings. Failures become result objects instead of exceptions.
        /// </summary>
        public async Task<ExecutedActionResultViewModel> SaveThresholdsAsync(string resourceName, string categoryName, string applicationName, SaveConfigurationDto data)
        {
            this._logger.LogDebug("{Method} called", nameof(SaveThresholdsAsync));

            var settings = _settingsMonitor.CurrentValue;
            var localLocation = this.TryGetNfsLocation(settings, resourceName, applicationName);

            // An unknown resource is reported with code "500" rather than a not-found code.
            if (localLocation is null)
            {
                return new ExecutedActionResultViewModel
                {
                    StatusOk = false,
                    Message = $"Resource '{resourceName}' not found.",
                    Code = "500",
                    Title = "Error"
                };
            }

            // These assignments change the location object inside the settings instance returned
            // by CurrentValue, before saving. A failed save does not undo them here. Filter, host,
            // folder and version stay unchanged.
            localLocation.Description = data.Description;
            localLocation.CountEvaluationEnabled = data.CountEvaluationEnabled;
            localLocation.ErrorCount = data.ErrorCount;
            localLocation.WarningCount = data.WarningCount;
            localLocation.ErrorTimeSpan = data.ErrorTimeSpan;
            localLocation.WarningTimeSpan = data.WarningTimeSpan;
            localLocation.SuccessMessage = data.SuccessMessage;
            localLocation.WarningMessage = data.WarningMessage;
            localLocation.ErrorMessage = data.ErrorMessage;

            try
            {
                // Saves the whole settings object, not only this location.
                await this._saveSettingsService.SaveAsync(settings);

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
                this._logger.LogError(ex, "Failed to save configuration");
                return new ExecutedActionResultViewModel
                {
                    StatusOk = false,
                    Message = $"Failed to save: {ex.Message}",
                    Code = "500",
                    Title = "Error"
                };
            }
        }

        /// <summary>
        /// Same lookup as TryGetNfsLocation, but a missing location becomes KeyNotFoundException.
        /// The listing, edit and download actions depend on that.
        /// </summary>
        private NfsLocationConfiguration GetNfsLocation(AgentSettingsModel settings, string resourceName, string? applicationName)
        {
            var location = TryGetNfsLocation(settings, resourceName, applicationName);

            if (location is null)
            {
                throw new KeyNotFoundException($"NFS configuration not found for resource '{resourceName}' and application '{applicationName}'");
            }

            return location;
        }

        private NfsLocationConfiguration? TryGetNfsLocation(AgentSettingsModel settings, string resourceName, string? applicationName)
        {
            // Both lookups below require the same application ID. The first matching entry in list
            // order wins.
            var applicationId = ActionsServiceBase.GetApplicationId(settings, applicationName);

            // First try exact case-sensitive match, then fall back to case-insensitive for robustness
            return settings.Monitoring.NfsLocations.FirstOrDefault(l =>
                string.Equals(l.Name, resourceName, StringComparison.Ordinal) && l.ApplicationId == applicationId)
                ?? settings.Monitoring.NfsLocations.FirstOrDefault(l =>
                    string.Equals(l.Name, resourceName, StringComparison.OrdinalIgnoreCase) && l.ApplicationId == applicationId);
        }

        /// <summary>
        /// Collects file items below a path, adding a placeholder for each folder that cannot be
        /// listed. It descends into subfolders only when IncludeChildFolders is set.
        /// </summary>
        private List<NfsFileItem> GetFilesRecursive(INfsClient client, string path, NfsLocationConfiguration location, int depth = 0)
        {
            // Depth starts at 0 at the location folder, so at most ten levels are listed. Anything
            // deeper is silently left out.
            if (depth >= 10)
            {
                return new List<NfsFileItem>();
            }

            var result = new List<NfsFileItem>();
            var localFiles = new List<NfsFileItem>();
            // "/x/y" becomes "x\y", the form that GetItemList and GetItemAttributes receive.
            var relativePath = path.TrimStart('/').Replace('/', '\\');

            List<string> entries;

            try
            {
                // A listing failure does not abort the walk. It records an "N/A" directory
                // placeholder carrying this path and continues with no entries.
                entries = client.GetItemList(relativePath);
            }
            catch
            {
                entries = new List<string>();
                localFiles.Add(new NfsFileItem
                {
                    Name = "N/A",
                    FullName = relativePath,
                    Path = relativePath,
                    Size = 0,
                    CreateDateTime = DateTime.MinValue,
                    ModifiedDateTime = DateTime.MinValue,
                    IsFile = false,
                    IsDirectory = true
                });
            }

            foreach (var entry in entries)
            {
                // Skips the self and parent entries so the walk never loops back up.
                if (entry == "." || entry == "..")
                {
                    continue;
                }

                // At the root, the entry name alone is the path; below it, the entry is joined to
                // the parent with a backslash.
                var entryPath = string.IsNullOrWhiteSpace(relativePath)
                    ? entry
                    : $"{relativePath}\\{entry}";

                var item = client.GetItemAttributes(entryPath, entry, relativePath);

                if (item is null)
                {
                    // Item attributes could not be read; construct a minimal item from the directory listing.
                    var now = this._timeProvider.GetUtcNow().UtcDateTime;
                    localFiles.Add(new NfsFileItem
                    {
                        Name = entry,
                        FullName = entryPath,
                        Path = relativePath,
                        Size = -1,
                        CreateDateTime = now,
                        ModifiedDateTime = now,
                        IsFile = true,
                        IsDirectory = true
                    });
                    continue;
                }

                localFiles.Add(item);
            }

            // Only include files when this directory is not excluded by the folder filters.
            var countFilesInThisDirectory = this._locationService.IsChildFolderIncluded(location, relativePath);
            // Files count only when the folder filters include this directory. Placeholders are
            // always kept so unreadable folders still show up.
            result.AddRange(localFiles.Where(i => (countFilesInThisDirectory && i.IsFile) || (i.IsDirectory && i.Name == "N/A")));

            if (location.IncludeChildFolders)
            {
                // Placeholders are never recursed into; only real subfolders and attribute-less
                // entries are.
                var subDirs = localFiles.Where(i => i.IsDirectory && i.Name != "N/A");
                foreach (var dir in subDirs)
                {
                    var childPath = string.IsNullOrWhiteSpace(relativePath)
                        ? dir.Name
                        : $"{relativePath}\\{dir.Name}";

                    // An excluded child folder is skipped along with everything beneath it.
                    if (!this._locationService.IsChildFolderExcluded(location, childPath))
                    {
                        result.AddRange(this.GetFilesRecursive(client, childPath, location, depth + 1));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Any version value not listed below falls back to V3.
        /// </summary>
        private static NFSVersion MapVersion(NfsVersion version)
        {
            return version switch
            {
                NfsVersion.V2 => NFSVersion.V2,
                NfsVersion.V3 => NFSVersion.V3,
                NfsVersion.V4 => NFSVersion.V4,
                _ => NFSVersion.V3
            };
        }

        /// <summary>
        /// Strips the configured location.Folder's portion below the matched device and appends
        /// the identifier to it.
        /// </summary>
        private static string BuildReadPath(string locationFolder, string matchedDevice, string normalizedIdentifier)
        {
            var normalizedFolder = locationFolder.Replace('\\', '/');
            var normalizedDevice = matchedDevice.Replace('\\', '/').TrimEnd('/');

            // When the configured folder lies outside the device, nothing is prepended and the
            // identifier alone is used.
            var folderBelowDevice = normalizedFolder.StartsWith(normalizedDevice, StringComparison.OrdinalIgnoreCase)
                ? normalizedFolder.Substring(normalizedDevice.Length).TrimStart('/')
                : string.Empty;

            return string.IsNullOrWhiteSpace(folderBelowDevice)
                ? normalizedIdentifier.TrimStart('/')
                : $"{folderBelowDevice.TrimEnd('/')}/{normalizedIdentifier.TrimStart('/')}";
        }

        /// <summary>
        /// True only when the path is strictly below the location folder, compared
        /// case-insensitively segment by segment, and contains no "." or ".." segment.
        /// </summary>
        private static bool IsWithinLocationFolder(string locationFolder, string matchedDevice, string fileFullName)
        {
            var fileSegments = fileFullName.Replace('\\', '/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            // Any dot segment rejects the path outright, so "x/../y/a.txt" cannot step out of the
            // folder.
            if (fileSegments.Any(s => s == "." || s == ".."))
            {
                return false;
            }

            var normalizedFolder = locationFolder.Replace('\\', '/');
            var normalizedDevice = matchedDevice.Replace('\\', '/').TrimEnd('/');
            // A folder that is not under the device cannot contain the file.
            if (!normalizedFolder.StartsWith(normalizedDevice, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var folderSegments = normalizedFolder.Substring(normalizedDevice.Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
            // The file needs at least one segment beyond the folder. With folder segments ["x"],
            // "x" fails and "x/a.txt" passes.
            if (fileSegments.Length <= folderSegments.Length)
            {
                return false;
            }

            for (var i = 0; i < folderSegments.Length; i++)
            {
                // "y/a.txt" fails here against folder segments ["x"].
                if (!string.Equals(fileSegments[i], folderSegments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the export is a path prefix of the path: "/exports/in" is one of
        /// "/exports/in/a.txt" but not of "/exports/inbox".
        /// </summary>
        private static bool IsUnderDevice(string path, string device) =>
            path.StartsWith(device, StringComparison.OrdinalIgnoreCase) &&
            (path.Length == device.Length || device.EndsWith('/') || path[device.Length] == '/');

        /// <summary>
        /// Builds a full path with forward slashes. Device "/exports/in/" and path "\x\a.txt" give
        /// "/exports/in/x/a.txt"; a blank path gives just "/exports/in".
        /// </summary>
        private static string CombineDevicePath(string device, string path)
        {
            var normalizedDevice = device.TrimEnd('\\', '/');
            var normalizedPath = path.TrimStart('\\', '/').Replace('\\', '/');

            if (!string.IsNullOrWhiteSpace(normalizedPath))
            {
                return $"{normalizedDevice}/{normalizedPath}";
            }

            return normalizedDevice;
        }
    }
}
