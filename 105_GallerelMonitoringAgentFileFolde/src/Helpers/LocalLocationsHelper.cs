/*
 * Checks configured folders for files older than a warning or error age and reports the result as
 * a Resource. It also lists a folder's files with per-file status for paged display, and returns
 * one file gzip-compressed. Process turns a FolderConfiguration into a fresh ResourcePath,
 * optionally impersonates a Windows account, and calls InternalProcess. InternalProcess scans with
 * GetFilesRecursive, grades each file with IsFileOld, gets the overall status from
 * FilterHelper.Evaluat and copies collected lines into the ResourcePath with
 * SetErrorFilenamesElement. Process turns every failure into an Unknown status, while
 * GetFilesDetails and GetFile let exceptions reach their caller.
 */
using VALRITO.Libraries.Common.Generic;
using VALRITO.Libraries.Common.Windows.Security;
using VALRITO.Models.Generic.File;
using IM.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.MonitoringAgent.FileFolder.Models.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    internal class LocalLocationsHelper
    {
        static readonly log4net.ILog
            log = log4net.LogManager.GetLogger("Check Folders Helper");

        /// <summary>
        /// Walks the tree depth-first and returns every file that FilterHelper.IgnoreFile does not
        /// reject, with the timestamp chosen by the path's TimeEvaluationType. Exceptions from
        /// reading a directory, such as a missing folder or denied access, are not caught here and
        /// propagate to the caller.
        /// </summary>
        private static List<FoundFile> GetFilesRecursive(string path, ResourcePath resourcePath)
        {
            List<FoundFile> files = new List<FoundFile>();

            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                //Apply filtering of files
                if (FilterHelper.IgnoreFile(resourcePath, fileInfo.Name, fileInfo.Length))
                    continue;

                DateTime dte;
                // Only Modified uses LastWriteTime; any other TimeEvaluationType value falls back
                // to CreationTime.
                if (resourcePath.TimeEvaluationType == TimeEvaluationType.Modified)
                    dte = fileInfo.LastWriteTime;
                else
                    dte = fileInfo.CreationTime;

                files.Add(new FoundFile { DateTime = dte, Name = fileInfo.Name, FullName = fileInfo.FullName, Length = fileInfo.Length });
            }

            if (resourcePath.IncludeChildFolders)
            {
                // Directory.GetDirectories returns each child as a full path that starts with
                // path, and each excluded entry's Name is compared against that form. A skipped
                // child excludes its whole subtree.
                foreach (var childDirectory in Directory.GetDirectories(path)
                     .Where(dir => !(resourcePath.ExcludeChildFolder.Any(ecf => (Strings.Compare(ecf.Name, dir, true))))))

                    files.AddRange(GetFilesRecursive(childDirectory, resourcePath));
            }

            return files;
        }

        /// <summary>
        /// Always returns a Resource and never throws. An impersonation or login failure gets its
        /// own LogText with the exception message. Any other failure, including one while
        /// converting the configuration, gets a fixed configuration-error text, and the details are
        /// written only to the log.
        /// </summary>
        public static Resource Process(SettingsModel settingsModel, FolderConfiguration folder)
        {
            Resource
                resource;
            try
            {
                ResourcePath resourcePath =
                    ConvertFolderConfigurationToResourcePath(folder);

                // With no impersonation settings, or with them disabled, the scan runs under the
                // process's own identity.
                if (resourcePath.Impersonation == null || resourcePath.Impersonation.Enabled == false)
                    resource = InternalProcess(settingsModel, resourcePath);
                else
                {
                    try
                    {

                        // The file scan inside this using block runs as DomainUser with an
                        // interactive logon, and disposal ends the impersonation once
                        // InternalProcess returns.
                        using (Impersonation.WithAccountv2(resourcePath.Impersonation.DomainUser,
                            resourcePath.Impersonation.Password, Impersonation.LogonTypes.Interactive))
                        {
                            log.Debug("Running impersonation user: " + WindowsIdentity.GetCurrent().Name);

                            resource = InternalProcess(settingsModel, resourcePath);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Warn(string.Format("Could not login using impersonation to process folder"), e);

                        // Unknown is used so that a login failure is not reported as a folder that
                        // is online or in error.
                        resourcePath.StatusCode = ResourceStatusCode.Unknown;

                        List<string>
                            errorsMessages =
                                new List<string>();
                        errorsMessages.Add(e.Message);

                        resourcePath.ExceptionMessage = e.Message;

                        resource = new Resource
                        {
                            ErrorCode = 0,
                            StatusCode = resourcePath.StatusCode,
                            LogText = ""
                        };
                        // The name, category and application ids are copied so the result can be
                        // matched to its configured folder even when the check failed.
                        resource.Description = resourcePath.Description;
                        resource.CategoryId = resourcePath.CategoryId;
                        resource.ApplicationId = resourcePath.ApplicationId;
                        resource.Name = resourcePath.Name;

                        if (!string.IsNullOrEmpty(resourcePath.ExceptionMessage))
                            resource.LogText
                                = string.Format("Could not login using impersonation. Error : {0}",
                                    resourcePath.ExceptionMessage);


                    }

                }
            }
            catch (Exception e)
            {
                log.Error("Could not process folder", e);

                // Built from folder rather than resourcePath, because resourcePath may not exist
                // if the conversion itself threw.
                resource = new Resource
                {
                    ErrorCode = 0,
                    StatusCode = ResourceStatusCode.Unknown,
                    LogText = string.Format("Error in configuration, see more in the diagnostics in the Monitor Agent", e.Message)
                };
                resource.Description = folder.Description;
                resource.CategoryId = folder.CategoryId;
                resource.ApplicationId = folder.ApplicationId;
                resource.Name = folder.Name;
            }

            return resource;

        }

        /// <summary>
        /// Reads and mutates rp (Description, StatusCode, ExceptionMessage, ErrorFilenames) and
        /// builds the Resource from it. Any exception during the scan or the evaluation leaves the
        /// status Unknown, with the exception message as LogText.
        /// </summary>
        private static Resource InternalProcess(SettingsModel settingsModel, ResourcePath rp)
        {

            List<string> errorFiles = new List<string>();
            List<string> warningFiles = new List<string>();

            // Instantiate a resource and add it to the resources list
            Resource
                resource;

            try
            {
                // The separator is added only after existing text, so a description "Disk A"
                // becomes "Disk A", a dashed line, and then the folder summary.
                if (!string.IsNullOrEmpty(rp.Description))
                    rp.Description += "\r\n--------------\r\n";

                rp.Description += string.Format("Folder: '{0}'\r\nFilter: '{1}'\r\nWarning time span: {2:c} (d.hh:mm:ss)\r\nError time span: {3:c} (d.hh:mm:ss)", rp.Folder, rp.Filter, rp.WarningTimeSpan, rp.ErrorTimeSpan);

                // A missing folder is turned into an exception on purpose, so the catch below
                // marks the resource Unknown instead of reporting zero files.
                if (!Directory.Exists(rp.Folder))
                {
                    // Directory not exists, throw exception right away because we need to know this in diagnostics

                    log.Debug(string.Format("Directory not found '{0}.", rp.Folder));

                    throw new DirectoryNotFoundException();
                }

                // Get a list of the files
                List<FoundFile> myFilesList = GetFilesRecursive(rp.Folder, rp);

                log.Debug(string.Format("Number of files found: '{0}'.", myFilesList.Count));

                int oldFileCount = 0;
                int oldFileCountWarning = 0;

                // The cutoffs are now minus each span. With ErrorTimeSpan "1.00:00:00" at 10:00
                // today, the cutoff is 10:00 yesterday, and a file stamped 09:00 yesterday counts
                // as an error. A span string that cannot be parsed makes TimeSpan.Parse throw,
                // which ends in an Unknown status.
                DateTime dtm = DateTime.Now.Subtract(TimeSpan.Parse(rp.ErrorTimeSpan));
                DateTime dtmWarning = DateTime.Now.Subtract(TimeSpan.Parse(rp.WarningTimeSpan));
                int number = 0;
                foreach (var fInfo in myFilesList)
                {
                    number++;

                    // The error cutoff is tested first, so a file older than both cutoffs is
                    // counted once, as an error. It counts as a warning only when it is past the
                    // warning cutoff but not the error cutoff.
                    if (IsFileOld(fInfo.DateTime, dtm))
                    {
                        oldFileCount++;

                        // The counts always grow, but file names are collected only when
                        // ReturnAllFileNames is set.
                        if (rp.ReturnAllFileNames)
                        {
                            errorFiles.Add(string.Format("{0} | {1}",
                                fInfo.Name,
                                DateTimes.ToFormatedDateTime(fInfo.DateTime, settingsModel.CultureInfo)));
                        }
                    }
                    else if (IsFileOld(fInfo.DateTime, dtmWarning))
                    {
                        oldFileCountWarning++;

                        if (rp.ReturnAllFileNames)
                        {
                            warningFiles.Add(string.Format("{0} | {1}",
                                fInfo.Name,
                                DateTimes.ToFormatedDateTime(fInfo.DateTime, settingsModel.CultureInfo)));
                        }
                    }
                }

                string
                    message;
                // The total file count, the error count and the warning count all go to
                // FilterHelper.Evaluat, which decides the status and the explanatory message.
                ResourceStatusCode
                    statusCode = FilterHelper.Evaluat(rp, myFilesList.Count, oldFileCount, oldFileCountWarning, out message);

                rp.StatusCode = statusCode;

                // The final LogText order is error file lines first, then the status message, then
                // warning file lines.
                if (statusCode != ResourceStatusCode.ONLINE)
                    errorFiles.Add(message);

                // warningFiles is filled only when ReturnAllFileNames is set, so without it this
                // adds nothing even when the warning count is above zero.
                if (oldFileCountWarning > 0)
                    errorFiles.AddRange(warningFiles);
            }
            catch (Exception ex)
            {
                log.Debug("Could not process folder", ex);

                rp.StatusCode = ResourceStatusCode.Unknown;

                // The message goes into both errorFiles and ExceptionMessage, but LogText below
                // prefers ExceptionMessage, so only that copy is shown.
                errorFiles.Add(ex.Message);

                rp.ExceptionMessage = ex.Message;

            }

            // The lines are handed over only when there are any. After this call errorFiles is
            // empty.
            SetErrorFilenamesElement(rp.Folder, rp, errorFiles);

            resource = new Resource
            {
                ErrorCode = 0,
                StatusCode = rp.StatusCode,
                LogText = ""
            };
            resource.Description = rp.Description;
            resource.CategoryId = rp.CategoryId;
            resource.ApplicationId = rp.ApplicationId;
            resource.Name = rp.Name;

            // LogText precedence is the exception message first, then the collected lines joined
            // by CRLF, otherwise it stays empty.
            if (!string.IsNullOrEmpty(rp.ExceptionMessage))
                resource.LogText = rp.ExceptionMessage;
            else if (rp.ErrorFilenames != null)
                resource.LogText = string.Join("\r\n", rp.ErrorFilenames);

            return resource;
        }

        /// <summary>
        /// Builds one ResourcePath per configured folder, in the same order as
        /// settingsModel.Folders.
        /// </summary>
        private static List<ResourcePath> GetResourcesFromConfiguration(SettingsModel settingsModel)
        {
            List<ResourcePath>
                resources = new List<ResourcePath>();

            foreach (FolderConfiguration folder in settingsModel.Folders)
            {
                ResourcePath
                    resourcePath = ConvertFolderConfigurationToResourcePath(folder);

                resources.Add(resourcePath);
            }

            return resources;
        }

        /// <summary>
        /// Each call creates a new ResourcePath, so the text that InternalProcess appends to
        /// Description does not build up across runs. StatusCode starts at ONLINE and changes only
        /// when evaluation or a failure sets it.
        /// </summary>
        private static ResourcePath ConvertFolderConfigurationToResourcePath(FolderConfiguration folderConfiguration)
        {
            ResourcePath
                resourcePath = new ResourcePath
                {
                    ApplicationId = folderConfiguration.ApplicationId,
                    CategoryId = folderConfiguration.CategoryId,
                    Description = folderConfiguration.Description,
                    Name = folderConfiguration.Name,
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
                    StatusCode = ResourceStatusCode.ONLINE,
                    TimeEvaluationType = folderConfiguration.TimeEvaluationType,
                    Impersonation = folderConfiguration.Impersonation,
                    FilterSizeEnabled = folderConfiguration.FilterSizeEnabled,
                    FilterSizeMax = folderConfiguration.FilterSizeMax,
                    FilterSizeMin = folderConfiguration.FilterSizeMin,
                    Enabled = folderConfiguration.Enabled,
                    ExcludeChildFolders = folderConfiguration.ExcludeChildFolders

                };

            return resourcePath;

        }


        /// <summary>
        /// Finds the folder by application id, category id and a case-sensitive name match. First
        /// throws InvalidOperationException when nothing matches. Every file gets its own status
        /// and age, then the list is sorted by timestamp and cut to one page. Unlike Process,
        /// failures propagate to the caller.
        /// </summary>
        internal static SSHFilesDetailsViewModel GetFilesDetails(SettingsModel settingsModel, string resourceName, int categoryId, int applicationId, int numberOfItems, int page, FileOrder fileOrder)
        {
            List<ResourcePath>
                resourcePaths = GetResourcesFromConfiguration(settingsModel);

            FolderConfiguration
                                folderConfiguration =
                                    settingsModel.Folders.First(f => f.ApplicationId == applicationId && f.CategoryId == categoryId &&
                                                                     string.Compare(f.Name, resourceName) == 0);

            ResourcePath
                resourcePath = ConvertFolderConfigurationToResourcePath(folderConfiguration);

            SSHFilesDetailsViewModel
                viewModel =
                    new SSHFilesDetailsViewModel
                    {
                        Name = resourcePath.Name,
                        Sort = fileOrder,
                        TimeEvaluationType = Enum.GetName(typeof(TimeEvaluationType), folderConfiguration.TimeEvaluationType),
                        ErrorTimeSpan = TimeSpans.ToReadableString(TimeSpan.Parse(resourcePath.ErrorTimeSpan)),
                        WarningTimeSpan = TimeSpans.ToReadableString(TimeSpan.Parse(resourcePath.WarningTimeSpan)),
                        CountEvaluationEnabled = resourcePath.CountEvaluationEnabled,
                        WarningCount = resourcePath.WarningCount,
                        ErrorCount = resourcePath.ErrorCount
                    };

            List<FoundFile>
                filenames;

            // The same impersonation choice as Process, but a login failure is logged and rethrown
            // instead of being turned into a status.
            if (resourcePath.Impersonation == null || !resourcePath.Impersonation.Enabled)
            {
                filenames = GetFilesRecursive(resourcePath.Folder, resourcePath);
            }
            else
            {
                //Start Impersonation code
                try
                {
                    using (Impersonation.WithAccountv2(resourcePath.Impersonation.DomainUser,
                        resourcePath.Impersonation.Password, Impersonation.LogonTypes.Interactive))
                    {
                        log.Debug("Running as impersonation user: " + WindowsIdentity.GetCurrent().Name);

                        filenames = GetFilesRecursive(resourcePath.Folder, resourcePath);
                    }
                }
                catch (Exception e)
                {
                    log.Debug(string.Format("Could not login using impersonation to get file details"), e);

                    throw;
                }
            }

            // The total is captured before paging, because the pagination needs the full count,
            // not the size of one page.
            int
                numberOfFiles = filenames.Count;


            DateTime dtm = DateTime.Now.Subtract(TimeSpan.Parse(resourcePath.ErrorTimeSpan));
            DateTime dtmWarning = DateTime.Now.Subtract(TimeSpan.Parse(resourcePath.WarningTimeSpan));

            // A single reading of the current time is reused, so every file's age in the list is
            // measured from the same instant.
            DateTime
                dtmNow = DateTime.Now;



            foreach (FoundFile fileInfo in filenames)
            {

                ResourceStatusCode
                    statusFile = ResourceStatusCode.ONLINE;

                string
                    over = string.Empty;

                // The same error-before-warning order as InternalProcess. Files within both limits
                // stay ONLINE with an empty Overtime.
                if (IsFileOld(fileInfo.DateTime, dtm))
                {
                    statusFile =
                        ResourceStatusCode.Error;

                    // Overtime is the file's full age, not the part beyond the limit. A file 30
                    // hours old with a 24-hour error span shows about 30 hours, after Floor(1).
                    over =  TimeSpans.ToReadableString(dtmNow.Subtract(fileInfo.DateTime).Floor(1));
                    
                }
                else if (IsFileOld(fileInfo.DateTime, dtmWarning))
                {
                     statusFile =
                        ResourceStatusCode.Warning;

                    over =  TimeSpans.ToReadableString(dtmNow.Subtract(fileInfo.DateTime).Floor(1));

                }

                viewModel.Files.Add(

                    new FileRowViewModel
                    {
                        Name = fileInfo.Name,
                        StatusCode = statusFile,
                        FullPath = fileInfo.FullName,
                        Time = DateTimes.ToFormatedDateTime(fileInfo.DateTime, settingsModel.CultureInfo),
                        DateTime = fileInfo.DateTime,
                        Size = SourceHelper.ConvertBytesToHigher(fileInfo.Length),
                        Overtime = over
                    }
                    );
            }

            // page is 1-based. With 25 items per page, page 3 skips 50 and takes the next 25,
            // which are items 51 to 75.
            viewModel.Files = (fileOrder == FileOrder.ASC ? viewModel.Files.OrderBy(f => f.DateTime) : viewModel.Files.OrderByDescending(f => f.DateTime)).Skip(numberOfItems * (page - 1)).Take(numberOfItems).ToList();

            viewModel.Pagination = new VALRITO.Models.Generic.Mustache.ViewModels.PaginationViewModel(
               numberOfFiles,
               page,
               numberOfItems);

            VALRITO.Libraries.Common.Mustache.PageViewModelExtensions.GeneratePages(viewModel.Pagination);

            return viewModel;
        }

        /// <summary>
        /// Treats a path starting with a double backslash as UNC and returns the text between it
        /// and the next backslash, so a share path on "srv" gives "srv". A path with no backslash
        /// after the host makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static bool IsNetworkPath(string folder, out string hostname)
        {
            if (folder.IndexOf("\\\\") == 0)
            {
                hostname = folder.Substring(2);
                hostname = hostname.Substring(0, hostname.IndexOf('\\'));

                return true;
            }

            hostname = null;

            return false;
        }


        /// <summary>
        /// identifier is a file path and must resolve to somewhere inside the configured folder.
        /// The file is read under the process's own identity and returned gzip-compressed. Size
        /// holds the compressed length, not the file's length.
        /// </summary>
        internal static Transfer GetFile(SettingsModel settingsModel, string resourceName, int categoryId, int applicationId, string identifier)
        {
            List<ResourcePath>
                            resourcePaths = GetResourcesFromConfiguration(settingsModel);

            FolderConfiguration
                folderConfiguration =
                    settingsModel.Folders.First(f => f.ApplicationId == applicationId && f.CategoryId == categoryId &&
                                                     string.Compare(f.Name, resourceName) == 0);

            ResourcePath
                resourcePath = ConvertFolderConfigurationToResourcePath(folderConfiguration);

            Transfer
                transfer = new Transfer();

            transfer.ContentType = "application/octet-stream";
            transfer.Format = FileFormat.Compressed;

            //Guarantee that someone does not ask for a file outside monitor Folder
            string fullPath = Path.GetFullPath(identifier);
            // Normalising both paths and adding a trailing backslash means "C:\Data" does not also
            // accept "C:\Data2\a.txt". The prefix test ignores case, and anything outside the
            // folder gets FileNotFoundException.
            string monitoredFolder = Path.GetFullPath(resourcePath.Folder).TrimEnd('\\') + "\\";
            if (!fullPath.StartsWith(monitoredFolder, StringComparison.OrdinalIgnoreCase))
                throw new FileNotFoundException("WRONG PATH!");

            FileInfo
                fileInfo = new FileInfo(fullPath);

            transfer.Name = fileInfo.Name;

            byte[]
                compressedData;

            // The GZipStream must be disposed before ToArray, because disposal writes the last
            // compressed block and the gzip footer. MemoryStream.ToArray still works after the
            // gzip stream has closed it.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    using (
                    FileStream
                        sftpFileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read)
                        )
                    {
                        try
                        {
                            CopyTo(sftpFileStream, gZipStream);
                        }
                        finally
                        {
                            sftpFileStream.Close();
                        }
                    }
                }

                compressedData = memoryStream.ToArray();

                transfer.Size = compressedData.Length;
                transfer.Content = compressedData;
            }

            return transfer;
        }

        /// <summary>
        /// Copy the content of a Stream into another Stream
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        static void CopyTo(Stream src, Stream dest)
        {
            // Copies in 4096-byte chunks until Read returns 0, and writes only the bytes actually
            // read. A 10000-byte file is copied as 4096, 4096 and 1808 bytes.
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Copies the lines into an array on errorList, then empties the caller's list. A null or
        /// empty list leaves ErrorFilenames untouched.
        /// </summary>
        public static void SetErrorFilenamesElement(string folderPath, ResourcePath errorList, List<string> errorFiles)
        {
            if (errorFiles != null && errorFiles.Count > 0)
            {
                errorList.ErrorFilenames = errorFiles.ToArray();

                // Clear the old list
                errorFiles.Clear();
            }
        }



        /// <summary>
        /// A timestamp equal to the cutoff counts as old. DateTime.Compare compares only ticks, so
        /// the DateTimeKind of either value is not considered.
        /// </summary>
        public static bool IsFileOld(DateTime fileDate, DateTime allowedDate)
        {
            //If the fileDate is earlier than allowed date, then the file is old.
            if (DateTime.Compare(fileDate, allowedDate) > 0)
                return false;

            return true;
        }

    }
}
