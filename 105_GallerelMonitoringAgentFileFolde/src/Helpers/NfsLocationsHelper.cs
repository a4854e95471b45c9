/*
 * Checks NFS folders for files that are too old and turns each configured location into a
 * monitoring Resource; it also lists a folder's files for a details view and downloads single
 * files as GZip. Process opens one connection per connection group through ConnectNfsClient, which
 * resolves the host to IPv4, connects and fetches the exported devices. For each folder, GetFiles
 * mounts the longest export that prefixes it and GetFilesRecursive walks it. The resulting file
 * ages are counted against error and warning cutoffs and passed to FilterHelper.Evaluate. Folders
 * that cannot be listed travel through the data as placeholder entries named "N/A", and all NFS
 * sessions are serialized by one static lock.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    using JetBrains.Annotations;
    using LazyCache;
    using log4net;
    using NFSLibrary.NFSClient;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Common.Mustache;
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.Libraries.Models.Generic.File;
    using Gallerel.MonitoringAgent.FileFolder.Models;
    using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
    using Gallerel.MonitoringAgent.FileFolder.Models.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using Generic = Gallerel.Libraries.Common.Generic;

    /// <summary>
    /// Only the debug-output switch is instance state; connecting, listing and reading are static,
    /// and both GetFiles overloads share the same listing path.
    /// </summary>
    internal class NfsLocationsHelper : BaseLocationsHelper
    {
        /// <summary>
        /// Static, so it serializes NFS work across every NfsLocationsHelper instance: Process, the
        /// listing in ListFiles_Edit and GetFile all take it, and only one mount/unmount sequence
        /// runs at a time.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Only EnableDebugOutput is read here; it decides whether the accumulated connection trace
        /// is written to the Debug log when a folder fails.
        /// </summary>
        private readonly ExtendedServiceSettings _extendedServiceSettings;

        private static readonly ILog log = LogManager.GetLogger("NFS Helper");

        public NfsLocationsHelper(ExtendedServiceSettings extendedServiceSettings)
        {
            _extendedServiceSettings = extendedServiceSettings;
        }

        /// <summary>
        /// Returns one Resource per location in the group rather than throwing. Connection failures
        /// and servers with no exports become Failed resources with explanatory LogText. Per-folder
        /// exceptions are caught inside the loop, so one bad folder does not stop the others from
        /// being evaluated.
        /// </summary>
        public List<Resource> Process(SettingsModel settingsModel, IGrouping<NfsConnectionGroup, NfsLocationConfiguration> nfsConnectionGroup)
        {
            var resources = new List<Resource>();

            // Same NFS connection group must execute 1 asset at the time!!!
            // We must make a lock around everything!!!
            // Nfs have a state we are depending on for making actions -> mount, unmount, list, delete, archive!!!!
            lock (_lock)
            {
                // Declared before the try so the outer catch can still disconnect the client, and
                // so the per-folder catch can log the trace.
                NFSClient nfsClient = null;
                List<string>? devices = null;
                var debugOutput = new List<string>();
                IPAddress? connectWithAddress = null;
                Encoding? encoding = null;

                try
                {
                    // A single connection serves every folder in the group. The same call fills
                    // the debug trace and the exported device list; DNS, IPv4 or connect failures
                    // jump to the outer catch.
                    nfsClient = ConnectNfsClient(nfsConnectionGroup.Key, out encoding, out connectWithAddress, out debugOutput, out devices);

                    string? exceptionMessageStart = null;

                    // With at least one export listed, each folder is evaluated; otherwise every
                    // folder is reported Failed without being looked at.
                    if (devices != null & devices.Count > 0)
                    {
                        exceptionMessageStart = null;

                        // Always process the longest devices / exports first!!!
                        // When is the folder a substring of a share link why we need this one!!!
                        devices = devices.OrderByDescending(d => d.Length).ToList();

                        // Aggregate would throw on an empty list, but this branch is only entered
                        // with Count > 0; the exports are joined with CRLF for the trace.
                        debugOutput.Add("Start foreach (string strDev in devices) [" + devices.Aggregate((c, n) => c + "\r\n" + n) + "]");
                        foreach (var folder in nfsConnectionGroup)
                        {
                            // Each folder gets a fresh ResourcePath that starts at Success; its
                            // status and messages build up below and are copied into the Resource
                            // at the end of the iteration.
                            var resourcePath = ConvertFolderConfigurationToResourcePath(folder);
                            var errorMessages = new List<string>();

                            if (nfsClient != null)
                            {
                                try
                                {
                                    // GetFiles returns null when no export is a prefix of the
                                    // folder; the throw turns that into a per-folder failure
                                    // handled by the catch below.
                                    var files = GetFiles(nfsClient, devices, ref debugOutput, folder, resourcePath) ?? throw new Exception("Could not locate the NFS folder: " + folder.Folder);

                                    if (_extendedServiceSettings.EnableDebugOutput)
                                    {
                                        log.Debug($"Number of files found: {files.Count}");
                                    }

                                    // Counters for FilterHelper.Evaluate: files older than the
                                    // error cutoff, files between the warning and error cutoffs,
                                    // and placeholder entries for folders that could not be
                                    // listed.
                                    var filesDoNotMeetingCriteria = 0;
                                    var inaccessigbleFolders = 0;
                                    var filesDoNotMeetingWarningCriteria = 0;

                                    var utcNow = DateTime.UtcNow;
                                    // Cutoffs are absolute UTC instants. For example,
                                    // ErrorTimeSpan "01:00:00" evaluated at 12:00 UTC gives 11:00
                                    // UTC, and IsFileOld compares each file time against it. A
                                    // malformed time span makes TimeSpan.Parse throw, and the
                                    // folder is then reported Failed by the catch.
                                    var utcErrorDateTime = utcNow.Subtract(TimeSpan.Parse(resourcePath.ErrorTimeSpan));
                                    var utcWarningDateTime = utcNow.Subtract(TimeSpan.Parse(resourcePath.WarningTimeSpan));

                                    foreach (var file in files)
                                    {
                                        // Only Modified selects the modification time here; every
                                        // other evaluation type falls back to the creation time.
                                        var evaluateDateTime = resourcePath.TimeEvaluationType == TimeEvaluationType.Modified ? file.ModifiedDateTime : file.CreateDateTime;

                                        // Placeholders are tested before age because their
                                        // MinValue dates would otherwise count as old. Only the
                                        // first placeholder marks the folder Failed and adds the
                                        // message, so it appears once however many subfolders were
                                        // unreadable.
                                        if (inaccessigbleFolders == 0 && file.Filename == "N/A")
                                        {
                                            // Set as Failed immediately but continue with the other files.
                                            resourcePath.StatusCode = ResourceStatusCode.Failed;
                                            errorMessages.Add("One or more inaccessible folders found");
                                            inaccessigbleFolders++;
                                        }
                                        else if (file.Filename == "N/A")
                                        {
                                            inaccessigbleFolders++;
                                        }
                                        else if (IsFileOld(evaluateDateTime, utcErrorDateTime))
                                        {
                                            // Error-aged files are always counted, but they are
                                            // listed by name with their time, formatted in the
                                            // configured culture, only when ReturnAllFileNames is
                                            // set.
                                            filesDoNotMeetingCriteria++;

                                            if (resourcePath.ReturnAllFileNames)
                                            {
                                                errorMessages.Add(string.Format("{0} | {1}", file, evaluateDateTime.ToFormattedDateTime(settingsModel.CultureInfo)));
                                            }
                                        }
                                        else if (IsFileOld(evaluateDateTime, utcWarningDateTime))
                                        {
                                            filesDoNotMeetingWarningCriteria++;
                                        }
                                    }

                                    // The total passed in includes placeholder entries as well as
                                    // real files.
                                    var statuscode = FilterHelper.Evaluate(resourcePath, files.Count, filesDoNotMeetingCriteria, filesDoNotMeetingWarningCriteria, out var resultExceptionMessage);

                                    // A Failed status set by an inaccessible folder sticks:
                                    // Evaluate's result cannot downgrade it. Evaluate's message is
                                    // still added below when its own result is not Success.
                                    if (resourcePath.StatusCode != ResourceStatusCode.Failed)
                                    {
                                        resourcePath.StatusCode = statuscode;
                                    }

                                    if (statuscode != ResourceStatusCode.Success)
                                        errorMessages.Add(resultExceptionMessage);
                                }
                                catch (Exception exception)
                                {
                                    // Any failure (folder not found, a bad time span, an NFS error
                                    // during the walk) marks this folder Failed. Its message goes
                                    // both to the error list and to ExceptionMessage, which later
                                    // takes precedence for LogText.
                                    log.Error("Could not process NFS", exception);

                                    resourcePath.StatusCode = ResourceStatusCode.Failed;
                                    errorMessages.Add(exception.Message);
                                    resourcePath.ExceptionMessage = exception.Message;

                                    if (_extendedServiceSettings.EnableDebugOutput)
                                    {
                                        // The trace holds every step since connecting, including
                                        // earlier folders in the group, because debugOutput is
                                        // shared and appended to by GetFiles.
                                        LogFullDebug(debugOutput, connectWithAddress, encoding, folder);
                                    }
                                }

                                // Will fill up from Errors and ReturnAllFilenames!
                                SMBWindowsLocationsHelper.SetErrorFilenamesElement(resourcePath, errorMessages);
                            }
                            else
                            {
                                resourcePath.StatusCode = ResourceStatusCode.Failed;
                                resourcePath.ExceptionMessage = exceptionMessageStart;

                                if (_extendedServiceSettings.EnableDebugOutput)
                                {
                                    LogFullDebug(debugOutput, connectWithAddress, encoding, folder);
                                }
                            }

                            // LogText starts empty and is filled below from whichever source of
                            // detail exists.
                            var resource = new Resource
                            {
                                StatusCode = resourcePath.StatusCode,
                                LogText = string.Empty,
                                Description = resourcePath.GenerateResourceDescription(),
                                CategoryId = FileFolderCategories.NFSLocation,
                                ApplicationId = resourcePath.ApplicationId,
                                Name = resourcePath.Name
                            };
                            resources.Add(resource);

                            // Precedence: the exception message wins; otherwise the error
                            // filenames are joined with CRLF; with neither, LogText stays empty.
                            if (!string.IsNullOrEmpty(resourcePath.ExceptionMessage))
                            {
                                resource.LogText = resourcePath.ExceptionMessage;
                            }
                            else if (resourcePath.ErrorFilenames != null)
                            {
                                resource.LogText = string.Join("\r\n", resourcePath.ErrorFilenames);
                            }
                        }
                    }
                    else
                    {
                        // Every folder in the group gets a default Failed resource from
                        // CreateDefaultResource, carrying the same text.
                        debugOutput.Add("No devices was found for NFS, Host: " + nfsConnectionGroup.Key.Host);
                        log.Error("No devices was found for NFS, Host: " + nfsConnectionGroup.Key.Host);

                        exceptionMessageStart = "No devices was found for NFS";

                        // Send SYSTEM Resource!
                        foreach (var folder in nfsConnectionGroup)
                        {
                            var resourcePath = folder.CreateDefaultResource(FileFolderCategories.NFSLocation);
                            resourcePath.LogText = exceptionMessageStart;
                            resourcePath.StatusCode = ResourceStatusCode.Failed;

                            resources.Add(resourcePath);
                        }
                    }

                    // Disconnect on the normal path; errors are swallowed because all resources
                    // are already built.
                    try { nfsClient?.Disconnect(); }
                    catch { }
                }
                catch (Exception exception)
                {
                    // Reached mainly when ConnectNfsClient throws. Every folder in the group is
                    // then reported Failed, with the connection error text appended to a fixed
                    // hint.
                    log.Error("Unable to connect to the NFS share, Host: " + nfsConnectionGroup.Key.Host, exception);

                    var exceptionMessageStart = "Unable to connect to the NFS share, review the diagnostics log files for more details. Error: " + exception.Message;

                    // Send SYSTEM Resource!
                    foreach (var folder in nfsConnectionGroup)
                    {
                        var resourcePath = folder.CreateDefaultResource(FileFolderCategories.NFSLocation);
                        resourcePath.LogText = exceptionMessageStart;
                        resourcePath.StatusCode = ResourceStatusCode.Failed;

                        resources.Add(resourcePath);
                    }

                    // Clean up if we have unhandled connections!
                    try { nfsClient?.Disconnect(); }
                    catch { }
                }
            }

            return resources;
        }

        /// <summary>
        /// Locations skipped by their schedule are delegated to the base helper, tagged with the
        /// NFS category.
        /// </summary>
        internal static IEnumerable<Resource> ProcessScheduledNotActiveNow(IEnumerable<NfsLocationConfiguration> locationsToSkip)
        {
            return BaseLocationsHelper.ProcessScheduledNotActiveNow(locationsToSkip, FileFolderCategories.NFSLocation);
        }

#pragma warning disable S3776

        /// <summary>
        /// Mounts the first export, longest first, whose text is a case-insensitive prefix of
        /// folder.Folder, walks it, filters the results and unmounts. Returns null when no export
        /// matches. Exceptions propagate after optional logging, and debug is appended to through
        /// the ref.
        /// </summary>
        protected static List<NsfFileInfo> GetFiles(NFSClient nfsClient, List<string> devices, ref List<string> debug, NfsLocationConfiguration folder, ResourcePath rp)
        {
            List<NsfFileInfo>? files = null;

            try
            {
                // Always process the longest devices / exports first!!!
                // When is the folder a substring of a share link why we need this one!!!
                devices = devices.OrderByDescending(d => d.Length).ToList();

                // Exports are joined with CRLF into a single trace line.
                debug.Add("Start foreach (string strDev in devices) [" + devices.Aggregate((c, n) => c + "\r\n" + n) + "]");
                foreach (var strDev in devices)
                {
                    // Devices are sorted longest first, so the most specific export that starts
                    // the folder text wins. With exports "/export" and "/export/data" and folder
                    // "/export/data/in", "/export/data" is mounted and the start path is "/in".
                    if (folder.Folder.ToLower().IndexOf(strDev.ToLower()) == 0)
                    {
                        // Path is without a device
                        var startFolderPath = folder.Folder.Substring(strDev.Length);

                        debug.Add("Start nfsClient.MountDevice(" + strDev + ");");
                        nfsClient.MountDevice(strDev);


                        files = GetFilesRecursive(nfsClient, startFolderPath, rp, ref debug);

                        // Ignore ALLWAYS FILTERED FILES FROM SERACH RESULTS!!!
                        files = files.Where(f => (f.IsFile && !f.IsDir) || (f.IsDir && f.Filename == "N/A")).ToList();
                        // Applies the configured name filter and size limits through
                        // FilterHelper.IgnoreFile, using each entry's name and size.
                        files = files.Where(f => !FilterHelper.IgnoreFile(rp, f.Filename, f.Size)).ToList();
                        debug.Add("Start nfsClient.UnMountDevice(); " + strDev + ";");
                        // Unmount happens only on this path; when an exception occurs, the catch
                        // rethrows without unmounting, and callers' Disconnect handles cleanup.
                        nfsClient.UnMountDevice();
                        // Only the single most specific matching export is used; later, shorter
                        // prefixes are never mounted.
                        break;
                    }
                }

                debug.Add("End foreach (string strDev in devices)");
            }
            catch (Exception exception)
            {
                // devices is only null if the caller passed null, in which case the sort above
                // throws first, so that case is logged separately.
                if (devices == null)
                {
                    log.Error("Could not Get Devices", exception);
                }

                throw;
            }

            // Stays null when no export starts the folder text, and callers treat null as
            // "folder not found".
            return files;
        }

#pragma warning restore S3776

        /// <summary>
        /// Writes one Debug entry: a header echoing the address, port, user and group settings and
        /// the encoding, followed by every trace line. Nothing is written when the trace is empty.
        /// </summary>
        private static void LogFullDebug(List<string> debug, IPAddress ipAdress, Encoding encoding, NfsLocationConfiguration folder)
        {
            if (debug.Count > 0)
            {
                log.Debug($"nfsClient.Connect({ipAdress}, {folder.UsePrivilegedPorts}, {folder.UserId}, {folder.GroupId}, {30}, {encoding}, {true})" + "\r\n" + debug.Aggregate((c, n) => c + "\r\n" + n));
            }
        }

        /// <summary>
        /// Lists a single location on its own connection, built from a one-folder connection group.
        /// It disconnects in both outcomes and throws when no export matches. It does not lock, so
        /// ListFiles_Edit calls it inside the shared lock.
        /// </summary>
        private List<NsfFileInfo> GetFiles(NfsLocationConfiguration folder, ResourcePath rp)
        {
            List<NsfFileInfo> files = null;

            NFSClient nfsClient;
            Encoding encoding;
            IPAddress ipAddress;
            List<string> debug;
            List<string> devices;

            var nfsConnectionGroup = new NfsConnectionGroup(folder);

            // If connecting throws, no client exists yet, so the exception leaves directly with
            // nothing to disconnect.
            nfsClient = ConnectNfsClient(nfsConnectionGroup, out encoding, out ipAddress, out debug, out devices);

            try
            {
                files = GetFiles(nfsClient, devices, ref debug, folder, rp);
            }
            catch
            {
                if (_extendedServiceSettings.EnableDebugOutput)
                {
                    LogFullDebug(debug, ipAddress, encoding, folder);
                }

                try { nfsClient?.Disconnect(); }
                catch { }

                throw;
            }

            // Disconnects before the null check so the connection is not left open when the
            // not-found exception is thrown.
            nfsClient?.Disconnect();

            // Null means no exported device starts the configured folder path.
            if (files == null)
            {
                throw new Exception("Could not locate the NFS folder: '" + folder.Folder + "', Configuration: " + folder.Name);
            }

            return files;
        }

        /// <summary>
        /// Connects and returns the client along with its exported devices. Encoding is ASCII
        /// unless UTF8 is configured. User and group ids are sent only when UseIdEnabled is set;
        /// otherwise zeros are sent. On failure it logs and rethrows after recording the step in
        /// the trace.
        /// </summary>
        private static NFSClient ConnectNfsClient(NfsConnectionGroup folder, out Encoding encoding, out IPAddress connectWithAddress, out List<string> debug, out List<string>? devices)
        {
            var nfsClient = new NFSClient(folder.Version);

            encoding = Encoding.ASCII;
            if (folder.Encoding == NfsEncoding.UTF8)
            {
                encoding = Encoding.UTF8;
            }

            var addresses = Dns.GetHostAddresses(folder.Host);
            connectWithAddress = addresses[0];

            // Example: a host resolving to an IPv6 address followed by an IPv4 one switches to the
            // IPv4 address. A host resolving only to IPv6 keeps it and fails the check below.
            if (addresses.Count() > 1)
            {
                if (addresses.Any(i => i.AddressFamily == AddressFamily.InterNetwork))
                {
                    connectWithAddress = addresses.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetwork);
                }
            }

            // Only IPv4 is accepted; an unresolvable-to-IPv4 host fails before any NFS traffic.
            if (connectWithAddress.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new Exception("Host: '" + folder.Host + "' could not be resolved to an IPv4 address!");
            }

            debug = new List<string>();
            devices = null;

            try
            {
                if (folder.UseIdEnabled)
                {
                    debug.Add($"Trying to connect to IP: {connectWithAddress}, privileged port: {folder.UsePrivilegedPorts}, user: {folder.UserId}, group: {folder.GroupId}, encoding: {encoding}");

                    nfsClient.Connect(connectWithAddress, folder.UserId, folder.GroupId, 60000, encoding, folder.UsePrivilegedPorts, true);

                    debug.Add("Connected!");
                }
                else
                {
                    debug.Add($"Trying to connect to IP: {connectWithAddress}, privileged port: {folder.UsePrivilegedPorts}");

                    nfsClient.Connect(connectWithAddress, 0, 0, 60000, encoding, folder.UsePrivilegedPorts, true);

                    debug.Add("Connected!");
                }

                debug.Add("Start GetExportedDevices");
                // These export paths are what GetFiles and GetFile match against the configured
                // folder text.
                devices = nfsClient.GetExportedDevices();
                debug.Add("End GetExportedDevices");
            }
            catch (Exception exception)
            {
                debug.Add("Could not Connect :(");
                log.Error("Could not Connect", exception);
                throw;
            }
            return nfsClient;
        }

        /// <summary>
        /// Lists one folder relative to the mounted export, stats each entry and returns files plus
        /// placeholders, recursing into subfolders when IncludeChildFolders is set. A listing or
        /// stat failure adds one "N/A" placeholder for this folder instead of throwing, so sibling
        /// folders are still walked. Entries collected before the failure are kept.
        /// </summary>
        private static List<NsfFileInfo> GetFilesRecursive(NFSClient nfsClient, string path, ResourcePath resourcePath, ref List<string> debug)
        {
            var files = new List<NsfFileInfo>();
            var info = new List<NsfFileInfo>();

            // Example: "/in/sub" becomes "in\sub", and "" stays "" for the export root; every path
            // join below uses a backslash.
            path = path.TrimStart('/').Replace('/', '\\');

            debug.Add("Start to listen, path: " + path);

            try
            {
                var paths = nfsClient.GetItemList(path, true);

                debug.Add($"Found: {paths.Count}");

                foreach (string filepath in paths)
                {
                    // Skipping the "." and ".." entries keeps the walk from recursing into the
                    // same folder or its parent.
                    if (filepath != ".." && filepath != ".")
                    {
                        string? pf = null;

                        // At the export root the entry name alone is its path; deeper down it is
                        // joined onto the current folder.
                        if (string.IsNullOrWhiteSpace(path))
                        {
                            pf = filepath;
                        }
                        else
                        {
                            pf = path + @"\" + filepath;
                        }

                        // When no attributes come back, the entry is recorded with Size -1, the
                        // current time and both flags set. Being IsDir, it is then recursed into
                        // as a subfolder.
                        var fileInfo = nfsClient.GetItemAttributes(pf, false);

                        if (fileInfo != null)
                        {
                            // Tick counts are reinterpreted as UTC without conversion. IsFile is
                            // false only for FIFOs, so directories and links count as files too,
                            // and IsDir alone distinguishes directories.
                            info.Add(
                            new NsfFileInfo
                            {
                                Filename = filepath,
                                Path = path,
                                Size = fileInfo.Size,
                                CreateDateTime = new DateTime(fileInfo.CreateDateTime.Ticks, DateTimeKind.Utc),
                                ModifiedDateTime = new DateTime(fileInfo.ModifiedDateTime.Ticks, DateTimeKind.Utc),
                                IsFile = fileInfo.NFSType != NFSLibrary.Protocols.Commons.NFSItemTypes.NFFIFO,
                                IsDir = fileInfo.NFSType == NFSLibrary.Protocols.Commons.NFSItemTypes.NFDIR
                            });
                        }
                        else
                        {
                            info.Add(
                            new NsfFileInfo
                            {
                                Filename = filepath,
                                Path = path,
                                Size = -1,
                                CreateDateTime = DateTime.UtcNow,
                                ModifiedDateTime = DateTime.UtcNow,
                                IsFile = true,
                                IsDir = true
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Folder is asigned with an inaccessible folder!! We need to rise the error on this data stream!
                info.Add(
                new NsfFileInfo
                {
                    Filename = "N/A",
                    Path = path,
                    Size = 0,
                    CreateDateTime = DateTime.MinValue,
                    ModifiedDateTime = DateTime.MinValue,
                    IsFile = false,
                    IsDir = true
                });
                log.Error("Could not access folder: " + path, exception);
            }

            // Because IsFile covers directories, directory entries pass here too. They are removed
            // later by GetFiles's filter; placeholders are kept.
            files.AddRange(info.Where(i => i.IsFile || (i.IsDir && i.Filename == "N/A")));

            if (resourcePath.IncludeChildFolders)
            {
                // Recurses into every directory entry except placeholders, including entries whose
                // attributes could not be read.
                foreach (var subFolder in info.Where(i => i.IsDir && i.Filename != "N/A"))
                {
                    string? fullname = null;

                    if (string.IsNullOrWhiteSpace(path))
                    {
                        fullname = subFolder.Filename;
                    }
                    else
                    {
                        fullname = path + "\\" + subFolder.Filename;
                    }

                    // Exclusion names are normalized to backslashes with the leading one trimmed,
                    // then matched as a case-insensitive substring of the relative path. For
                    // example, "/archive" excludes "in\archive" and also "in\archive2". Regex
                    // exclusions go through FilterHelper. An excluded folder's whole subtree is
                    // skipped.
                    if (!resourcePath.ExcludeChildFolder.Any(exc => fullname.ToLower().Contains(exc.Name.Replace("/", "\\").TrimStart('\\').ToLower())) &&
                        !resourcePath.ExcludeChildFoldersByRegEx.Any(exclude => FilterHelper.RegExMatchOnFolderName(fullname, exclude)))
                    {
                        files.AddRange(GetFilesRecursive(nfsClient, fullname, resourcePath, ref debug));
                    }
                }
            }

            return files;
        }

        /// <summary>
        /// Copies the location settings into a fresh ResourcePath whose status starts at Success.
        /// </summary>
        private static ResourcePath ConvertFolderConfigurationToResourcePath(NfsLocationConfiguration folder)
        {
            return new ResourcePath
            {
                ApplicationId = folder.ApplicationId,
                Description = folder.Description,
                Name = folder.Name,
                Folder = folder.Folder,
                WarningTimeSpan = folder.WarningTimeSpan,
                ErrorTimeSpan = folder.ErrorTimeSpan,
                CountEvaluationEnabled = folder.CountEvaluationEnabled,
                WarningCount = folder.WarningCount,
                ErrorCount = folder.ErrorCount,
                IncludeChildFolders = folder.IncludeChildFolders,
                ExcludeChildFolder = folder.ExcludeChildFolders,
                Filter = folder.Filter,
                StatusCode = ResourceStatusCode.Success,

                FilterSizeEnabled = folder.FilterSizeEnabled,
                FilterSizeMax = folder.FilterSizeMax,
                FilterSizeMin = folder.FilterSizeMin,

                ExcludeChildFoldersByRegEx = folder.ExcludeChildFoldersByRegEx
            };
        }

        /// <summary>
        /// Builds the details view model for one location. In Edit mode it only echoes
        /// configuration, with time spans as raw text, and never contacts the server. Otherwise it
        /// lists all files under the lock, rates each file by age, sorts by time and cuts out one
        /// page. It throws EntryPointNotFoundException when no configuration matches.
        /// </summary>
        public SSHFilesDetailsViewModel ListFiles_Edit(SettingsModel settingsModel, string resourceName, int applicationId, int numberOfItems, int page, FileOrder fileOrder, string categoryName, string applicationName, string actionName)
        {
            var configuration = GetNfsLocation(settingsModel, resourceName, applicationId) ?? throw new EntryPointNotFoundException(string.Format("There is a problem to match a configuration for Resource: '{0}' for Category Name='{1}', Application ID: {2} Name='{3}'. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting", resourceName, categoryName, applicationId, applicationName));

            var resourcePath = ConvertFolderConfigurationToResourcePath(configuration);
            var nfsConfiguration = GetNfsLocation(settingsModel, resourceName, applicationId);

            var isEditMode = Strings.Compare(actionName, "Edit");

            var viewModel = new SSHFilesDetailsViewModel
            {
                IsEditMode = isEditMode,
                Title = isEditMode ? "Edit" : "List files",
                Name = configuration.Name,
                Description = configuration.Description,
                Filter = configuration.Filter,
                RootFolder = configuration.Folder,
                Version = configuration.Version,
                Host = configuration.Host,
                UsePrivilegedPorts = configuration.UsePrivilegedPorts,
                ApplicationName = applicationName,
                CategoryName = categoryName,
                Sort = fileOrder,
                IncludeChildFolders = configuration.IncludeChildFolders,

                FilterSizeEnabled = configuration.FilterSizeEnabled,
                MinSize = configuration.FilterSizeMin,
                MaxSize = configuration.FilterSizeMax,

                TimeEvaluationType = Enum.GetName(typeof(TimeEvaluationType), configuration.TimeEvaluationType),
                EvaluationType = Enum.GetName(typeof(TimeEvaluationType), nfsConfiguration.TimeEvaluationType),

                ErrorTimeSpan = isEditMode ? configuration.ErrorTimeSpan : TimeSpan.Parse(configuration.ErrorTimeSpan).ToReadableString(1, Generic.TimeSpans.DisplayFormat.Short),
                WarningTimeSpan = isEditMode ? configuration.WarningTimeSpan : TimeSpan.Parse(configuration.WarningTimeSpan).ToReadableString(1, Generic.TimeSpans.DisplayFormat.Short),
                CountEvaluationEnabled = configuration.CountEvaluationEnabled,
                WarningCount = configuration.WarningCount,
                ErrorCount = configuration.ErrorCount,

                SuccessMessage = configuration.SuccessMessage,
                WarningMessage = configuration.WarningMessage,
                ErrorMessage = configuration.ErrorMessage,

                FilterExists = !string.IsNullOrWhiteSpace(configuration.Filter) || configuration.ExcludeChildFolders.Count > 0 || configuration.ExcludeChildFoldersByRegEx.Count > 0 || configuration.FilterSizeEnabled
            };

            if (!isEditMode)
            {
                List<NsfFileInfo> filesAll;

                lock (_lock)
                {
                    // The instance GetFiles opens and closes its own connection, so the lock keeps
                    // it from overlapping Process and GetFile.
                    filesAll = GetFiles(configuration, resourcePath);
                }

                // Starts from the total and is decremented for ignored entries, giving the count
                // used for pagination before any paging.
                var numberOfFiles = filesAll.Count;

                var utcNow = DateTime.UtcNow;
                var utcErrorDateTime = utcNow.Subtract(TimeSpan.Parse(configuration.ErrorTimeSpan));
                var utcWarningDateTime = utcNow.Subtract(TimeSpan.Parse(configuration.WarningTimeSpan));

                foreach (var file in filesAll)
                {
                    if (FilterHelper.IgnoreFile(resourcePath, file.Filename, file.Size))
                    {
                        numberOfFiles--;
                    }
                    else
                    {
                        var statusCode = ResourceStatusCode.Success;

                        if (file.IsFile)
                        {
                            // Here Created selects the creation time and every other type uses the
                            // modification time.
                            var evaluateDateTime = configuration.TimeEvaluationType == TimeEvaluationType.Created ? file.CreateDateTime : file.ModifiedDateTime;

                            // Shown in server local time and compared in UTC. The age string is
                            // measured from the same utcNow used for the cutoffs.
                            var localTimeEvaluateDateTime = evaluateDateTime.ToLocalTime();
                            var durationString = utcNow.Subtract(evaluateDateTime).Floor(1).ToReadableString(1, Generic.TimeSpans.DisplayFormat.Full);

                            // Error takes priority over Warning; a file within both cutoffs stays
                            // Success.
                            if (IsFileOld(evaluateDateTime, utcErrorDateTime))
                            {
                                statusCode = ResourceStatusCode.Error;
                            }
                            else if (IsFileOld(evaluateDateTime, utcWarningDateTime))
                            {
                                statusCode = ResourceStatusCode.Warning;
                            }

                            string fullpath;
                            if (string.IsNullOrWhiteSpace(file.Path))
                            {
                                fullpath = file.Filename;
                            }
                            else
                            {
                                fullpath = file.Path + "\\" + file.Filename;
                            }

                            viewModel.Files.Add(new FileRowViewModel
                            {
                                Name = file.Filename,
                                StatusCode = statusCode,
                                FullPath = fullpath,
                                Time = localTimeEvaluateDateTime.ToFormattedDateTime(settingsModel.CultureInfo),
                                DateTime = localTimeEvaluateDateTime,
                                Size = ((double)file.Size).ConvertByteSizeToString(1),
                                Duration = durationString
                            });
                        }
                        else if (file.IsDir && file.Filename == "N/A")
                        {
                            // A placeholder row is shown as Failed, with the unreadable folder as
                            // its path and its action controls hidden through the "ng-hide" class.
                            viewModel.Files.Add(new FileRowViewModel
                            {
                                Name = file.Filename,
                                StatusCode = ResourceStatusCode.Failed,
                                FullPath = file.Path,
                                Time = string.Empty,
                                DateTime = file.CreateDateTime,
                                Size = ((double)file.Size).ConvertByteSizeToString(1),
                                Duration = string.Empty,
                                HideActions = "ng-hide"
                            });
                        }
                    }
                }

                // VIEWMODEL
                viewModel.Files = (fileOrder == FileOrder.ASC ? viewModel.Files.OrderBy(f => f.DateTime) : viewModel.Files.OrderByDescending(f => f.DateTime)).Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();

                // Pagination is built from the pre-paging total, not from the rows kept for this
                // page.
                viewModel.Pagination = new Libraries.Models.Generic.Mustache.ViewModels.PaginationViewModel(numberOfFiles, page, numberOfItems);
                viewModel.Pagination.GeneratePages();
            }

            return viewModel;
        }

        [CanBeNull]
        public static NfsLocationConfiguration GetNfsLocation(SettingsModel settingsModel, string resourceName, int applicationId)
        {
            NfsLocationConfiguration configuration;

            // "Application ID" is 0, this means there is no Application so we will not be able to match the actual ID on the Asset!
            if (applicationId <= 0)
            {
                configuration = settingsModel.NFSLocations.FirstOrDefault(l => l.Name == resourceName && l.ApplicationId == 0);
            }
            else
            {
                configuration = settingsModel.NFSLocations.FirstOrDefault(l => l.Name == resourceName && l.ApplicationId == applicationId);
            }

            return configuration;
        }

        /// <summary>
        /// Downloads one file as a GZip Transfer. The identifier is a path relative to the mounted
        /// export and must lie below the configured folder. The whole file is buffered in memory
        /// before compression.
        /// </summary>
        internal Transfer GetFile(SettingsModel settingsModel, string resourceName, int applicationId, string identifier)
        {
            var configuration = GetNfsLocation(settingsModel, resourceName, applicationId) ?? throw new EntryPointNotFoundException($"There is a problem to match a configuration for Resource: '{resourceName}', Application ID: {applicationId}. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting");

            var transfer = new Transfer
            {
                ContentType = "application/octet-stream",
                Format = FileFormat.GZip
            };

            // The read block size depends on the NFS version; any other version throws before a
            // connection is opened.
            var version = configuration.Version;
            int blockSize;
            switch (version)
            {
                case NFSVersion.V2:
                    blockSize = 8064;
                    break;

                case NFSVersion.V3:
                    blockSize = 8000;
                    break;

                case NFSVersion.V4:
                    blockSize = 7900;
                    break;

                default:
                    throw new NotSupportedException("Unsupported NFS version: " + version);
            }

            System.IO.Stream outputStreamRaw = new MemoryStream();

            lock (_lock)
            {
                var nfsClient = new NFSClient(configuration.Version);

                var encoding = Encoding.ASCII;
                if (configuration.Encoding == NfsEncoding.UTF8)
                {
                    encoding = Encoding.UTF8;
                }

                // These steps repeat ConnectNfsClient's setup, but without its IPv4-only check or
                // debug trace.
                var addresses = Dns.GetHostAddresses(configuration.Host);
                var connectWithAddress = addresses[0];

                if (addresses.Count() > 1)
                {
                    if (addresses.Any(i => i.AddressFamily == AddressFamily.InterNetwork))
                    {
                        connectWithAddress = addresses.FirstOrDefault(i => i.AddressFamily == AddressFamily.InterNetwork);
                    }
                }

                try
                {
                    if (configuration.UseIdEnabled)
                    {
                        nfsClient.Connect(connectWithAddress, configuration.UserId, configuration.GroupId, 60000, encoding, configuration.UsePrivilegedPorts, true);
                    }
                    else
                    {
                        nfsClient.Connect(connectWithAddress, 0, 0, 60000, encoding, configuration.UsePrivilegedPorts, true);
                    }

                    // Unlike GetFiles, exports are not sorted here, so the first prefix match in
                    // server order is used.
                    foreach (var strDev in nfsClient.GetExportedDevices())
                    {
                        if (configuration.Folder.ToLower().IndexOf(strDev.ToLower()) == 0)
                        {
                            var startFolderPath = configuration.Folder.Substring(strDev.Length);

                            // Checked before mounting. The identifier must be strictly deeper than
                            // the start path, contain no "." or ".." segments, and begin with the
                            // start path's segments, compared case-sensitively.
                            if (!IsInsideFolder(startFolderPath, identifier))
                            {
                                nfsClient.Disconnect();
                                throw new UnauthorizedAccessException("The file is not located in the configured folder: " + identifier);
                            }

                            nfsClient.MountDevice(strDev);

                            // Read appends the file's bytes to outputStreamRaw from its current
                            // position, which is 0 for the new stream.
                            Read(nfsClient, blockSize, identifier, ref outputStreamRaw);

                            nfsClient.UnMountDevice();

                            break;
                        }
                    }
                }
                catch
                {
                    // Secondary errors during cleanup are swallowed so the original exception,
                    // including the access denial above, is what propagates.
                    try { nfsClient.UnMountDevice(); }
                    catch { }

                    try { nfsClient.Disconnect(); }
                    catch { }

                    throw;
                }

                // Disconnect the NFS client only!
                nfsClient.Disconnect();
            }

            var name = identifier;
            // The name is the last path segment, for example "in\a.txt" gives "a.txt". Because the
            // test is > 0, an identifier whose only separator is at position 0 keeps its full text
            // as the name.
            if (identifier.IndexOf(@"\") > 0 || identifier.IndexOf(@"/") > 0)
            {
                var filenames = identifier.Split(new[] { @"\", "/" }, StringSplitOptions.RemoveEmptyEntries);
                name = filenames[filenames.Length - 1];
            }

            transfer.Name = name;

            // Rewind after writing so the copy reads the file from its first byte.
            outputStreamRaw.Position = 0;
            using (var outputStream = new MemoryStream())
            {
                // The GZipStream is disposed before ToArray so its final block is written;
                // MemoryStream.ToArray still works after the stream is closed.
                using (var zippedStream = new GZipStream(outputStream, CompressionMode.Compress))
                {
                    try
                    {
                        CopyTo(outputStreamRaw, zippedStream);
                    }
                    finally
                    {
                        outputStreamRaw.Close();
                    }
                }

                var bytes = outputStream.ToArray();

                transfer.Size = bytes.Length;
                transfer.Content = bytes;
            }

            return transfer;
        }

        /// <summary>
        /// Reads the file in blocks from offset 0 up to the size reported by its attributes, then
        /// calls CompleteIO. Example: size 20000 with block 8000 reads 8000, 8000 and 4000, after
        /// which length becomes 0 and the loop ends. A read returning 0 bytes also stops the loop.
        /// A null stream throws NullReferenceException.
        /// </summary>
        public static void Read(NFSClient nfsClient, int _blockSize, string fileFullName, ref System.IO.Stream outputStream)
        {
            if (outputStream != null)
            {
                var size = nfsClient.GetItemAttributes(fileFullName, true).Size;

                long currentOffset = 0;

                var fileData = (byte[])Array.CreateInstance(typeof(byte), _blockSize);
                int bytesRead;
                var length = _blockSize;

                do
                {
                    // length only shrinks; once the remaining size drops below the block size,
                    // each request asks for exactly what is left.
                    if (size < length)
                    {
                        length = (int)size;
                    }

                    if (length == 0)
                        break;

                    bytesRead = (int)nfsClient.Read(fileFullName, currentOffset, length, ref fileData);

                    outputStream.Write(fileData, 0, bytesRead);
                    size -= bytesRead;
                    currentOffset += bytesRead;
                } while (bytesRead != 0);

                outputStream.Flush();

                nfsClient.CompleteIO();
            }
            else
            {
                throw new NullReferenceException("OutputStream parameter must not be null!");
            }
        }

        /// <summary>
        /// Segment-wise containment test. With folder "/in", "in/a.txt" passes, "in" alone fails
        /// because it is not deeper, "In/a.txt" fails the ordinal comparison, and "in/../x" fails
        /// the dot check. An empty folder path, meaning the export root, accepts any non-empty item
        /// without dot segments.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string itemPath)
        {
            var separators = new[] { '\\', '/' };
            var folderParts = (folderPath ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var itemParts = (itemPath ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries);

            if (itemParts.Length <= folderParts.Length || itemParts.Any(p => p == ".." || p == "."))
            {
                return false;
            }

            for (var i = 0; i < folderParts.Length; i++)
            {
                if (!string.Equals(folderParts[i], itemParts[i], StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Copies through a 4096-byte buffer until Read returns 0; neither stream is closed or
        /// flushed here.
        /// </summary>
        private static void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
    }
}
