/*
 * Checks configured Windows/SMB and DFS folders for files older than warning and error ages, and
 * reports each folder as a Resource with a status and log text. Process converts a
 * FolderConfiguration into a ResourcePath and picks how to run the scan: under impersonation,
 * inside a NetworkConnection, or as the current identity. InternalProcess then gets the files from
 * GetFilesRecursive, counts those past each cut-off and lets FilterHelper.Evaluate choose the
 * status. ListFiles_Edit builds a paged, per-file view of the same scan, and GetFile returns one
 * gzip-compressed file from inside the configured folder. Process and InternalProcess turn
 * failures into Fault resources, while ListFiles_Edit and GetFile let exceptions reach their
 * callers.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.MonitoringAgent.FileFolder.Models.ViewModels;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Principal;
using Gallerel.Libraries.Common.Windows.Security;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// Every member declared here is static, so the class keeps no per-folder state; the only field
    /// is the shared logger.
    /// </summary>
    public class SMBWindowsLocationsHelper : BaseLocationsHelper
    {
        /// <summary>
        /// All messages from this helper are logged under one fixed logger name, so they can be
        /// filtered together in the diagnostics output.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("SMB/Windows Helper");

        /// <summary>
        /// Matches by name and application only, not by category. An applicationId of zero or less
        /// is treated as 0, so -1 finds folders whose ApplicationId is 0. The first match wins when
        /// names repeat, and the result is null when nothing matches.
        /// </summary>
        internal static FolderConfiguration GetFolderConfiguration(SettingsModel settingsModel,
            string resourceName, int applicationId)
        {
            if (applicationId <= 0)
            {
                return settingsModel.Folders.FirstOrDefault(l =>
                    l.Name == resourceName
                    && l.ApplicationId == 0);
            }
            else
            {
                return settingsModel.Folders.FirstOrDefault(l =>
                    l.Name == resourceName
                    && l.ApplicationId == applicationId);
            }
        }

        /// <summary>
        /// Process Windows/SMB Folder for files
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static Resource Process(SettingsModel settingsModel, FolderConfiguration folder)
        {
            // rp is assigned inside the try, so the outer catch cannot rely on it and builds its
            // fallback resource from folder instead.
            ResourcePath rp;
            // Each branch below assigns resource, so the method returns null only if a branch
            // finishes without setting it.
            Resource resource = null;

            try
            {
                // StatusCode starts as Success here; only evaluation or a fault changes it later.
                rp = ConvertFolderConfigurationToResourcePath(folder);


                // Check Credentials (if any)
                if (rp.Impersonation != null && rp.Impersonation.Enabled)
                {
                    // InternalProcess runs inside the delegate, so every file system call it makes
                    // uses the impersonated identity. Any exception that escapes this call is
                    // reported as a login failure.
                    try
                    {
                        // Try to login and check folder
                        Gallerel.Libraries.Common.Windows.Security.Impersonation.ImpersonateUser(
                            rp.Impersonation.DomainUser.GetDomain(),
                            rp.Impersonation.DomainUser.GetUser(),
                            rp.Impersonation.Password,
                            Gallerel.Libraries.Common.Windows.Security.Impersonation.LogonTypes.Interactive,
                            () =>
                            {
                                // Run protected code
                                resource = InternalProcess(settingsModel, rp);
                            });
                    }
                    catch (Exception e)
                    {
                        log.Warn("Could not login using impersonation to process folder", e);

                        // The fault status and message are stored on rp and then copied into the
                        // returned Resource.
                        rp.StatusCode = ResourceStatusCode.Fault;
                        var errorList = new List<String>();
                        errorList.Add(e.Message);
                        rp.ExceptionMessage = e.Message;

                        // ErrorCode stays 0 even on a fault. Callers read StatusCode and LogText
                        // instead.
                        resource = new Resource
                        {
                            ErrorCode = 0,
                            StatusCode = rp.StatusCode,
                            LogText = String.Empty,
                            Description = rp.GenerateResourceDescription(),
                            CategoryId = rp.CategoryId,
                            ApplicationId = rp.ApplicationId,
                            Name = rp.Name
                        };

                        // LogText gets the prefix only when a message exists. Otherwise it stays
                        // empty.
                        if (!string.IsNullOrEmpty(rp.ExceptionMessage))
                        {
                            resource.LogText = "Could not login using impersonation. Error : " + rp.ExceptionMessage;
                        }
                    }
                }
                else if (rp.NetworkCredential != null && rp.NetworkCredential.Enabled)
                {
                    // Only Win32Exception is caught in this branch. Any other exception from the
                    // connection or the scan falls through to the outer catch and gets its generic
                    // configuration message.
                    try
                    {
                        System.Net.NetworkCredential networkCredentials = GetNetworkCredentials(rp.NetworkCredential);
                        // The connection is disposed as soon as InternalProcess returns, so it
                        // lasts only for this one scan.
                        using (new NetworkConnection(rp.Folder, networkCredentials))
                        {
                            resource = InternalProcess(settingsModel, rp);
                        }
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        log.Warn("There is a problem to login using the network credentials to process the target folder", ex);

                        rp.StatusCode = ResourceStatusCode.Fault;
                        var errorList = new List<String>();
                        errorList.Add(ex.Message);
                        rp.ExceptionMessage = ex.Message;

                        resource = new Resource
                        {
                            ErrorCode = 0,
                            StatusCode = rp.StatusCode,
                            LogText = String.Empty,
                            Description = rp.GenerateResourceDescription(),
                            CategoryId = rp.CategoryId,
                            ApplicationId = rp.ApplicationId,
                            Name = rp.Name
                        };

                        if (!string.IsNullOrEmpty(rp.ExceptionMessage))
                        {
                            resource.LogText = "Could not login using network credentials. Error : " + rp.ExceptionMessage;
                        }
                    }
                }
                else
                {
                    // Without impersonation or network credentials, the folder is read as the
                    // identity the agent process already runs under.
                    resource = InternalProcess(settingsModel, rp);
                }
            }
            catch (Exception e)
            {
                // Logging the current Windows identity shows which account attempted the access
                // when permissions are the cause.
                log.Debug("Running impersonation user: " + WindowsIdentity.GetCurrent().Name);
                log.Error("Could not process folder", e);

                // Built from the original folder configuration because rp may not have been
                // assigned when the exception was thrown.
                resource = new Resource
                {
                    ErrorCode = 0,
                    StatusCode = ResourceStatusCode.Fault,
                    LogText = "There is a problem with the configuration. Contact the System Administrator to resolve this issue. There is additional information in the diagnostics files",
                    Description = folder.GenerateResourceDescription(),
                    CategoryId = folder.CategoryId,
                    ApplicationId = folder.ApplicationId,
                    Name = folder.Name
                };
            }

            return resource;
        }

        /// <summary>
        /// Does no file system access. It emits one default resource per skipped configuration,
        /// each with the fixed "not active now" log text, and returns an empty list for empty
        /// input.
        /// </summary>
        internal static IEnumerable<Resource> ProcessScheduledNotActiveNow(IEnumerable<FolderConfiguration> locationsToSkip)
        {
            var resources = new List<Resource>();
            foreach (FolderConfiguration locationToSkip in locationsToSkip)
            {
                Resource resource = locationToSkip.CreateDefaultResource(locationToSkip.CategoryId);
                resource.LogText = LOGTEXT_SCHEDULED_NOT_ACTIVE_NOW;

                resources.Add(resource);
            }

            return resources;
        }

        /// <summary>
        /// Scans one folder and returns its Resource. Files older than the error cut-off are
        /// counted as errors, those older only than the warning cut-off as warnings, and
        /// FilterHelper.Evaluate turns the counts into a status. Exceptions inside the try become a
        /// Fault with the collected notes appended, so this method itself reports failures through
        /// the returned Resource.
        /// </summary>
        private static Resource InternalProcess(SettingsModel settingsModel, ResourcePath resourcePath)
        {
            var resourceErrorMessage = string.Empty;
            // warningFiles gathers every note that ends up in the log text: invalid time span
            // notes, error-age file names, the evaluation message and, last, the warning-age names
            // collected in errorFiles.
            var warningFiles = new List<string>();
            var errorFiles = new List<string>();

            try
            {
                // Directory.Exists also returns false when the caller lacks permission, so an
                // inaccessible folder is reported the same way as a missing one.
                if (!Directory.Exists(resourcePath.Folder))
                {
                    log.Debug($"Directory not found: '{resourcePath.Folder}. Configuration: '{resourcePath.Name}'");
                    throw new DirectoryNotFoundException(); // Only exception we don't care about the original message appended here. We will append our own below
                }

                // Any IO or access exception from the scan lands in the catch below and marks the
                // resource as Fault.
                List<FoundFile> files = GetFilesRecursive(resourcePath.Folder, resourcePath);
                log.Debug($"Number of files found: {files.Count}");

                int errorCount = 0, warningCount = 0;
                // MinValue is only a starting value. Each cut-off is reassigned below or an
                // exception is thrown first.
                DateTime errorTime = DateTime.MinValue,
                    warningTime = DateTime.MinValue;
                TimeSpan timespan;

                // A span string such as "1.02:00:00" means one day and two hours. With "02:00:00"
                // at 10:00 the error cut-off becomes 08:00.
                if (TimeSpan.TryParse(resourcePath.ErrorTimeSpan, out timespan))
                {
                    errorTime = DateTime.Now.Subtract(timespan);
                }
                else
                {
                    // The note is added before TimeSpan.Parse is tried on the same text. If that
                    // throws, the catch appends the note to ExceptionMessage, so the invalid value
                    // still reaches the log text.
                    warningFiles.Add("The Error time span is invalid: '" + resourcePath.ErrorTimeSpan + "'");
                    errorTime = DateTime.Now.Subtract(TimeSpan.Parse(resourcePath.ErrorTimeSpan));
                }

                if (TimeSpan.TryParse(resourcePath.WarningTimeSpan, out timespan))
                {
                    warningTime = DateTime.Now.Subtract(timespan);
                }
                else
                {
                    warningFiles.Add("The Warning time span is invalid: '" + resourcePath.WarningTimeSpan + "'");
                    warningTime = DateTime.Now.Subtract(TimeSpan.Parse(resourcePath.WarningTimeSpan));
                }

                ResourceStatusCode errorOrOk;

                var totalCounter = 0;

                // The error test runs first, and continue stops the loop there, so a file past
                // both cut-offs counts only as an error.
                foreach (FoundFile file in files)
                {
                    totalCounter++;
                    if (IsFileOld(file.DateTime, errorTime))
                    {
                        errorCount++;

                        // File names are recorded only when ReturnAllFileNames is set, as "name |
                        // formatted date" using the configured culture.
                        if (resourcePath.ReturnAllFileNames)
                        {
                            warningFiles.Add(file.Name + " | " + DateTimes.ToFormattedDateTime(file.DateTime, settingsModel.CultureInfo));
                        }

                        continue;
                    }

                    if (IsFileOld(file.DateTime, warningTime))
                    {
                        warningCount++;

                        if (resourcePath.ReturnAllFileNames)
                        {
                            errorFiles.Add(file.Name + " | " + DateTimes.ToFormattedDateTime(file.DateTime, settingsModel.CultureInfo));
                        }

                        continue;
                    }
                }

                // Evaluate receives the total, error and warning counts and returns the status.
                // Its message is kept in the log notes only when the status is not Success.
                errorOrOk = FilterHelper.Evaluate(resourcePath, files.Count, errorCount, warningCount, out resourceErrorMessage);
                resourcePath.StatusCode = errorOrOk;

                if (errorOrOk != ResourceStatusCode.Success)
                {
                    warningFiles.Add(resourceErrorMessage);
                }

                // Warning-age names join the notes only when at least one warning was counted, and
                // they come after the evaluation message.
                if (warningCount > 0)
                {
                    warningFiles.AddRange(errorFiles);
                }
            }
            catch (Exception e)
            {
                log.Error("Could not process folder", e);
                // ExceptionMessage becomes the exception text, a line break, then the notes joined
                // by ", ", for example "msg\r\nThe Error time span is invalid: 'abc'".
                resourcePath.StatusCode = ResourceStatusCode.Fault;
                resourcePath.ExceptionMessage = e.Message + "\r\n" + string.Join(", ", warningFiles.Select(t => t));
            }

            // The notes move into ErrorFilenames only when there are any, so an empty list leaves
            // ErrorFilenames as it was.
            SetErrorFilenamesElement(resourcePath, warningFiles);

            // ExceptionMessage takes priority over the file name list. If neither is set, the
            // message returned by FilterHelper.Evaluate stays as the log text.
            if (!string.IsNullOrEmpty(resourcePath.ExceptionMessage))
            {
                resourceErrorMessage = resourcePath.ExceptionMessage;
            }
            else if (resourcePath.ErrorFilenames != null)
            {
                resourceErrorMessage = string.Join("\r\n", resourcePath.ErrorFilenames);
            }

            return new Resource
            {
                Name = resourcePath.Name,
                Description = resourcePath.GenerateResourceDescription(),
                CategoryId = resourcePath.CategoryId,
                ApplicationId = resourcePath.ApplicationId,
                StatusCode = resourcePath.StatusCode,
                ErrorCode = 0,
                LogText = resourceErrorMessage
            };
        }

        /// <summary>
        /// Walks depth first: the files of the current folder come first, then each non-excluded
        /// subfolder in the order Directory.GetDirectories returns them. Files rejected by
        /// FilterHelper.IgnoreFile, judged by name and length, are skipped. Exceptions from listing
        /// a folder are not caught here and reach the caller.
        /// </summary>
        public static List<FoundFile> GetFilesRecursive(string path, ResourcePath resourcePath)
        {
            string currentFolder = path;

            var foundFilesCollection = new List<FoundFile>();

            // The two branches differ only in that a DFS path is first translated to a UNC path.
            // The recursive calls get the same ResourcePath, so each nested folder is translated
            // again.
            if (!resourcePath.IsDFSShare)
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(currentFolder);

                // Get the files in the current folder
                FileInfo[] elements = directoryInfo.GetFiles();

                foreach (var fi in elements)
                {
                    if (FilterHelper.IgnoreFile(resourcePath, fi.Name, fi.Length))
                    {
                        continue;
                    }

                    DateTime datetimeToUse;

                    // Modified selects LastWriteTime; any other TimeEvaluationType selects
                    // CreationTime. Both are local times.
                    if (resourcePath.TimeEvaluationType == TimeEvaluationType.Modified)
                    {
                        datetimeToUse = fi.LastWriteTime;
                    }
                    else
                    {
                        datetimeToUse = fi.CreationTime;
                    }


                    foundFilesCollection.Add(new FoundFile { DateTime = datetimeToUse, Name = fi.Name, FullName = fi.FullName, Length = fi.Length });
                }

                // Iterate the subfolders in the current folder
                if (resourcePath.IncludeChildFolders)
                {
                    // Excluded child folders are filtered out before recursion, so nothing beneath
                    // them is scanned.
                    foreach (var di in Directory.GetDirectories(currentFolder).Where(dir => !IsChildFolderExcluded(resourcePath, dir)))
                    {
                        // Do not process if the Folder has Reparsepoint - Will cause to Infinity Loop
                        var finfo = new FileInfo(di);
                        // A FileInfo built on a directory path still reports that directory's
                        // attributes. Skipping reparse points keeps junctions and symbolic links
                        // from creating cycles.
                        if (finfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                        {
                            // Link
                            continue;
                        }

                        foundFilesCollection.AddRange(GetFilesRecursive(di, resourcePath));
                    }
                }
            }
            else
            {
                // The path is converted to a UNC path before any access, and FullName of each file
                // reflects the translated location.
                currentFolder = DFSHelper.TranslateDFSPathToUNCPath(path, 3);

                var directoryInfo = new DirectoryInfo(currentFolder);

                // Get the files in the current folder
                FileInfo[] elements = directoryInfo.GetFiles();

                foreach (var fi in elements)
                {
                    if (FilterHelper.IgnoreFile(resourcePath, fi.Name, fi.Length))
                    {
                        continue;
                    }

                    DateTime datetimeToUse;

                    if (resourcePath.TimeEvaluationType == TimeEvaluationType.Modified)
                    {
                        datetimeToUse = fi.LastWriteTime;
                    }
                    else
                    {
                        datetimeToUse = fi.CreationTime;
                    }

                    foundFilesCollection.Add(new FoundFile { DateTime = datetimeToUse, Name = fi.Name, FullName = fi.FullName, Length = fi.Length });
                }

                // Iterate the subfolders in the current folder
                if (resourcePath.IncludeChildFolders)
                {
                    // Go deeper into folder structure
                    foreach (var di in Directory.GetDirectories(currentFolder).Where(dir => !IsChildFolderExcluded(resourcePath, dir)))
                    {
                        // Do not process if the Folder has Reparsepoint - Will cause to Infinity Loop
                        var finfo = new FileInfo(di);
                        if (finfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                        {
                            // Link
                            continue;
                        }

                        foundFilesCollection.AddRange(GetFilesRecursive(di, resourcePath));
                    }
                }
            }

            return foundFilesCollection;
        }

        /// <summary>
        /// Converts every configured folder in settings order, including disabled ones.
        /// </summary>
        private static List<ResourcePath> GetResourcesFromConfiguration(SettingsModel settingsModel)
        {
            var resources = new List<ResourcePath>();

            foreach (var folderConfiguration in settingsModel.Folders)
            {
                resources.Add(ConvertFolderConfigurationToResourcePath(folderConfiguration));
            }

            return resources;
        }

        /// <summary>
        /// A plain field-by-field copy with no validation. ExcludeChildFolder and
        /// ExcludeChildFolders are both filled from the same ExcludeChildFolders setting.
        /// </summary>
        private static ResourcePath ConvertFolderConfigurationToResourcePath(FolderConfiguration folderConfiguration)
        {
            var resource = new ResourcePath
            {
                ApplicationId = folderConfiguration.ApplicationId,
                CategoryId = folderConfiguration.CategoryId,
                Description = folderConfiguration.Description,
                Name = folderConfiguration.Name,
                IsDFSShare = folderConfiguration.IsDFSShare,
                Folder = folderConfiguration.Folder,
                WarningTimeSpan = folderConfiguration.WarningTimeSpan,
                ErrorTimeSpan = folderConfiguration.ErrorTimeSpan,
                CountEvaluationEnabled = folderConfiguration.CountEvaluationEnabled,
                WarningCount = folderConfiguration.WarningCount,
                ErrorCount = folderConfiguration.ErrorCount,
                ReturnAllFileNames = folderConfiguration.ReturnAllFileNames,
                IncludeChildFolders = folderConfiguration.IncludeChildFolders,
                ExcludeChildFolder = folderConfiguration.ExcludeChildFolders,
                Filter = folderConfiguration.Filter,
                StatusCode = ResourceStatusCode.Success,
                TimeEvaluationType = folderConfiguration.TimeEvaluationType,
                Impersonation = folderConfiguration.Impersonation,
                SchedulingIntervals = folderConfiguration.SchedulingIntervals,
                SchedulingEnabled = folderConfiguration.SchedulingEnabled,
                NetworkCredential = folderConfiguration.NetworkCredential,

                FilterSizeEnabled = folderConfiguration.FilterSizeEnabled,
                FilterSizeMax = folderConfiguration.FilterSizeMax,
                FilterSizeMin = folderConfiguration.FilterSizeMin,
                Enabled = folderConfiguration.Enabled,
                ExcludeChildFolders = folderConfiguration.ExcludeChildFolders,
                ExcludeChildFoldersByRegEx = folderConfiguration.ExcludeChildFoldersByRegEx,

                SuccessMessage = folderConfiguration.SuccessMessage,
                WarningMessage = folderConfiguration.WarningMessage,
                ErrorMessage = folderConfiguration.ErrorMessage
            };

            return resource;
        }

        /// <summary>
        /// In "Edit" mode, matched exactly and case-sensitively, only the configuration fields are
        /// filled. Any other action name also scans the folder and adds one paged row per file with
        /// its status and age. The configuration must match application, category and name, or an
        /// EntryPointNotFoundException explains the mismatch.
        /// </summary>
        internal static SSHFilesDetailsViewModel ListFiles_Edit(SettingsModel settingsModel, string resourceName, int categoryId, int applicationId, int numberOfItems, int page, FileOrder fileOrder, string categoryName, string applicationName, string actionName)
        {
            var resources = GetResourcesFromConfiguration(settingsModel);

            FolderConfiguration localFolderConfiguration = settingsModel.Folders.FirstOrDefault(f => f.ApplicationId == applicationId && f.CategoryId == categoryId && (Strings.Compare(f.Name, resourceName))) ?? throw new EntryPointNotFoundException($@"There is a problem to match a configuration for Resource: '{resourceName}' for Category ID: {categoryId} Name='{categoryName}', Application ID: {applicationId} Name='{applicationName}'. The configuration may recently changed. Please retry the operation shortly, or contact the System Administrator for further troubleshooting");

            ResourcePath localLocation = ConvertFolderConfigurationToResourcePath(localFolderConfiguration);

            bool isEditMode = actionName == "Edit";

            // Get configuration to evaluate what date / time HINT to use - Default if item is not found
            FolderConfiguration folderConfiguration = GetFolderConfiguration(settingsModel, resourceName, applicationId);

            // In list mode the time spans are parsed and shown in readable form, so an unparsable
            // span throws here. Edit mode shows the raw strings.
            var viewModel = new SSHFilesDetailsViewModel
            {
                ActionName = actionName,
                Title = isEditMode ? "Edit" : "List files",
                Name = localLocation.Name,
                IsEditMode = isEditMode,
                Description = localLocation.Description,
                ApplicationName = applicationName,
                CategoryName = categoryName,
                Filter = localLocation.Filter,
                Sort = fileOrder,
                IncludeChildFolders = localLocation.IncludeChildFolders,
                IsDFSShare = localLocation.IsDFSShare,
                RootFolder = localLocation.Folder,
                TimeEvaluationType = Enum.GetName(typeof(TimeEvaluationType), localFolderConfiguration.TimeEvaluationType),
                ErrorTimeSpan = isEditMode ? localLocation.ErrorTimeSpan : TimeSpan.Parse(localLocation.ErrorTimeSpan).ToReadableString(),
                WarningTimeSpan = isEditMode ? localLocation.WarningTimeSpan : TimeSpan.Parse(localLocation.WarningTimeSpan).ToReadableString(),
                CountEvaluationEnabled = localLocation.CountEvaluationEnabled,
                EvaluationType = Enum.GetName(typeof(TimeEvaluationType), folderConfiguration.TimeEvaluationType),
                WarningCount = localLocation.WarningCount,
                ErrorCount = localLocation.ErrorCount,
                SuccessMessage = localLocation.SuccessMessage,
                WarningMessage = localLocation.WarningMessage,
                ErrorMessage = localLocation.ErrorMessage,

                // File Size:
                FilterSizeEnabled = localLocation.FilterSizeEnabled,
                MaxSize = localLocation.FilterSizeMax,
                MinSize = localLocation.FilterSizeMin,

                // Check if there are any filters at all on this Configuration
                FilterExists =
                !string.IsNullOrWhiteSpace(localFolderConfiguration.Filter) ||
                localFolderConfiguration.ExcludeChildFolders.Count > 0 ||
                localFolderConfiguration.ExcludeChildFoldersByRegEx.Count > 0 ||
                localFolderConfiguration.FilterSizeEnabled
            };

            if (!isEditMode)
            {
                DateTime error;
                DateTime warning;
                List<FoundFile> files = null;

                // Credentials are tried in the same order as in Process. Unlike Process, failures
                // are not turned into a Resource: the impersonation error is logged and rethrown,
                // and network errors propagate directly.
                if (localLocation.Impersonation != null && localLocation.Impersonation.Enabled)
                {
                    try
                    {
                        Gallerel.Libraries.Common.Windows.Security.Impersonation.ImpersonateUser(localLocation.Impersonation.DomainUser.GetDomain(), localLocation.Impersonation.DomainUser.GetUser(), localLocation.Impersonation.Password, Gallerel.Libraries.Common.Windows.Security.Impersonation.LogonTypes.Interactive, () =>
                        {
                            log.Debug("Running as impersonation user: " + WindowsIdentity.GetCurrent().Name);

                            files = GetFilesRecursive(localLocation.Folder, localLocation); // List now.. or File details
                        });
                    }
                    catch (Exception e)
                    {
                        log.Error("Can not login using the current impersonation to get the file details", e);
                        throw;
                    }
                }
                else if (localLocation.NetworkCredential != null && localLocation.NetworkCredential.Enabled)
                {
                    System.Net.NetworkCredential networkCredentials = GetNetworkCredentials(localLocation.NetworkCredential);
                    using (new NetworkConnection(localLocation.Folder, networkCredentials))
                    {
                        files = GetFilesRecursive(localLocation.Folder, localLocation);
                    }
                }
                else
                {
                    files = GetFilesRecursive(localLocation.Folder, localLocation);
                }

                // The count is taken before paging, so pagination reflects every matching file and
                // not just the current page.
                int count = files.Count;

                error = DateTime.Now.Subtract(TimeSpan.Parse(localLocation.ErrorTimeSpan));
                warning = DateTime.Now.Subtract(TimeSpan.Parse(localLocation.WarningTimeSpan));

                // One timestamp is shared by every row, so all ages are measured from the same
                // instant.
                DateTime now1 = DateTime.Now;

                foreach (var file in files)
                {
                    ResourceStatusCode resourceStatusCode = ResourceStatusCode.Success;
                    // The file's age is floored and formatted for display, using Years as the
                    // display format.
                    var impact = now1.Subtract(file.DateTime).Floor().ToReadableString(1, TimeSpans.DisplayFormat.Years);
                    // The same error-before-warning order as in InternalProcess, so each row gets
                    // exactly one status.
                    if (IsFileOld(file.DateTime, error))
                    {
                        resourceStatusCode = ResourceStatusCode.Error;
                    }
                    else if (IsFileOld(file.DateTime, warning))
                    {
                        resourceStatusCode = ResourceStatusCode.Warning;
                    }

                    // Time uses the "u" sortable pattern, which formats the value as-is without
                    // converting it to UTC.
                    viewModel.Files.Add(new FileRowViewModel
                    {
                        Name = file.Name,
                        StatusCode = resourceStatusCode,
                        FullPath = file.FullName,
                        Time = file.DateTime.ToString("u"),
                        DateTime = file.DateTime,
                        Size = file.Length.ConvertByteSizeToString(1),
                        Duration = impact
                    });
                }

                // Pages are 1-based. Page 3 with 20 items per page skips 40 files and takes the
                // next 20, ordered by time as fileOrder asks (oldest first for ASC).
                viewModel.Files = (fileOrder == FileOrder.ASC ? viewModel.Files.OrderBy(f => f.DateTime) : viewModel.Files.OrderByDescending(f => f.DateTime))
                   .Skip(numberOfItems * (page - 1))
                   .Take(numberOfItems)
                   .ToList();

                // Built from the unpaged total, the requested page and the page size.
                viewModel.Pagination = new PaginationViewModel(count, page, numberOfItems);
                viewModel.Pagination.GeneratePages();
            }

            return viewModel;
        }

        /// <summary>
        /// The domain is passed only when it is not blank. A DomainUser without a domain gives a
        /// credential with just user name and password.
        /// </summary>
        private static System.Net.NetworkCredential GetNetworkCredentials(Models.Settings.Impersonation impersonationNetworkCredential)
        {
            System.Net.NetworkCredential networkCredentials;

            if (!string.IsNullOrWhiteSpace(impersonationNetworkCredential.DomainUser.GetDomain()))
            {
                networkCredentials = new System.Net.NetworkCredential(impersonationNetworkCredential.DomainUser.GetUser(), impersonationNetworkCredential.Password, impersonationNetworkCredential.DomainUser.GetDomain());
            }
            else
            {
                networkCredentials = new System.Net.NetworkCredential(impersonationNetworkCredential.DomainUser.GetUser(), impersonationNetworkCredential.Password);
            }

            return networkCredentials;
        }

        /// <summary>
        /// Unlike ListFiles_Edit, this lookup uses First with an ordinal, case-sensitive name
        /// comparison, so no match throws InvalidOperationException. The identifier is a file path
        /// that must resolve inside the configured folder.
        /// </summary>
        internal static Transfer GetFile(SettingsModel settingsModel, string resourceName, int categoryId, int applicationId, string identifier)
        {
            var resources = GetResourcesFromConfiguration(settingsModel);
            ResourcePath localLocation = ConvertFolderConfigurationToResourcePath(settingsModel.Folders.First(f => f.ApplicationId == applicationId && f.CategoryId == categoryId && (string.Compare(f.Name, resourceName) == 0)));

            // The content type and format are fixed values, whatever kind of file is returned.
            var transferFile = new Transfer { ContentType = "application/octet-stream", Format = FileFormat.XML };

            // GetFullPath resolves ".." segments and relative paths against the current directory
            // before the containment check.
            string fullPath = Path.GetFullPath(identifier);

            if (!IsPathInsideFolder(fullPath, localLocation.Folder))
            {
                throw new FileNotFoundException("WRONG PATH!");
            }

            // Just to play nice, we will get the filename and use in the output.
            var file = new FileInfo(fullPath);
            transferFile.Name = file.Name;

            // Read and encode the file to avoid locks
            using (var memoryStream = new MemoryStream())
            {
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    // FileShare.ReadWrite lets the file be read while other processes keep it open
                    // for writing.
                    using (var fileToStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        try
                        {
                            CopyTo(fileToStream, gZipStream);
                        }
                        finally
                        {
                            fileToStream.Close();
                        }
                    }
                }

                byte[] bytes = memoryStream.ToArray();

                // Size is the compressed length, not the size of the file on disk.
                transferFile.Size = bytes.Length;
                transferFile.Content = bytes;
            }

            return transferFile;
        }

        /// <summary>
        /// The base folder always gets exactly one trailing separator, so with "C:\Data" a path in
        /// "C:\Data2\x" does not match while "C:\Data\x" does. The folder path itself does not
        /// match, an empty folder means the current directory, and case is ignored.
        /// </summary>
        private static bool IsPathInsideFolder(string fullPath, string folder)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies in 4096-byte chunks until Read returns 0, writing only the bytes actually read in
        /// each pass.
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

        /// <summary>
        /// Add Error Computer Filenames to List element
        /// </summary>
        /// <param name="errorList"></param>
        /// <param name="errorFiles"></param>
        public static void SetErrorFilenamesElement(ResourcePath errorList, List<string> errorFiles)
        {
            // A null or empty list leaves ErrorFilenames untouched. Otherwise the names are copied
            // to an array and the caller's list is cleared, so it is empty after this call.
            if (errorFiles != null && errorFiles.Count > 0)
            {
                errorList.ErrorFilenames = errorFiles.ToArray();
                errorFiles.Clear();
            }
        }
    }
}
