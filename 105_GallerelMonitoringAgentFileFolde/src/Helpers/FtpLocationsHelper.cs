/*
 * Checks FTP and FTPS locations and serves their file lists and downloads. Process opens one
 * client per connection group from the first location's settings and lists each location through
 * GetFilesRecursive. It converts each file time from the location's time zone to UTC, counts the
 * files past the error and warning cutoffs, and lets FilterHelper.Evaluate set the status.
 * ListFiles_Edit and GetFile find a location in the settings by name and application id and open
 * their own connection. Every client gets its data connection type from ConnectionModes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FluentFTP;
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.MonitoringAgent.FileFolder.Models.ViewModels;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers;

/// <summary>
/// Checks FTP/FTPS locations over one connection per connection group, and serves the file list
/// and single-file download for a configured FTP location, the way SshLocationsHelper does for SFTP.
/// </summary>
internal class FtpLocationsHelper : BaseLocationsHelper
{
    /// <summary>
    /// One logger for every FTP check, list and download.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger("FTP Helper");

    /// <summary>
    /// The settings number the connection modes as FileFolderStaticValues.FtpDataConnectionTypeList
    /// offers them (0 Auto Passive to 6 EPRT); FluentFTP numbers them differently.
    /// </summary>
    private static readonly FtpDataConnectionType[] ConnectionModes =
    [
        FtpDataConnectionType.AutoPassive, FtpDataConnectionType.PASV, FtpDataConnectionType.PASVEX, FtpDataConnectionType.EPSV,
        FtpDataConnectionType.AutoActive, FtpDataConnectionType.PORT, FtpDataConnectionType.EPRT
    ];

    /// <summary>
    /// The setting is cast to int and used as an index, so setting 3 gives EPSV.
    /// </summary>
    private static FtpDataConnectionType ConnectionMode(FtpLocationConfiguration ftpLocation) =>
        ConnectionModes[(int)ftpLocation.ConnectionMode];

    /// <summary>
    /// One resource per location in the group. A connection failure marks every location
    /// Unavailable, a listing failure only its own location.
    /// </summary>
    internal static List<Resource> Process(IGrouping<FtpConnectionGroup, FtpLocationConfiguration> ftpConnectionGroup)
    {
        var resources = new List<Resource>();

        try
        {
            // Built from the first location's settings and used for every location in the group;
            // using disposes it when the try block ends.
            using var ftpClient = CreateFtpClient(ftpConnectionGroup.First());

            // A failed connect leaves resources empty and goes to the outer catch, which adds an
            // Unavailable resource for each location.
            ftpClient.Connect();

            foreach (var setting in ftpConnectionGroup)
            {
                var resource = setting.CreateDefaultResource(FileFolderCategories.FTPLocation);
                // Added before listing, so a location whose listing fails is still returned,
                // marked Unavailable.
                resources.Add(resource);

                try
                {
                    var files = GetFilesRecursive(ftpClient, setting, setting.Folder, 0);

                    var warningTime = DateTime.UtcNow.Subtract(TimeSpan.Parse(setting.WarningTimeSpan));
                    // Each cutoff is now minus the age: at 12:00 UTC a 4-hour error age gives an
                    // error cutoff of 08:00 UTC.
                    var errorTime = DateTime.UtcNow.Subtract(TimeSpan.Parse(setting.ErrorTimeSpan));
                    var remoteTimeZone = TryGetTimeZone(setting.TimeZone);

                    var counterForError = 0;
                    var counterForWarning = 0;

                    foreach (var file in files)
                    {
                        // The listed time is passed with the remote and the local zone and
                        // compared in UTC against the cutoffs.
                        var fileTimeUtc = GetFileTimeFromTimeZone(remoteTimeZone, TimeZoneInfo.Local, file.Modified).UtcDateTime;

                        // The error cutoff is checked first, so a file counts in one counter at
                        // most.
                        if (IsFileOld(fileTimeUtc, errorTime))
                            counterForError++;
                        else if (IsFileOld(fileTimeUtc, warningTime))
                            counterForWarning++;
                    }

                    // The total passed is the count of files that passed the filters, and
                    // Evaluate's count checks use it.
                    resource.StatusCode = FilterHelper.Evaluate(setting, files.Count, counterForError, counterForWarning, out var message);
                    resource.LogText = message;
                }
                catch (Exception ex)
                {
                    log.Error($"There was an issue listing files for FTP/FTPS, Name: {setting.Name}, Host: {ftpConnectionGroup.Key.Host}:{ftpConnectionGroup.Key.Port}", ex);

                    resource.LogText = $"There was an issue listing files for FTP/FTPS. Please check the diagnostics log files for more information. Error: {ex.Message}";
                    resource.StatusCode = ResourceStatusCode.Unavailable;
                }
            }

            // Results already gathered are returned even when the disconnect fails.
            try
            {
                ftpClient.Disconnect();
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            // Reached when the client cannot be built or connected.
            log.Error($"Unable to connect to the FTP/FTPS service, Host: {ftpConnectionGroup.Key.Host}:{ftpConnectionGroup.Key.Port}", ex);

            var message = $"Unable to connect to the FTP/FTPS service, review the diagnostics log files for more details. Error: {ex.Message}";

            // Every location in the group gets the same Unavailable message.
            foreach (var setting in ftpConnectionGroup)
            {
                var resource = setting.CreateDefaultResource(FileFolderCategories.FTPLocation);
                resource.LogText = message;
                resource.StatusCode = ResourceStatusCode.Unavailable;
                resources.Add(resource);
            }
        }

        return resources;
    }

    internal static IEnumerable<Resource> ProcessScheduledNotActiveNow(IEnumerable<FtpLocationConfiguration> locationsToSkip)
    {
        return ProcessScheduledNotActiveNow(locationsToSkip, FileFolderCategories.FTPLocation);
    }

    public static FtpClient CreateFtpClient(FtpLocationConfiguration ftpLocation)
    {
        // Interpolating the password gives an empty string when it is null; the client is returned
        // unconnected, and callers connect and dispose it.
        var ftpClient = new FtpClient(ftpLocation.Host, ftpLocation.Username, $"{ftpLocation.Password}", ftpLocation.Port);

        ftpClient.Config.EncryptionMode = ftpLocation.EncryptionMode;
        ftpClient.Config.DataConnectionType = ConnectionMode(ftpLocation);

        return ftpClient;
    }

    /// <summary>
    /// The files below the folder that pass the filters; child folders (when included and not
    /// excluded) down to 10 levels.
    /// </summary>
    private static List<FtpListItem> GetFilesRecursive(FtpClient ftpClient, FtpLocationConfiguration ftpLocation, string location, int depth)
    {
        log.Debug("List location: " + location);

        var list = new List<FtpListItem>();

        // Depth 10 lists nothing, so the root at depth 0 and at most nine levels of child folders
        // are read.
        if (depth < 10)
        {
            var items = ftpClient.GetListing(location);

            // Only entries of type File are kept, and only those that FilterHelper.IgnoreFile lets
            // pass by name and size; links are skipped.
            list.AddRange(items.Where(i => i.Type == FtpObjectType.File && !FilterHelper.IgnoreFile(ftpLocation, i.Name, i.Size)));

            if (ftpLocation.IncludeChildFolders)
            {
                // A child folder is entered only if its full path passes IsChildFolderExcluded.
                foreach (var directory in items.Where(i => i.Type == FtpObjectType.Directory && !IsChildFolderExcluded(ftpLocation, i.FullName)))
                {
                    list.AddRange(GetFilesRecursive(ftpClient, ftpLocation, directory.FullName, depth + 1));
                }
            }
        }

        return list;
    }

    /// <summary>
    /// In Edit mode only the settings are returned, with the time spans as stored; otherwise the
    /// spans are made readable and the files are listed, rated and paged.
    /// </summary>
    internal static SSHFilesDetailsViewModel ListFiles_Edit(SettingsModel settingsModel, string resourceName, int applicationId, int numberOfItems, int page, FileOrder fileOrder, string categoryName, string applicationName, string actionName)
    {
        // A missing location throws EntryPointNotFoundException, with the names from the request
        // in its message.
        var model = GetFtpLocation(settingsModel, resourceName, applicationId) ?? throw new EntryPointNotFoundException($"There is a problem to match a configuration for Resource: '{resourceName}' for Category Name='{categoryName}', Application ID: {applicationId} Name='{applicationName}'. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting");

        var isEditMode = Strings.Compare("Edit", actionName);

        var viewModel = new SSHFilesDetailsViewModel
        {
            Title = isEditMode ? "Edit" : "List files",
            IsEditMode = isEditMode,
            ActionName = actionName,
            Name = model.Name,
            Description = model.Description,
            Host = model.Host,
            Port = model.Port,
            ConnectionMode = Constants.FtpDataConnectionTypeList[ConnectionMode(model)],
            EncryptionMode = model.EncryptionMode.ToString(),
            ApplicationName = applicationName,
            CategoryName = categoryName,
            TimeZone = model.TimeZone,
            RootFolder = model.Folder,
            IncludeChildFolders = model.IncludeChildFolders,
            Filter = model.Filter,
            Sort = fileOrder,
            ErrorTimeSpan = isEditMode ? model.ErrorTimeSpan : TimeSpans.ToReadableString(TimeSpan.Parse(model.ErrorTimeSpan), 1),
            WarningTimeSpan = isEditMode ? model.WarningTimeSpan : TimeSpans.ToReadableString(TimeSpan.Parse(model.WarningTimeSpan), 1),
            CountEvaluationEnabled = model.CountEvaluationEnabled,
            FilterSizeEnabled = model.FilterSizeEnabled,
            MaxSize = model.FilterSizeMax,
            MinSize = model.FilterSizeMin,
            WarningCount = model.WarningCount,
            ErrorCount = model.ErrorCount,
            SuccessMessage = model.SuccessMessage,
            WarningMessage = model.WarningMessage,
            ErrorMessage = model.ErrorMessage,
            FilterExists = !string.IsNullOrWhiteSpace(model.Filter) || model.ExcludeChildFolders.Count > 0 || model.ExcludeChildFoldersByRegEx.Count > 0 || model.FilterSizeEnabled
        };

        if (!isEditMode)
        {
            List<FtpListItem> files;

            // This request opens its own connection, which is closed after listing and before the
            // files are rated.
            using (var ftpClient = CreateFtpClient(model))
            {
                ftpClient.Connect();
                files = GetFilesRecursive(ftpClient, model, model.Folder, 0);
                ftpClient.Disconnect();
            }

            // One now serves the cutoffs and every row's Duration, so they agree with each other.
            var utcNow = DateTime.UtcNow;
            var warningTime = utcNow.Subtract(TimeSpan.Parse(model.WarningTimeSpan));
            var errorTime = utcNow.Subtract(TimeSpan.Parse(model.ErrorTimeSpan));
            var remoteTimeZone = TryGetTimeZone(model.TimeZone);

            foreach (var file in files)
            {
                var fileTime = GetFileTimeFromTimeZone(remoteTimeZone, TimeZoneInfo.Local, file.Modified);
                var fileTimeUtc = fileTime.UtcDateTime;

                var statusCode = ResourceStatusCode.Success;
                // Each row is rated by age alone: Error past the error cutoff, else Warning past
                // the warning cutoff, else Success. Evaluate's count checks play no part here.
                if (IsFileOld(fileTimeUtc, errorTime))
                    statusCode = ResourceStatusCode.Error;
                else if (IsFileOld(fileTimeUtc, warningTime))
                    statusCode = ResourceStatusCode.Warning;

                viewModel.Files.Add(new FileRowViewModel
                {
                    Name = file.Name,
                    StatusCode = statusCode,
                    FullPath = file.FullName,
                    Time = fileTimeUtc.ToString("u"),
                    ServerTime = fileTime.ToFormattedDateTime(settingsModel.CultureInfo),
                    DateTime = fileTimeUtc,
                    Size = Doubles.ConvertByteSizeToString(file.Size, 1),
                    Duration = TimeSpans.ToReadableString(TimeSpans.Floor(utcNow.Subtract(fileTimeUtc), 1), 1, TimeSpans.DisplayFormat.Long)
                });
            }

            // Sorted by UTC time, then page p of n items skips n*(p-1) rows: page 3 with 20 items
            // shows rows 41 to 60.
            viewModel.Files = (fileOrder == FileOrder.ASC ? viewModel.Files.OrderBy(f => f.DateTime) : viewModel.Files.OrderByDescending(f => f.DateTime))
                .Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();

            // Pagination uses the count of every listed file, not the rows on this page.
            viewModel.Pagination = new PaginationViewModel(files.Count, page, numberOfItems);
            viewModel.Pagination.GeneratePages();
        }

        return viewModel;
    }

    internal static FtpLocationConfiguration GetFtpLocation(SettingsModel settingsModel, string resourceName, int applicationId)
    {
        // The name must match exactly, including case; an application id below 0 is looked up as
        // 0.
        return settingsModel.FTPLocations.FirstOrDefault(l => l.Name == resourceName && l.ApplicationId == Math.Max(applicationId, 0));
    }

    /// <summary>
    /// The file gzip-compressed; only a file listed for the location can be downloaded.
    /// </summary>
    internal static Transfer GetFile(SettingsModel settingsModel, string resourceName, int applicationId, string identifier)
    {
        var fileData = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.GZip
        };

        var ftpLocation = GetFtpLocation(settingsModel, resourceName, applicationId) ?? throw new EntryPointNotFoundException($"There is a problem to match a configuration for Resource: '{resourceName}', Application ID: {applicationId}. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting");

        using (var ftpClient = CreateFtpClient(ftpLocation))
        {
            ftpClient.Connect();

            // The identifier must equal the full path of a file in the location's filtered
            // listing; anything else throws FileNotFoundException.
            var ftpFile = GetFilesRecursive(ftpClient, ftpLocation, ftpLocation.Folder, 0).FirstOrDefault(f => f.FullName == identifier)
                          ?? throw new FileNotFoundException($"The file '{identifier}' was not found in the location for Resource: '{resourceName}'");
            fileData.Name = ftpFile.Name;

            using (var memoryStream = new MemoryStream())
            {
                // Disposing the GZipStream writes its last compressed bytes, so the buffer is read
                // only after this block. ToArray still works on the MemoryStream after the
                // GZipStream has closed it.
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    // A false result from DownloadStream is turned into an IOException.
                    if (!ftpClient.DownloadStream(gZipStream, ftpFile.FullName))
                        throw new IOException($"The file '{identifier}' could not be downloaded");
                }

                var compressedFile = memoryStream.ToArray();
                // Size is the compressed length, not the size of the file on the server.
                fileData.Size = compressedFile.LongLength;
                fileData.Content = compressedFile;
            }

            ftpClient.Disconnect();
        }

        return fileData;
    }
}
