/*
 * Monitors SFTP locations and serves their files. Process opens one client per group of
 * configurations sharing a host and port, lists each configuration's matching files recursively,
 * counts those past the error and warning cut-offs and lets FilterHelper turn the counts into a
 * status per resource. ListFiles_Edit builds an edit view, or a paged, sorted file list with a
 * status per file, and GetFile returns one listed file GZip-compressed. Every path gets its client
 * from CreateSFTPClient, calls Connect before listing and ignores failures from Disconnect;
 * GetFilesRecursive and IncludeFile decide which entries count as files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using log4net;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.MonitoringAgent.FileFolder.Models.ViewModels;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers;

/// <summary>
/// Every member here is static; age comparison, time-zone conversion, child-folder exclusion and
/// the not-scheduled result are inherited from BaseLocationsHelper.
/// </summary>
internal class SshLocationsHelper : BaseLocationsHelper
{
    private static readonly ILog log = LogManager.GetLogger("SSH Helper");

    /// <summary>
    /// Returns one Resource per configuration in the group, in group order. If building or
    /// connecting the client throws, every configuration gets an Unavailable resource carrying the
    /// connection error; if listing or evaluating one configuration throws, only that resource
    /// becomes Unavailable and the others continue on the same connection.
    /// </summary>
    internal static List<Resource> Process(
        IGrouping<SshConnectionGroup, SshLocationConfiguration> sshConnectionGroup, SettingsModel settingsModel)
    {
        List<Resource> Resources = new();

        try
        {
            // Get all configurations for the same host, port
            var sshLocation = sshConnectionGroup.First();

            // Host, port, credentials, proxy and authentication choices all come from the group's
            // first configuration and are reused for every configuration in the group. The using
            // disposes the client on every exit from this try.
            using var sftpClient = CreateSFTPClient(sshLocation);

            sftpClient.Connect();

            foreach (var setting in sshConnectionGroup)
            {
                // Added to the result before evaluation, so a configuration whose listing throws
                // is still reported; its status is set below in either case.
                var resource = setting.CreateDefaultResource(FileFolderCategories.SSHLocation);
                Resources.Add(resource);
                ResourceStatusCode statusCode;

                try
                {
                    // Get folders recursively
                    var filesFull = GetFilesRecursive(sftpClient, setting, setting.Folder, 0);

                    // Each span becomes a cut-off instant: a WarningTimeSpan of "02:00:00" read at
                    // 12:00 UTC gives 10:00 UTC, which IsFileOld compares with each file's write
                    // time. A span that TimeSpan.Parse cannot read throws into the catch below and
                    // marks this resource Unavailable.
                    var warningTimeSpan = DateTime.UtcNow.Subtract(TimeSpan.Parse(setting.WarningTimeSpan));
                    var errorTimeSpan = DateTime.UtcNow.Subtract(TimeSpan.Parse(setting.ErrorTimeSpan));

                    var counterForError = 0;
                    var counterForWarning = 0;

                    // The configured remote zone and the agent's local zone go to
                    // GetFileTimeFromTimeZone so the server-reported write time is adjusted before
                    // it is compared with the UTC cut-offs.
                    var remoteTimeZone = TryGetTimeZone(setting.TimeZone);
                    var localTimeZone = TimeZoneInfo.Local;

                    // Get files
                    foreach (var file in filesFull)
                    {
                        var fileLastWriteTimeUtc = GetFileTimeFromTimeZone(remoteTimeZone, localTimeZone,
                            file.LastWriteTimeUtc).UtcDateTime;

                        // Debug-only diagnostics: a converted time before 1990-01-01 UTC is logged
                        // with the other time values SSH.NET reports and the server version, at
                        // the cost of an extra GetLastWriteTimeUtc request. The file is still
                        // counted afterwards.
                        if (settingsModel.Debug)
                        {
                            var utcMax = new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                            if (fileLastWriteTimeUtc < utcMax)
                            {
                                var dateTimeFile = sftpClient.GetLastWriteTimeUtc(file.FullName);

                                log.Warn(
                                    "Could not get a valid date for file: " + file.FullName + "\r\n" + "server: " +
                                    setting.Host + ". " +
                                    "LastWriteTimeUtc: " + file.LastWriteTimeUtc.ToFormattedDateTime(settingsModel
                                        .CultureInfo) + " / " +
                                    "LastWriteTime: " + file.LastWriteTime.ToFormattedDateTime(settingsModel
                                        .CultureInfo) + " / " +
                                    "Attributes.LastAccessTime '" + file.Attributes.LastWriteTime
                                        .ToFormattedDateTime(settingsModel.CultureInfo) + " / " +
                                    "GetLastWriteTimeUtc: " + dateTimeFile.ToFormattedDateTime(settingsModel
                                        .CultureInfo) + ". " +
                                    "Is older than the UTC max age: " + utcMax.ToFormattedDateTime(settingsModel
                                        .CultureInfo) + ". Server version: " +
                                    sftpClient.ConnectionInfo.ServerVersion);
                            }
                        }

                        // The error cut-off is tested first, so a file past both cut-offs counts
                        // once, as an error; a file newer than both adds to neither counter.
                        if (IsFileOld(fileLastWriteTimeUtc, errorTimeSpan))
                            counterForError++;
                        else if (IsFileOld(fileLastWriteTimeUtc, warningTimeSpan))
                            counterForWarning++;
                    }

                    // FilterHelper combines the number of listed files with both counters into the
                    // status and the message stored on the resource.
                    statusCode = FilterHelper.Evaluate(setting, filesFull.Count, counterForError,
                        counterForWarning, out var message);

                    // Add message and status
                    resource.LogText = message;
                }
                catch (Exception ex)
                {
                    log.Error($"There was an issue listing files for SFTP (SSH), " +
                              $"Name: {setting.Name}, " +
                              $"Host: {sshConnectionGroup.Key.Host}:{sshConnectionGroup.Key.Port}", ex);

                    // The exception text is shown to the user, while the full exception goes only
                    // to the log.
                    var message = $"There was an issue listing files for SFTP (SSH). Please check the diagnostics log files for more information. Error: {ex.Message}";

                    resource.LogText = message;

                    statusCode = ResourceStatusCode.Unavailable;
                }

                resource.StatusCode = statusCode;
            }

            // Disconnect.
            try
            {
                // A failing Disconnect is ignored so the results already built are still returned;
                // the using still disposes the client.
                sftpClient.Disconnect();
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            log.Error(
                $"Unable to connect to the SFTP (SSH) service, Host: {sshConnectionGroup.Key.Host}:{sshConnectionGroup.Key.Port}",
                ex);

            var message = $"Unable to connect to the SFTP (SSH) service, review the diagnostics log files for more details. Error: {ex.Message}";

            // We need to just catch exception thrown from the different tests. 
            foreach (var settings in sshConnectionGroup)
            {
                var resource = settings.CreateDefaultResource(FileFolderCategories.SSHLocation);
                resource.LogText = message;
                resource.StatusCode = ResourceStatusCode.Unavailable;

                Resources.Add(resource);
            }
        }

        return Resources;
    }

    /// <summary>
    /// Delegates to the base overload with the SFTP category, so skipped locations are reported
    /// under the same category as checked ones.
    /// </summary>
    internal static IEnumerable<Resource> ProcessScheduledNotActiveNow(
        IEnumerable<SshLocationConfiguration> locationsToSkip)
    {
        return ProcessScheduledNotActiveNow(locationsToSkip,
            FileFolderCategories.SSHLocation);
    }

    /// <summary>
    /// Builds an unconnected client; the caller must Connect and dispose it. Password and
    /// private-key authentication may both be enabled, and then both methods are offered, password
    /// first in the list. Missing configuration throws a plain Exception after logging: no method
    /// enabled, or an enabled method without its password or key. The username is not checked.
    /// </summary>
    public static SftpClient CreateSFTPClient(SshLocationConfiguration sshLocation)
    {
        var username = sshLocation.Username;
        var password =sshLocation.Password ?? "";
        var privateKey = sshLocation.PrivateKey;
        var passPhrase = sshLocation.PassPhrase;
        var host = sshLocation.Host;
        var port = sshLocation.Port;
        var UsernamePasswordEnabled = sshLocation.UseUsernamePasswordEnabled;
        var usePrivateKeyEnabled = sshLocation.UsePrivateKeyEnabled;

        var authenticationMethods = new List<AuthenticationMethod>();

        if (!UsernamePasswordEnabled &&
            !usePrivateKeyEnabled)
        {
            const string message = "Failed to Create the SFTP client, at least one authentication method is required";

            log.Error(message);

            throw new Exception(message);
        }

        if (UsernamePasswordEnabled)
        {
            // Whitespace-only passwords are rejected as well as empty ones.
            if (string.IsNullOrWhiteSpace(password))
            {
                const string message = "SFTP UserName/Password authentication is enabled. Password is required";
                log.Error(message);
                throw new Exception(message);
            }

            authenticationMethods.Add(new PasswordAuthenticationMethod(username, password));
        }

        if (usePrivateKeyEnabled)
        {
            if (string.IsNullOrWhiteSpace(privateKey))
            {
                const string message = "SFTP Key file authentication is enabled. Private key is required";
                log.Error(message);

                throw new Exception(message);
            }

            // The key text is wrapped in a stream for PrivateKeyFile; this using disposes it when
            // the if block ends.
            using var stream =
                Strings.GenerateStreamFromString(privateKey);

            // Key Based Authentication
            var keyFile = new PrivateKeyFile(stream, passPhrase);

            authenticationMethods.Add(new PrivateKeyAuthenticationMethod(username, keyFile));
        }

        // With a proxy, the cast maps ProxyTypesEnum to SSH.NET's ProxyTypes by numeric value, so
        // None, Socks4, Socks5, Http must keep that order; the interpolation passes a null
        // ProxyPassword as an empty string.
        ConnectionInfo connectionInfo;

        // No proxy.
        if (sshLocation.ProxyType == ProxyTypesEnum.None)
            connectionInfo = new ConnectionInfo(host, port, username, authenticationMethods.ToArray());
        else
            connectionInfo = new ConnectionInfo(host, port, username, (ProxyTypes)sshLocation.ProxyType, sshLocation.ProxyHost,
                sshLocation.ProxyPort, sshLocation.ProxyUsername, $"{sshLocation.ProxyPassword}",
                authenticationMethods.ToArray());

        return new SftpClient(connectionInfo);
    }

    /// <summary>
    ///     Get all SSH files from this folder.
    /// </summary>
    private new static List<ISftpFile> GetFilesRecursive(SftpClient sftpClient, SshLocationConfiguration sshLocation,
        string location, int depth)
    {
        log.Debug("List location: " + location);

        // Stays empty once depth reaches 10: the root is depth 0, so the root and at most nine
        // nested levels are listed, which also ends symbolic-link loops.
        var list = new List<ISftpFile>();

        // No more than 10 levels, to prevent dead end loop.
        if (depth < 10)
        {
            // The "." and ".." entries are dropped, since keeping them would recurse into the same
            // directory and its parent. ShowWindowsMessage receives and discards ListDirectory's
            // progress callbacks.
            var sftpFiles = sftpClient.ListDirectory(location, ShowWindowsMessage).Where(f => f.Name != "." && f.Name != "..")
                .ToList();

            // Directories reached through symbolic links are queued here first; ordinary
            // subdirectories are appended below.
            var childDirectories = new List<ISftpFile>();

            // Add all the found files that match the filter.
            list.AddRange(sftpFiles.Where(f => IncludeFile(sshLocation, f)));

            // is IsSymbolicLink a directory?
            foreach (var file in sftpFiles.Where(f => f.IsSymbolicLink))
                try
                {
                    // Each link is looked up again with Get; a result passing IncludeFile is
                    // added, and a directory result is queued under the link's path when child
                    // folders are included. Links never pass IncludeFile as listed, so this is the
                    // only way they count. Only a missing path is caught and logged; other errors
                    // propagate.
                    var sftpFile = sftpClient.Get(file.FullName);

                    if (IncludeFile(sshLocation, sftpFile))
                        list.Add(sftpFile);
                    else
                        // Add all child directories 
                    if (sshLocation.IncludeChildFolders &&
                             sftpFile.IsDirectory &&
                             sftpFile.IsRegularFile == false)
                        childDirectories.Add(file);
                }
                catch (SftpPathNotFoundException pnfException)
                {
                    log.Warn("File Path not found", pnfException);
                }

            // Add all child directories 
            if (sshLocation.IncludeChildFolders)
            {
                childDirectories.AddRange(sftpFiles.Where(f =>
                    f.IsDirectory &&
                    f.IsRegularFile == false));

                foreach (var directory in childDirectories)
                {
                    var path = directory.FullName;

                    // Exclusion is checked by full path and applies to linked and ordinary
                    // directories alike.
                    if (IsChildFolderExcluded(sshLocation, path)) continue;

                    list.AddRange(GetFilesRecursive(sftpClient, sshLocation, directory.FullName, depth + 1));
                }
            }
        }


        return list;
    }

    /// <summary>
    /// Accepts an entry that passes FilterHelper's name and size filter and is either a regular
    /// file that is not a link, or an entry with no type flag set at all. Directories, links,
    /// sockets, pipes and devices are rejected.
    /// </summary>
    private static bool IncludeFile(SshLocationConfiguration sshLocation, ISftpFile f)
    {
        if (!FilterHelper.IgnoreFile(sshLocation, f.Name, f.Length))
        {
            if (f.IsRegularFile && f.IsSymbolicLink == false)
                return true;

            if (f.IsSocket == false &&
                f.IsNamedPipe == false &&
                f.IsCharacterDevice == false &&
                f.IsDirectory == false &&
                f.IsBlockDevice == false &&
                f.IsRegularFile == false &&
                f.IsSymbolicLink == false) return true;
        }

        return false;
    }


    /// <summary>
    /// No-op progress callback for ListDirectory; its argument is discarded.
    /// </summary>
    private static void ShowWindowsMessage(int message)
    {
        // Used by the SSH tome to communicate status messages.
    }

    /// <summary>
    /// Builds the detail view for one configured location. Edit mode returns the stored settings,
    /// with spans left raw for editing, without contacting the server; any other action connects,
    /// lists the files, gives each one a status, sorts by server time and returns one page. No
    /// matching configuration throws EntryPointNotFoundException.
    /// </summary>
    internal static SSHFilesDetailsViewModel ListFiles_Edit(SettingsModel settingsModel, string resourceName,
        int applicationId, int numberOfItems, int page, FileOrder fileOrder, string categoryName, string applicationName,
        string actionName)
    {
        var model = GetSshLocation(settingsModel, resourceName, applicationId) ?? throw new EntryPointNotFoundException($"There is a problem to match a configuration for Resource: '{resourceName}' for Category Name='{categoryName}', Application ID: {applicationId} Name='{applicationName}'. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting");

        var isEditMode = Strings.Compare("Edit", actionName);

        // FilterExists is true when a name filter, any excluded child folder (plain or by regular
        // expression) or the size filter is configured.
        var viewModel = new SSHFilesDetailsViewModel
        {
            Title = isEditMode ? "Edit" : "List files",
            IsEditMode = isEditMode,
            ActionName = actionName,
            Name = model.Name,
            Description = model.Description,
            Host = model.Host,
            Port = model.Port,
            ApplicationName = applicationName,
            CategoryName = categoryName,
            TimeZone = model.TimeZone,
            RootFolder = model.Folder,
            IncludeChildFolders =
                model.IncludeChildFolders,
            Filter = model.Filter,
            Sort = fileOrder,
            ErrorTimeSpan = isEditMode ? model.ErrorTimeSpan : TimeSpans.ToReadableString(TimeSpan.Parse(model.ErrorTimeSpan), 1),
            WarningTimeSpan = isEditMode
                ? model.WarningTimeSpan
                : TimeSpans.ToReadableString(TimeSpan.Parse(model.WarningTimeSpan), 1),
            CountEvaluationEnabled = model.CountEvaluationEnabled,
            FilterSizeEnabled = model.FilterSizeEnabled,
            MaxSize = model.FilterSizeMax,
            MinSize = model.FilterSizeMin,
            WarningCount = model.WarningCount,
            ErrorCount = model.ErrorCount,
            SuccessMessage = model.SuccessMessage,
            WarningMessage = model.WarningMessage,
            ErrorMessage = model.ErrorMessage,
            FilterExists = !string.IsNullOrWhiteSpace(model.Filter) ||
                           model.ExcludeChildFolders.Count > 0 ||
                           model.ExcludeChildFoldersByRegEx.Count > 0 ||
                           model.FilterSizeEnabled
        };

        if (!isEditMode)
        {

            List<ISftpFile> filesFull;

            using (var sftpClient = CreateSFTPClient(model))
            {
                sftpClient.Connect();

                // Get folders recursively
                filesFull = GetFilesRecursive(sftpClient, model, model.Folder, 0);

                // Disconnect.
                try
                {
                    sftpClient.Disconnect();
                }
                catch
                {
                }
            }

            // The total starts at the listing count and drops for each ignored entry, so
            // pagination counts only rows that are added.
            var totalNumberOfFilesFound = filesFull.Count;

            var warningTimeSpan = DateTime.UtcNow.Subtract(TimeSpan.Parse(model.WarningTimeSpan));
            var errorTimeSpan = DateTime.UtcNow.Subtract(TimeSpan.Parse(model.ErrorTimeSpan));
            var utcNow = DateTime.UtcNow;

            var remoteTimeZone = TryGetTimeZone(model.TimeZone);
            var localTimeZone = TimeZoneInfo.Local;

            // Get files
            foreach (SftpFile file in filesFull)
            {
                if (FilterHelper.IgnoreFile(model, file.Name, file.Length))
                {
                    totalNumberOfFilesFound--;
                    continue;
                }

                // The converted offset value is kept for the culture-formatted ServerTime, and its
                // UTC form for status, Time and Duration.
                var fileLastWriteTimeUtc =
                    GetFileTimeFromTimeZone(remoteTimeZone, localTimeZone, file.LastWriteTimeUtc);

                var fileLastWriteTimeUtc2 = fileLastWriteTimeUtc.UtcDateTime;

                var statusCode = ResourceStatusCode.Success;
                var fileDuration =
                    TimeSpans.ToReadableString(TimeSpans.Floor(utcNow.Subtract(fileLastWriteTimeUtc2), 1), 1,
                        TimeSpans.DisplayFormat.Long);

                // Same precedence as Process: past the error cut-off is Error, else past the
                // warning cut-off is Warning, else Success.
                if (IsFileOld(fileLastWriteTimeUtc2, errorTimeSpan))
                    statusCode = ResourceStatusCode.Error;
                else if (IsFileOld(fileLastWriteTimeUtc2, warningTimeSpan))
                    statusCode = ResourceStatusCode.Warning;

                // Time uses the sortable "u" pattern of the UTC value, while DateTime keeps the
                // unconverted server value that the rows are sorted by.
                viewModel.Files.Add(new FileRowViewModel
                {
                    Name = file.Name,
                    StatusCode = statusCode,
                    FullPath = file.FullName,
                    Time = fileLastWriteTimeUtc2.ToString("u"),
                    ServerTime = $"{fileLastWriteTimeUtc.ToFormattedDateTime(settingsModel.CultureInfo)}",
                    DateTime = file.LastWriteTimeUtc,
                    Size = Doubles.ConvertByteSizeToString(file.Length, 1),
                    Duration = fileDuration
                });
            }

            // Read information
            viewModel.Files = (fileOrder == FileOrder.ASC ? viewModel.Files.OrderBy(f => f.DateTime) : viewModel.Files.OrderByDescending(f => f.DateTime))
                .Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();


            // Generate paging
            viewModel.Pagination = new PaginationViewModel(totalNumberOfFilesFound, page, numberOfItems);
            // Rows were sorted by that unconverted server time, ascending or descending, then cut
            // to one page: with 20 items per page, page 3 skips 40 rows and keeps rows 41 to 60.
            // Pagination uses the filtered total, not the page size.
            viewModel.Pagination.GeneratePages();
        }

        return viewModel;
    }

    /// <summary>
    /// Names are compared with ==, so case-sensitively. An applicationId of zero or less selects
    /// configurations stored with ApplicationId 0; any other value must match exactly. The first
    /// match is returned, or null when none matches.
    /// </summary>
    internal static SshLocationConfiguration GetSshLocation(SettingsModel settingsModel, string resourceName,
        int applicationId)
    {
        return applicationId <= 0
            ? settingsModel.SSHLocations.FirstOrDefault(l => l.Name == resourceName && l.ApplicationId == 0)
            : settingsModel.SSHLocations.FirstOrDefault(l => l.Name == resourceName && l.ApplicationId == applicationId);
    }


    /// <summary>
    /// Returns one file of the location, GZip-compressed and held entirely in memory. The
    /// identifier must equal the FullName of an entry that the location's own recursive listing and
    /// filters produce; anything else throws SftpPathNotFoundException.
    /// </summary>
    internal static Transfer GetFile(SettingsModel settingsModel, string resourceName, int applicationId,
        string identifier)
    {
        var fileData = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.Stream
        };

        var sshLocation = GetSshLocation(settingsModel, resourceName, applicationId) ?? throw new EntryPointNotFoundException($"There is a problem to match a configuration for Resource: '{resourceName}', Application ID: {applicationId}. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting");

        using (var sftpClient = CreateSFTPClient(sshLocation))
        {
            sftpClient.Connect();

            // Only files that are part of the watched location can be downloaded.
            var sshFile = GetFilesRecursive(sftpClient, sshLocation, sshLocation.Folder, 0)
                              .FirstOrDefault(f => f.FullName == identifier)
                          ?? throw new SftpPathNotFoundException(
                              $"The file '{identifier}' was not found in the location for Resource: '{resourceName}'");
            fileData.Name = sshFile.Name;


            using (var memoryStream = new MemoryStream())
            {
                // Disposing the GZipStream closes the MemoryStream too, but ToArray still works on
                // a closed MemoryStream.
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    using (Stream stream = sftpClient.OpenRead(sshFile.FullName))
                    {
                        try
                        {
                            CopyTo(stream, gZipStream);
                        }
                        finally
                        {
                            stream.Close();
                        }
                    }
                }

                // Read only after the GZipStream using has ended, so the final compressed block is
                // already written.
                var compressedFile = memoryStream.ToArray();

                // Size is the compressed length, not the size of the remote file.
                fileData.Size = compressedFile.LongLength;
                fileData.Content = compressedFile;
            }

            // Disconnect.
            try
            {
                sftpClient.Disconnect();
            }
            catch
            {
            }
        }

        return fileData;
    }

    /// <summary>
    /// Copies src to dest through a 4096-byte buffer, writing only the bytes each Read returned,
    /// until Read returns 0 at end of stream.
    /// </summary>
    private static void CopyTo(Stream src, Stream dest)
    {
        var bytes = new byte[4096];

        int cnt;

        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) dest.Write(bytes, 0, cnt);
    }
}
