/*
 * Installs and updates Windows services from zip archives for the update API, returning
 * ApiCollection responses. Both paths find the archive under the upload folder beside the entry
 * assembly, resolve a local or network install path with GetInstallPath, unpack it, and write
 * connection strings and endpoints into the service's app config. The install path registers a new
 * auto-start service and tries to set its description. The update path stops the running service,
 * backs its folder up to a zip, carries the old config settings over to the new files, restarts
 * the service, and restores the backup if a step fails. Both delete the archive used only after
 * success.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.AppSettings;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Models.Update.Types.Abstract;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Utils;
using Gallerel.Service.UpdateService.Helpers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace Gallerel.Service.UpdateService
{
    /// <summary>
    /// Main service api
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// Installs a new service and returns 200 with a single true item. It returns 500 when the
        /// given database is missing or the install call fails, and 404 when the archive or the
        /// install root cannot be reached. Settings come from service.AppConfig, not from an
        /// existing config.
        /// </summary>
        private ApiCollection InstallWindowsService(WindowsService service)
        {
            // The upload folder is resolved relative to the entry assembly's directory, not the
            // working directory.
            string filePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            if (service.Database != null)
            {
                // The check runs only when a database is given; DatabaseHelper.Exists receives
                // _settings by ref, so the call can reassign that shared field.
                if (!DatabaseHelper.Exists(service.Database, ref _settings))
                {
                    return Response_InternalServerError("500", "Config Database is missing", "Cannot install");
                }
            }

            string filePathZip = Path.Combine(filePath, "upload", service.Version.ToString(), service.Filename);

            // Rejects a Filename or Version that resolves outside upload, such as one containing
            // ..\ segments, before anything is unpacked.
            if (!IsInsideBaseFolder(Path.Combine(filePath, "upload"), filePathZip))
            {
                LogError("The uploaded file '" + service.Filename + "' is not located in the upload folder");
                return Response_NotFound("404", "File is not available", "The uploaded file '" + service.Filename + "' is not available");
            }

            // For a remote server the returned path is in network form, so the following file
            // operations run against the remote share.
            string mainPath = GetInstallPath(service.Server, service.Path, out ApiCollection errorResponse);
            if (errorResponse != null)
            {
                return errorResponse;
            }

            // The archive is extracted at the install root, but the config is then read from
            // mainPath\Folder\AppConfig.Filename, so the archive contents must include the Folder
            // level.
            FileHelper.UnpackZip(filePathZip, mainPath);

            Configuration config = AppConfigHelper.GetAppConfiguration(mainPath, service.Folder, service.AppConfig.Filename);

            // Connection strings are written through the loaded Configuration object, while the
            // endpoints below are written by file path; both target the same config file.
            foreach (ConnectionString item in service.AppConfig.ConnectionStrings)
            {
                AppConfigHelper.SetConnectionString(config, item);
            }
            foreach (EndPoint endPoint in service.AppConfig.EndPoints)
            {
                AppConfigHelper.SetEndPoint(Path.Combine(mainPath, service.Folder, service.AppConfig.Filename), endPoint);
            }

            // .NET Backwards compatibility, must add .\ infrom of a local account name
            string logonAs = service.ServiceAccount.Name;
            // For example, "svcuser" becomes ".\svcuser", while a name for which GetDomain returns
            // a domain is passed unchanged.
            if (string.IsNullOrWhiteSpace(service.ServiceAccount.Name.GetDomain()))
            {
                logonAs = @".\" + logonAs;
            }

            // Try to install the service
            if (Gallerel.Libraries.Utils.WindowsServiceAdministration.InstallService(service.ServiceName, Path.Combine(mainPath, service.Folder, service.Executable), Gallerel.Libraries.Utils.WindowsServiceAdministration.StartType.auto, logonAs, service.ServiceAccount.Password, service.Server, out string output))
            {
                // The output of the install call is logged on success and on failure, so the
                // service tool's messages are always kept.
                LogDebug("Installed windows service\r\n" + output);

                // Try set description, if fail do not return error
                TrySetServiceDescription(service);

                // Do a cleanup of stuffs from the upload folder
                CleanupUploadFolder(filePathZip);

                // Cleanup runs only on success, so a failed install leaves the archive in upload
                // for another attempt.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
            }
            else
            {
                // Log
                LogError("Failed to windows service\r\n" + output);

                // Return error response
                return Response_InternalServerError("500", "Failed to install service", output);
            }
        }

        /// <summary>
        /// This method will try to set the service description for the service
        /// </summary>
        /// <param name="service"></param>
        /// <param name="numberOfTries"></param>
        private void TrySetServiceDescription(WindowsService service, int numberOfTries = 2)
        {
            // We create new services with auto penalty start
            System.Threading.Thread.Sleep(250);

            // Makes up to numberOfTries attempts. With the default of 2, a first failure waits 2 s
            // and retries, and a second failure is logged and the method returns. A count of zero
            // makes no attempt. No exception leaves this method, so description problems never
            // fail an install.
            int index = 0;
            while (index < numberOfTries)
            {
                try
                {
                    // SetServiceDescription returns true whenever it does not throw, so any normal
                    // return ends the loop.
                    if (SetServiceDescription(service))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // The final attempt logs without sleeping, so no delay is added after the last
                    // failure.
                    if (index == numberOfTries - 1)
                    {
                        LogError(string.Format("Failed to set service description, will try again {0} of {1} tries", index + 1, numberOfTries), ex);
                    }
                    else
                    {
                        LogError(string.Format("Failed to set service description after {0} tries, will wait 2 sec and try again", numberOfTries), ex);

                        System.Threading.Thread.Sleep(2000);
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Picks a fixed description by exact, case-sensitive match on AppConfig.Filename. For any
        /// other filename nothing is changed and true is still returned.
        /// </summary>
        private static bool SetServiceDescription(WindowsService service)
        {
            string description = null;

            if (service.AppConfig.Filename== "Gallerel.Service.LoggingServiceHost.exe.config")
            {
                description = "Gallerel Logging Service is responsible for processing and reprocessing events, creating new log databases, and maintaining historical databases.";
            }
            else if (service.AppConfig.Filename == "Gallerel.Service.MonitoringServiceHost.exe.config")
            {
                description = "Gallerel Monitoring Service is responsible for making you aware by polling the Monitoring Agents and distributing alerts to stakeholders. Gallerel is Always Aware!";
            }

            if (description != null)
            {
                Gallerel.Libraries.Utils.WindowsServiceAdministration.ChangeDescription(service.ServiceName, description: description, serverName: service.Server);
            }

            return true;
        }

        /// <summary>
        /// Updates an existing service in place and returns the backup zip name on success. When
        /// _zipPath is given, it is used as is and the upload-folder check is skipped; otherwise
        /// the archive comes from the upload folder, as in InstallWindowsService. A stop or
        /// folder-move failure throws a plain Exception. Any failure inside the main try block
        /// instead restarts the service and throws UpdateException.
        /// </summary>
        public ApiCollection UpdateWindowsService(WindowsService service, string _zipPath = null)
        {
            string filePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            if (service.Database != null)
            {
                if (!DatabaseHelper.Exists(service.Database, ref _settings))
                {
                    return Response_InternalServerError("500", "The Configuration Database is missing", "Cannot install");
                }
            }
            // If full path to file is specified, use it, otherwise check from uploaded files
            var filePathZip = _zipPath;

            if (string.IsNullOrWhiteSpace(_zipPath))
            {
                filePathZip = Path.Combine(filePath, "upload", service.Version.ToString(), service.Filename);

                if (!IsInsideBaseFolder(Path.Combine(filePath, "upload"), filePathZip))
                {
                    LogError("The uploaded file '" + service.Filename + "' is not located in the upload folder");
                    return Response_NotFound("404", "File is not available", "The uploaded file '" + service.Filename + "' is not available");
                }
            }

            // backup file location
            string backupLocation = Path.Combine(filePath, "backup");

            string path = GetInstallPath(service.Server, service.Path, out ApiCollection errorResponse);

            if (errorResponse != null)
            {
                return errorResponse;
            }

            // The status is read before anything changes. Only a service that is not already
            // stopped gets stopped, yet the service is started later whatever its initial state.
            ServiceControllerStatus statusAtStart = ServiceHelper.Status(service);

            // The result and out values steer the legacy handling below: existsFolder triggers the
            // folder move, isExe and exePath the config rename, and the result the
            // connection-string, endpoint and service-path rewrites.
            var oldPath = ServiceHelper.IsOldPath(service, out bool existsFolder, out var isExe, out var exePath);

            // Stop windows service
            if (statusAtStart != ServiceControllerStatus.Stopped)
            {
                // Try to stop the service, we need to free the .DLL locks in order to update files..
                ExecutedActionMessage stopStatus = ServiceHelper.Stop(service);
                // A stop failure throws before the backup or any file change, so there is nothing
                // to roll back.
                if (!stopStatus.StatusOk)
                {
                    LogError("Update could not stop services '" + stopStatus.Message + "'");
                    throw new Exception(stopStatus.Message);
                }

                // Wait 2 sec for service to free file locks...
                System.Threading.Thread.Sleep(2000);
            }

            // Timestamp(YYYY-MM-DD - 24h time)Component name(long with dashes)version_number(long with dashes).zip
            var backupFilename = "backup " + DateTime.UtcNow.ToString("yyyy-MM-dd HHmmss") + " " + service.BackupFileUniqueName + " " + service.Filename;
            // The name joins "backup ", the UTC timestamp, BackupFileUniqueName and Filename with
            // spaces. The cleaned name is both the backup zip name and the success result.
            backupFilename = FileHelper.MakeFilenameValid(backupFilename);

            // move site
            if (existsFolder)
            {
                try
                {
                    // Renames the "IM " + Folder directory to Folder before the backup, so the
                    // backup and every later step use the new folder name. This runs outside the
                    // rollback block, so a later rollback restores files into the renamed folder.
                    Directory.Move(Path.Combine(path, "IM " + service.Folder), Path.Combine(path, service.Folder));
                }
                catch (Exception ex)
                {
                    LogError(ex.Message);
                    throw new Exception("Could not move the folder '" + Path.Combine(path, "IM " + service.Folder) + "' to '" + Path.Combine(path, service.Folder) + "'", ex);
                }
            }
            // Becomes true just before the old files are removed. The catch block restores the
            // backup only when it is true, so earlier failures only restart the service.
            var useCustomers = false;
            // Pack zip and save to backup location
            FileHelper.PackZip(zipDirectory: Path.Combine(path, service.Folder), zipFilename: backupFilename, savePath: backupLocation);

            try
            {
                // Renames the old executable's config to AppConfig.Filename so it can be read
                // below. When the folder was moved, the file is looked up inside the renamed
                // folder by the executable's file name.
                if (isExe)
                {
                    try
                    {
                        if (existsFolder)
                        {
                            File.Move(Path.Combine(path, service.Folder, Path.GetFileName(exePath) + ".config"), Path.Combine(path, service.Folder, service.AppConfig.Filename));
                        }
                        else
                        {
                            File.Move(exePath + ".config", Path.Combine(path, service.Folder, service.AppConfig.Filename));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(ex.Message);
                        throw new Exception("Could not move the old configuration file '" + exePath + "' to '" + Path.Combine(path, service.Folder, service.AppConfig.Filename) + "'", ex);
                    }
                }

                // Get config for new site
                Configuration appConfig = AppConfigHelper.GetAppConfiguration(path, service.Folder, service.AppConfig.Filename);



                // Get old config site
                List<ConnectionString> connectionStrings = AppConfigHelper.GetConnectionString(appConfig);

                // The old settings are read before removal so they can be written back into the
                // config that ships with the new version.
                List<EndPoint> endPoints = AppConfigHelper.GetEndPoints(Path.Combine(path, service.Folder, service.AppConfig.Filename));


                // Remove old files
                useCustomers = true;
                // The returned collection is used only for the count in the log.
                var filesToRemove = FileHelper.RemoveOldWindowsServiceFiles(Path.Combine(path, service.Folder), service.Folder, true, service.Version);
                LogDebug(String.Format("Removed {0} old files", filesToRemove.Count));

                // Unpack to site folder
                if (string.IsNullOrWhiteSpace(_zipPath))
                {
                    // An uploaded archive is extracted at the install root, as in
                    // InstallWindowsService, while an explicit archive is extracted straight into
                    // the service folder.
                    FileHelper.UnpackZip(filePathZip, path);
                }
                else
                {
                    FileHelper.UnpackZip(filePathZip, Path.Combine(path, service.Folder));
                }

                // Get config for new site
                appConfig = AppConfigHelper.GetAppConfiguration(path, service.Folder, service.AppConfig.Filename);

                // Re-apply old connectionstrings to new web.config
                foreach (ConnectionString item in connectionStrings)
                {
                    // For the old layout, an IMConfig entry is first removed from the new config
                    // and then renamed to GallerelConfigDatabase with an Add action. The item is
                    // changed in place, so the call after this block adds it under the new name.
                    // Every other entry is set unchanged.
                    if (oldPath && Gallerel.Libraries.Common.Generic.Strings.Compare(item.Name, "IMConfig", true))
                    {
                        item.Action = Gallerel.Libraries.Models.Update.AppSettings.SettingsAction.Remove;
                        AppConfigHelper.SetConnectionString(appConfig, item);
                        item.Action = Gallerel.Libraries.Models.Update.AppSettings.SettingsAction.Add;
                        item.Name = "GallerelConfigDatabase";
                    }
                    AppConfigHelper.SetConnectionString(appConfig, item);
                }

                // Re-apply old endpoints to new web.config
                foreach (EndPoint endpoint in endPoints)
                {
                    if (oldPath && endpoint.Address.Contains(":8000/IM/"))
                    {
                        endpoint.Address = endpoint.Address.Replace(":8000/IM/", ":8000/Gallerel/");
                    }
                    AppConfigHelper.SetEndPoint(Path.Combine(path, service.Folder, service.AppConfig.Filename), endpoint);
                }

                // The new executable path drops ".config" from the config name under path\Folder;
                // for example, X.exe.config gives X.exe.
                if (oldPath)
                {
                    // Update windows service path to new host
                    Gallerel.Libraries.Utils.WindowsServiceAdministration.ChangePathForService(service.ServiceName, Path.Combine(path, service.Folder, service.AppConfig.Filename.Replace(".config", "")), service.Server, out var output);
                    LogDebug("Change windows service path\r\n" + output);
                }

                // Start the service
                ExecutedActionMessage statusStart = ServiceHelper.Start(service);
                // Throwing here enters the catch below, which rolls back because useCustomers is
                // already true.
                if (!statusStart.StatusOk)
                {
                    string message = "Update could not start service after update, a rollback has to be done '" + statusStart.Message + "'";
                    LogError(message);
                    throw new Exception(message);
                }
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                // Restores the service by unpacking the backup zip over path\Folder.
                if (useCustomers)
                {
                    LogInformation("Start rollback from '" + Path.Combine(backupLocation, backupFilename) + "'");

                    // Rollback, unpack files....
                    FileHelper.UnpackZip(Path.Combine(backupLocation, backupFilename), Path.Combine(path, service.Folder));

                    LogInformation("Done rollback");
                }

                // Start the Windows service
                ExecutedActionMessage statusStart = ServiceHelper.Start(service);

                // The start is attempted whether or not a rollback ran, even if the service was
                // stopped before the update.
                LogInformation("Done start of service");

                // Error continue, throw exception
                if (!statusStart.StatusOk)
                {
                    // Both outcomes throw UpdateException with the original error as the inner
                    // exception; only the message tells whether the restart after the rollback
                    // also failed.
                    throw new UpdateException("Failed to Update " + service.Folder + " tried a rollback, but could not start the service after the rollback from backup " + Path.Combine(backupLocation, backupFilename), ex);
                }

                throw new UpdateException("Failed to Update " + service.Folder + " tried a rollback of the Web Application from backup " + Path.Combine(backupLocation, backupFilename), ex);
            }
            LogDebug("Updated the Windows Service: '" + service.ServiceName + "'", null);

            // Do a cleanup of stuffs from the upload folder
            CleanupUploadFolder(filePathZip);

            // Returning the backup file name lets a caller identify the zip in the backup folder.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(backupFilename));
        }

        /// <summary>
        /// Returns the path to use for file work: the given path on the local machine, or a network
        /// form of it for a remote server. On failure it returns null and sets errorResponse to a
        /// 404, which callers must check before using the result.
        /// </summary>
        private string GetInstallPath(string server, string path, out ApiCollection errorResponse)
        {
            errorResponse = null;
            string mainPath;
            bool isLocalHost = ServiceHelper.IsServerLocalhost(server);
            if (isLocalHost)
            {
                // Only the drive or share root is checked; folders below it may still be missing.
                if (!Directory.Exists(Path.GetPathRoot(path)))
                {
                    LogError("ServerPathAvailable; The root path  '" + Path.GetPathRoot(path) + "' is not available!");
                    errorResponse = Response_NotFound("404", "Path is not available", "The root '" + Path.GetPathRoot(path) + "' for path '" + path + "' is not available");
                    return null;
                }

                mainPath = path;
            }
            else
            {
                string networkPathRoot = path;
                // A path with a drive colon is converted with StringHelper.ConvertToNetworkPath; a
                // path without one is used as it stands.
                if (path.Contains(":"))
                {
                    networkPathRoot = StringHelper.ConvertToNetworkPath(server, Path.GetPathRoot(path));
                }

                // Checks that the root of the network form is reachable before anything is
                // unpacked there.
                if (!Directory.Exists(Path.GetPathRoot(networkPathRoot)))
                {
                    LogError("ServerPathAvailable The network root path  '" + Path.GetPathRoot(networkPathRoot) + "' is not available!");
                    errorResponse = Response_NotFound("404", "Path is not available", string.Format("The network root '{0}' of path '{1}' is not available", Path.GetPathRoot(networkPathRoot), path));
                    return null;
                }

                // The full path is converted only after the root check passes.
                if (path.Contains(":"))
                {
                    path = StringHelper.ConvertToNetworkPath(server, path);
                }
                mainPath = path;
            }

            return mainPath;
        }

        private static bool IsInsideBaseFolder(string baseFolder, string candidate)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(candidate);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes only the archive file; the version subfolder that held it stays. In
        /// UpdateWindowsService this also deletes an explicitly passed _zipPath.
        /// </summary>
        private void CleanupUploadFolder(string filePath)
        {
            LogDebug("Cleaning up uploads folder, deleting file '" + filePath + "' if it exists");

            // Remove the upload folder
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public class UploadedFileInfo
        {
            public string Name { get; set; }


            public long SizeBytes { get; set; }


            public string Folder { get; set; }


        }

        /// <summary>
        /// Class representing an agent source.
        /// </summary>
        private class AgentSource
        {
            /// <summary>
            /// Gets or sets the version.
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// Gets or sets the type of the agent.
            /// </summary>
            public string AgentType { get; set; }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Gets or sets the agent identifier.
            /// </summary>
            public int? AgentId { get; set; }
        }
    }
}
