/*
 * Handles authenticated service operations for uploaded archive files, server path browsing, log
 * database flags, monitor agents, log agent sources and calls forwarded to another artifact's API.
 * Most public operations follow the same shape: check IsAuthenticated, validate parameters, do the
 * work, then wrap the result with Response_Ok_WithEtag. Where a try/catch is present, exceptions
 * become a 500 response from Response_Exception. Uploaded files live in "upload" and "backup"
 * folders beside the entry assembly, and the private helpers IsFileValid and IsPathInside keep
 * caller-supplied names inside those folders. ServerPath and LogAgentSourcesGetAll can optionally
 * run their work inside an impersonation scope for an account supplied in the request.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Activation;
using Microsoft.SqlServer.Dac;
using Gallerel.Service.UpdateService.Contracts;
using Gallerel.Libraries.Models.Update.Upload;
using System.IO;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Service.UpdateService.Helpers;
using Microsoft.SqlServer.Dac.Extensions;
using System.Security.Principal;
using Gallerel.Libraries.Common.Data;
using Microsoft.Data.SqlClient;

namespace Gallerel.Service.UpdateService
{
    /// <summary>
    /// The UpdateService API
    /// </summary>
    public partial class ServiceApi : ServiceApiBase, IUpdateServiceContract
    {
        #region ArtifactConfig

        /// <summary>
        /// Upload of file
        /// </summary>
        /// <param name="zipFile">File to be uploaded</param>
        /// <returns></returns>
        public ApiCollection Upload(ZipFile zipFile)
        {
            // Any exception below, including a malformed Base64 payload or a disk write failure,
            // is caught and turned into a 500 response.
            try
            {
                // zipFile may still be null here, so the null-conditional read keeps this log call
                // from throwing before the null check below.
                base.LogDebug(String.Concat("Start Uploading zipFile: '", zipFile?.Filename, "'"));

                // Authentication is checked before any parameter is inspected, so an
                // unauthenticated caller gets the unauthorized response even when the input is
                // also invalid.
                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("Upload Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                var errors = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error>();

                #region Parameters

                // A null argument returns at once because every check after this one dereferences
                // zipFile.
                if (zipFile == null)
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing parameter 'dacPacFile'", Message = "The string parameter 'dacPacFile' must be set" });
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }
                // Version, Filename and File are each checked without returning early, so one call
                // collects an entry for every missing field before the single bad request response
                // below.
                if (zipFile.Version == null || string.IsNullOrWhiteSpace(zipFile.Version.ToString()))
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing dacPacFile parameter 'Version'", Message = "The string parameter 'Version' must be set" });
                }
                if (string.IsNullOrWhiteSpace(zipFile.Filename))
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing dacPacFile parameter 'Filename'", Message = "The string parameter 'Filename' must be set" });
                }
                if (string.IsNullOrWhiteSpace(zipFile.File))
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing dacPacFile parameter 'File'", Message = "The string parameter 'File' must be set" });
                }

                if (errors.Count > 0)
                {
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                #endregion

                // Create a directory for the platform version if one does not already exist.
                string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);  //Get the current directory
                var fullPath = Path.Combine(dir, "upload", zipFile.Version.ToString(), zipFile.Filename);  // Create a path for the file

                var versionDir = Path.Combine(dir, "upload", zipFile.Version.ToString());
                // Both the version folder and the file path must resolve strictly below their
                // parent after normalization. A Version or Filename containing ".." segments, or a
                // rooted value that makes Path.Combine discard the earlier parts, is rejected here
                // before any directory is created.
                if (!IsPathInside(Path.Combine(dir, "upload"), versionDir) || !IsPathInside(versionDir, fullPath))
                {
                    return this.Response_BadRequest("400", "Bad Request", "Invalid file name or version specified");
                }

                // The upload root and the version subfolder are only created after the path check
                // passes, so a rejected request leaves no new folders behind.
                if (!Directory.Exists(Path.Combine(dir, "upload")))
                {
                    Directory.CreateDirectory(Path.Combine(dir, "upload"));
                }

                // Create a sub directory for the product version if one does not already exist.
                if (!Directory.Exists(Path.Combine(dir, "upload", zipFile.Version.ToString())))
                {
                    Directory.CreateDirectory(Path.Combine(dir, "upload", zipFile.Version.ToString()));
                }

                // The File field carries the archive as Base64 text. It is decoded fully into
                // memory and written in one call, and an existing file with the same name in that
                // version folder is overwritten.
                File.WriteAllBytes(fullPath, Convert.FromBase64String(zipFile.File));  // Writes the bytes as a file.

                //Remove file from memeory            
                zipFile = null;
                // The local reference is cleared before a forced full collection, so this method
                // no longer keeps the possibly large request body and decoded bytes reachable.
                GC.Collect();

                base.LogDebug($"File uploaded to: '{fullPath}'");

                // Success is reported as a single-item collection holding true.
                return this.Response_Ok_WithEtag(base.CreateCollection_SingleOk(true));
            }
            catch (Exception ex)
            {
                base.LogError("Upload Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        /// <summary>
        /// Returns a file list of folders or files
        /// </summary>
        /// <param name="serverPath">Properties for building the returned list</param>
        /// <returns></returns>
        public ApiCollection ServerPath(ServerPath serverPath)
        {
            // Exceptions, including those raised inside the impersonation scope, are reported as a
            // 500 response.
            try
            {
                base.LogDebug("Start ServerPath");

                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("ServerPath Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                var errors = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error>();

                #region Parameters

                // A null argument returns immediately because Server and Path are read next.
                if (serverPath == null)
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing parameter 'serverPath'", Message = "The string parameter 'serverPath' must be set" });
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }
                if (string.IsNullOrWhiteSpace(serverPath.Server))
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }
                if (string.IsNullOrWhiteSpace(serverPath.Path))
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing service parameter 'Path'", Message = "The string parameter 'Path' must be set" });
                }

                if (errors.Count > 0)
                {
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                #endregion

                // Without an Account, the listing runs under the service's own Windows identity.
                if (serverPath.Account == null)
                {
                    return GetServerPaths(serverPath);
                }

                string errorMessage;
                // IsValid supplies the reason through errorMessage, and that reason is echoed back
                // to the caller in the bad request.
                if (!serverPath.Account.IsValid(out errorMessage))
                {
                    return this.Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                }

                // The impersonation scope is disposed when the using block exits, including
                // through the return inside it, so GetServerPaths runs entirely within it.
                using ((Impersonation.WithAccountv2(serverPath.Account.Name, serverPath.Account.Password, Impersonation.LogonTypes.Interactive)))
                {
                    // Logging the current Windows identity records which account the listing
                    // actually ran as.
                    base.LogDebug("Run with impersonation as user: " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

                    return GetServerPaths(serverPath);
                }                
            }
            catch (Exception ex)
            {
                base.LogError("ServerPath Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        /// <summary>
        /// Builds an autocomplete collection for a path on the given server. For the local machine
        /// it lists the path's contents, or all fixed and network drives when the path's root does
        /// not exist. For another server it maps a drive-letter path to a network path and lists
        /// that. Remote read failures produce an empty collection instead of an error.
        /// serverPath.Path may be rewritten on the caller's object.
        /// </summary>
        private ApiCollection GetServerPaths(ServerPath serverPath)
        {
            var collection = new Collection() { Items = new List<Item>() };

            // This result chooses between direct local drive access and access through a network
            // share.
            var localHost = ServiceHelper.IsServerLocalhost(serverPath.Server);
            if (localHost)
            {
                bool pathValid;
                try
                {
                    // Make sure the drive letter is followed by a backslash
                    var colonIndex = serverPath.Path.IndexOf(':');
                    // A backslash is inserted after the first colon when one is missing, so
                    // "C:Temp" becomes "C:\Temp". A bare "C:" has length colonIndex + 1, fails the
                    // length test, and is left unchanged.
                    if (colonIndex != -1 && serverPath.Path.Length >= colonIndex + 2 && serverPath.Path[colonIndex + 1] != '\\')
                    {
                        serverPath.Path = serverPath.Path.Insert(colonIndex + 1, "\\");
                    }

                    // Only the root is tested, so an existing drive with a missing folder still
                    // counts as valid. Malformed input that makes GetPathRoot or Directory.Exists
                    // throw is treated as invalid.
                    var rootPath = Path.GetPathRoot(serverPath.Path);
                    pathValid = Directory.Exists(rootPath);
                }
                catch
                {
                    pathValid = false;
                }

                // When the root is unusable, the available drives are offered instead so the
                // caller can choose a valid starting point.
                if (!pathValid)
                {
                    var drivers = DriveInfo.GetDrives();

                    foreach (var driver in drivers)
                    {
                        if ((driver.DriveType == DriveType.Fixed) || (driver.DriveType == DriveType.Network))
                        {
                            // Free and total space are in bytes and are divided by 1073741824
                            // (2^30) and shown with two decimals. For example, a TotalSize of
                            // 536870912000 bytes is shown as 500.00 GB.
                            var item = new Item { Data = new AutocompleteInformation { Value = driver.Name, Description = string.Format("Volume label: {0}\r\nDrive type: {1}\r\nAvailable space: {2:0.00} GB\r\nTotal Size: {3:0.00} GB", driver.VolumeLabel, driver.DriveType, (driver.TotalFreeSpace / 1073741824.0), (driver.TotalSize / 1073741824.0)) } };
                            collection.Items.Add(item);
                        }
                    }
                }
                else
                {
                    // The possibly adjusted path is passed whole to PathHelper.GetDirectories, and
                    // each result becomes an item unchanged.
                    var items = PathHelper.GetDirectories(serverPath); //Get Sub folders & Files
                    foreach (var info in items)
                    {
                        var item = new Item { Data = info };
                        collection.Items.Add(item);
                    }
                }
            }
            else
            {
                // Map Connect to Server Shares
                if (serverPath.Path.Contains(':'))
                {
                    // Only the path's root is passed to ConvertToNetworkPath and the result
                    // replaces Path, so any folders after the drive letter are not carried into
                    // the new path.
                    var networkPath = StringHelper.ConvertToNetworkPath(serverPath.Server, Path.GetPathRoot(serverPath.Path)); 
                    serverPath.Path = networkPath;
                }

                // Get Directories and Files in UNC Folder                
                try
                {
                    // For a UNC path, GetPathRoot yields the \\server\share part, so this checks
                    // that the share is reachable. Any exception in this block is swallowed and
                    // leaves the collection empty.
                    var rootPath = Path.GetPathRoot(serverPath.Path);
                    var directoryExists = Directory.Exists(rootPath);

                    if (directoryExists)
                    {
                        var items = PathHelper.GetDirectories(serverPath); //Get Sub folders & Files

                        foreach (AutocompleteInformation info in items)
                        {
                            var item = new Item { Data = info };
                            collection.Items.Add(item);
                        }
                    }
                }
                catch
                {
                }
            }

            // Both branches end here, so an empty listing is still returned as a successful
            // collection.
            base.LogDebug("ServerPath Response_Ok_WithEtag");
            return this.Response_Ok_WithEtag(collection);
        }

        #endregion

        /// <summary>
        /// Retrieves the Artifact information
        /// </summary>
        /// <returns></returns>
        public ApiCollection ArtifactInformationGet(Artifact artifact)
        {
            // Any failure while contacting the artifact is logged with the artifact name and
            // returned as a 500 response.
            try
            {
                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("ArtifactInformationGet Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                #region Parameters

                var errors = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error>();

                // A null artifact returns at once because it is needed to build the connection
                // manager.
                if (artifact == null)
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing parameter 'artifact'", Message = "The string parameter 'artifact' must be set" });
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                if (errors.Count > 0)
                {
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                #endregion

                // The request to the artifact uses the service's default Windows credentials, not
                // an account taken from the request.
                var manager = new ApiConnectionManager(artifact) { UseDefaultCredentials = true };

                // The value from Information() is returned as-is inside a single-item collection.
                var response = manager.Information();

                return this.Response_Ok_WithEtag(base.CreateCollection_SingleOk(response));
            }
            catch (Exception ex)
            {
                base.LogError($"ArtifactInformationGet Response_Exception. Artifact: '{artifact?.Name}'", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        /// <summary>
        /// Download Gallerel Diagnostics file
        /// </summary>
        /// <returns></returns>
        public ApiCollection DiagnosticsDownloadGet(Artifact artifact)
        {
            // Failures from the remote call, JSON parsing or conversion all end in the 500
            // response below.
            try
            {
                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("DiagnosticsDownloadGet Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                #region Parameters

                var errors = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error>();

                if (artifact == null)
                {
                    errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "Missing parameter 'artifact'", Message = "The string parameter 'artifact' must be set" });
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                if (errors.Count > 0)
                {
                    return this.Response_BadRequest("400", "Missing parameter", "The required parameters must be set!", errors);
                }

                #endregion

                // As in ArtifactInformationGet, the artifact is contacted with the service's
                // default Windows credentials.
                var manager = new ApiConnectionManager(artifact) { UseDefaultCredentials = true };

                // The remote "DiagnosticsDownload" action is expected to return a Collection+JSON
                // body.
                var response = manager.GetAction("DiagnosticsDownload");

                // A body that is not valid JSON for ApiCollection throws here and is reported as a
                // 500.
                var itemCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                // The remote collection is converted to a Transfer and then wrapped again in a new
                // single-item collection for this service's caller.
                var transferFile = itemCollection.ToObject<Transfer>();

                return this.Response_Ok_WithEtag(base.CreateCollection_SingleOk(transferFile));
            }
            catch (Exception ex)
            {
                base.LogError("DiagnosticsDownloadGet Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        #region LinqDB configuration database        

        /// <summary>
        /// Set or Unset Read-only on LogDatabases
        /// </summary>
        /// <param name="database"></param>
        /// <param name="readOnly"></param>
        /// <returns></returns>
        private ApiCollection SetReadOnly(Gallerel.Libraries.Models.Update.Types.Database database, bool readOnly)
        {
            // This body is shared by SetReadOnly and UnsetReadOnly, and readOnly is the value
            // written to each log database that has an end date. A null database argument throws
            // when its connection string is read and ends in the 500 response.
            try
            {
                base.LogDebug("Start Set/UnsetReadOnly");

                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("SetReadOnly Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                // One transaction id is generated per call and passed to every Save, tying
                // together all the updates from this request.
                var transactionId = Guid.NewGuid();

                // The manager records the name of the current Windows identity as the acting user.
                var logDatabaseManager = new LogDatabasesManager(database.GetConnectionString(false), WindowsIdentity.GetCurrent().Name);

                var logDatabases = logDatabaseManager.GetAll();

                foreach (var logDatabase in logDatabases)
                {
                    // Log databases whose EndDate is still DateTime.MinValue are skipped; only
                    // those with a set end date are saved with the new flag.
                    if (logDatabase.EndDate != DateTime.MinValue)  // Only update 
                    {
                        logDatabase.IsReadOnly = readOnly;
                        logDatabaseManager.Save(logDatabase, transactionId);
                    }
                }

                base.LogDebug($"Set/UnsetReadOnly Response_Ok_WithEtag");

                // Success returns an empty collection with no items.
                var collection = new Collection();

                return this.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                base.LogError("Set/UnsetReadOnly Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        /// <summary>
        /// Set LogDatabase connected to this server to Read-only
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public ApiCollection SetReadOnly(Gallerel.Libraries.Models.Update.Types.Database database)
        {
            // Delegates with readOnly true.
            return SetReadOnly(database, true);
        }

        /// <summary>
        /// UnSet LogDatabase connected to this server from Read-only
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public ApiCollection UnsetReadOnly(Gallerel.Libraries.Models.Update.Types.Database database)
        {
            // Delegates with readOnly false, reversing SetReadOnly on the same set of log
            // databases.
            return SetReadOnly(database, false);
        }

        #endregion

        #region LinqDB Gallerel Database

        /// <summary>
        /// Get installed Gallerel Monitor Agents
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public ApiCollection GetInstalledAgents(string connectionString)
        {
            try
            {
                base.LogDebug("Start GetInstalledAgents");

                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("GetInstalledAgents Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                // The connection string comes straight from the caller, and the current Windows
                // identity name is recorded as the acting user.
                var monitorAgentManager = new MonitorAgentManager(connectionString, WindowsIdentity.GetCurrent().Name);

                // Only active agents with both AgentType and Version set are kept, each reduced to
                // an AgentSource carrying version, type, id and name.
                var agents = monitorAgentManager.GetAllActive().Where(a => a.AgentType != null && a.Version != null)
                        .Select(a => new AgentSource() { Version = a.Version, AgentType = a.AgentType, AgentId = a.MonitorAgentId, Name = a.Name })
                        .ToList();

                var collection = new Collection { Items = new List<Item>() };

                foreach (var agent in agents)
                {
                    var item = new Item { Data = agent };
                    collection.Items.Add(item);
                }

                base.LogDebug("GetInstalledAgents Response_Ok_WithEtag");
                return this.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                base.LogError("GetInstalledAgents Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        /// <summary>
        /// Quick add a Monitor Agent
        /// </summary>
        /// <param name="agentSource"></param>
        /// <returns></returns>
        public ApiCollection QuickAddAgent(QuickAddAgentSource agentSource)
        {
            try
            {
                base.LogDebug("Start AgentQuickAdd");

                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("AgentQuickAdd Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                // A null agentSource throws here and is reported as a 500. The acting user is
                // taken from the request rather than from the Windows identity.
                var monitorAgentManager = new MonitorAgentManager(agentSource.ConnectionString, agentSource.CurrentUser);

                // The lookup by name decides between creating and updating, so repeated calls with
                // the same name reuse one agent record.
                var agent = monitorAgentManager.GetByName(agentSource.AgentName);

                if (agent == null)
                {
                    // A new agent takes its URI, name and key from the request, with
                    // authentication enabled and a polling interval of 60.
                    agent = monitorAgentManager.Save(new Gallerel.Libraries.Model.Config.MonitorAgent { ServiceURL = agentSource.AgentUri, Name = agentSource.AgentName, AuthenticationKey = agentSource.ApiKey, AuthenticationEnabled = true, PollingInterval = 60, CreatedBy = agentSource.CurrentUser }, Guid.NewGuid());
                }
                else
                {
                    // Update Agent Settings
                    agent.IsDeleted = false; // Undelete.
                    // For an existing agent, only IsDeleted is changed before saving; the URI and
                    // key in the request are not applied to it.
                    agent = monitorAgentManager.Save(agent, Guid.NewGuid());
                }

                // The object returned by Save, not the input object, is the single item returned
                // to the caller.
                var collection = new Collection { Items = new List<Item> { new Item { Data = agent } } };

                base.LogDebug("AgentQuickAdd Response_Ok_WithEtag");
                return this.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                base.LogError("AgentQuickAdd Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        #endregion

        #region UploadManager

        /// <summary>
        /// Get all Uploaded files
        /// </summary>
        /// <returns></returns>
        public ApiCollection GetUploadedFiles()
        {
            // Files from "backup" are listed first, top level only, followed by files from
            // "upload" including subfolders. Each group is ordered newest first by creation time
            // but not sorted against the other group.
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var uploadDirectory = new DirectoryInfo(Path.Combine(dir, "upload"));
            var backupDirectory = new DirectoryInfo(Path.Combine(dir, "backup"));
            var result = new List<UploadedFileInfo>();

            if (backupDirectory.Exists)
            {
                result.AddRange(backupDirectory.GetFiles()
                                .OrderByDescending(f => f.CreationTime)
                                .Select(f => new UploadedFileInfo
                                {
                                    Name = f.Name,
                                    SizeBytes = f.Length,
                                    Folder = "backup"
                                }));
            }

            if (uploadDirectory.Exists)
            {
                result.AddRange(uploadDirectory.GetFiles("*", SearchOption.AllDirectories)
                               .OrderByDescending(f => f.CreationTime)
                               .Select(f => new UploadedFileInfo
                               {
                                   Name = f.Name,
                                   SizeBytes = f.Length,
                                   Folder = "upload" + f.DirectoryName.Replace(uploadDirectory.FullName, "")
                               }));
            }

            // If neither folder exists, an empty multiple-item collection is returned.
            return this.Response_Ok_WithEtag(base.CreateCollection_MultipleOk<UploadedFileInfo>(result));
        }

        // check if filePath & fileName are valid
        private bool IsFileValid(string fPath, string fName, out string fullPath)
        {
            // fPath must start with "upload" or equal "backup" and contain no "../" or "..\"
            // sequence, and fName must contain no invalid file name characters, which include
            // directory separators. For example, "upload\2.1" with "pkg.zip" passes this stage.
            if ((fPath.StartsWith("upload", StringComparison.Ordinal) || string.Equals(fPath, "backup"))
                 && fPath.IndexOf("../") == -1
                 && fPath.IndexOf("..\\") == -1
                 && fName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            {
                var dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // A prefix-only match such as "uploads" passes the first test but resolves outside
                // the upload folder, so the containment check below rejects it.
                fullPath = Path.Combine(dir, fPath, fName);
                if ((IsPathInside(Path.Combine(dir, "upload"), fullPath) || IsPathInside(Path.Combine(dir, "backup"), fullPath))
                    && File.Exists(fullPath))
                    return true;
            }
            // invalid
            fullPath = null;
            // On any failure, fullPath is set to null so callers cannot use a partially checked
            // path.
            return false;
        }

        // check if path resolves to a location below baseDir
        private static bool IsPathInside(string baseDir, string path)
        {
            var root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves "." and ".." segments before comparing. The comparison ignores
            // case, as Windows paths do.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Delete the selected file
        /// </summary>
        /// <param name="filePathName">The file path and the file name</param>
        /// <returns></returns>
        public ApiCollection DeleteUploadedFile(Tuple<string, string> filePathName)
        {
            // There is no try/catch here, so an exception from reading the tuple or deleting the
            // file propagates to the caller.
            if (this.IsAuthenticated() == false)
            {
                base.LogInformation("DeleteUploadedFile Response_Unauthorized");
                return this.Response_Unauthorized();
            }

            // Item1 is the folder in the form GetUploadedFiles reports, such as "upload\2.1", and
            // Item2 is the file name.
            if (IsFileValid(filePathName.Item1, filePathName.Item2, out string fullPath))
            {
                System.IO.File.Delete(fullPath);
                return this.Response_Ok_WithEtag(base.CreateCollection_SingleOk(true));
            }
            else
            {
                return this.Response_BadRequest("400", "Bad Request", "Incorrect file path or invalid file name specified, or the file doesn't exist");
            }
        }

        /// <summary>
        /// Delete all uploaded files
        /// </summary>
        /// <returns></returns>
        public ApiCollection DeleteAllUploadedFiles()
        {
            if (this.IsAuthenticated() == false)
            {
                base.LogInformation("DeleteAllUploadedFiles Response_Unauthorized");
                return this.Response_Unauthorized();
            }

            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string uploadDir = Path.Combine(dir, "upload");

            if (Directory.Exists(uploadDir))
            {
                // The whole upload tree, including every version subfolder, is removed and an
                // empty upload folder is recreated in its place.
                Directory.Delete(uploadDir, true);
                Directory.CreateDirectory(uploadDir);
            }

            var backupDirectory = new DirectoryInfo(Path.Combine(dir, "backup"));
            if (backupDirectory.Exists)
            {
                // Backup files are grouped by the text after the last space in their name, or by
                // the whole name when there is no space. In each group the two newest by creation
                // time are kept. For example, with "a x.bak", "b x.bak" and "c x.bak" sharing the
                // key "x.bak", only the oldest is deleted.
                var filesToDelete = backupDirectory.GetFiles()
                    .OrderByDescending(f => f.CreationTime)
                    .GroupBy(f => f.Name.Substring(f.Name.LastIndexOf(' ') + 1))
                    .SelectMany(g => g.Skip(2));

                foreach (var fileToDelete in filesToDelete)
                {
                    fileToDelete.Delete();
                }                
            }

            return this.Response_Ok_WithEtag(base.CreateCollection_SingleOk(true));
        }

        /// <summary>
        /// Download the selected uploaded file
        /// </summary>
        /// <param name="path">The file path</param>
        /// <param name="fileName">The file name</param>
        /// <returns></returns>
        public ApiCollection UploadedFileDownload(string path, string fileName)
        {
            if (this.IsAuthenticated() == false)
            {
                base.LogInformation("UploadedFileDownload Response_Unauthorized");
                return this.Response_Unauthorized();
            }

            // When the path or name fails validation, or the file does not exist, this method
            // returns null rather than an error response.
            if (IsFileValid(path, fileName, out string fullPath))
            {
                // The whole file is copied into memory and returned as one byte array, so memory
                // use grows with the file size.
                MemoryStream ms = new MemoryStream();

                using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(ms);
                }

                ms.Position = 0;

                // The file's bytes are sent back as the single item of the collection.
                return this.Response_Ok_WithEtag(base.CreateCollection_SingleOk(ms.ToArray()));
            }
            else
                return null;
        }

        #endregion

        #region SQL Database

        /// <summary>
        /// Access LogAgentSources in SQL Database directly
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public ApiCollection LogAgentSourcesGetAll(Gallerel.Libraries.Models.Update.Types.Database database)
        {
            // Failures from reading the sources, or from setting up impersonation, are reported as
            // a 500 response.
            try
            {
                base.LogDebug("Start LogAgentSourcesGetAll");

                if (this.IsAuthenticated() == false)
                {
                    base.LogInformation("LogAgentSourcesGetAll Response_Unauthorized");
                    return this.Response_Unauthorized();
                }

                #region Parameters

                if (database == null)
                {
                    base.LogInformation("LogAgentSourcesGetAll Response_BadRequest The LogAgentSource parameter 'Database' is missing");
                    return this.Response_BadRequest("400", "Missing parameter", "The LogAgentSource parameter 'Database' must be set!");
                }

                #endregion

                List<LogAgentSource> logAgentSources;

                // Without an Account, the sources are read under the service's own identity.
                // Otherwise the account is validated and the read runs under impersonation,
                // following the same pattern as ServerPath.
                if (database.Account == null)
                {
                    logAgentSources = LogAgentSourcesHelper.GetValues(database.GetConnectionString(false));
                }
                else
                {
                    string errorMessage;
                    if (!database.Account.IsValid(out errorMessage))
                    {
                        return this.Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // Only the read happens inside the impersonation scope; the response
                    // collection is built after the scope is disposed.
                    using (Impersonation.WithAccountv2(database.Account.Name, database.Account.Password, Impersonation.LogonTypes.Interactive))
                    {
                        base.LogDebug("Run with impersonation as user: " + WindowsIdentity.GetCurrent().Name);

                        logAgentSources = LogAgentSourcesHelper.GetValues(database.GetConnectionString(false));
                    }
                }
                var collection = new Collection { Items = new List<Item>() };

                // Each LogAgentSource becomes one item unchanged, and an empty list yields a
                // successful empty collection.
                foreach (var item in logAgentSources)
                {
                    var agentSource = new Item { Data = item };
                    collection.Items.Add(agentSource);
                }

                base.LogDebug("LogAgentSourcesGetAll Response_Ok_WithEtag");
                return this.Response_Ok_WithEtag(collection);
            }
            catch (Exception ex)
            {
                base.LogError("LogAgentSourcesGetAll Response_Exception", ex);
                return this.Response_Exception(ex, "Internal Server Error", "500");
            }
        }

        #endregion        
    }
}
