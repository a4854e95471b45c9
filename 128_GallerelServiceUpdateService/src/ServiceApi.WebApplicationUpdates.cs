/*
 * Exposes service operations that update, restore, start, stop and locate IIS web applications
 * from zip packages, each checking authentication and required input before doing work. An update
 * resolves the package path and the install path, optionally runs under an impersonated account,
 * and then hands off to InternalWebApplicationUpdate. That method zips the current folder to a
 * backup, captures the existing config sections, replaces the files, writes the captured settings
 * back and restarts the pool. If any of that fails, it unpacks the backup and reports an
 * UpdateException. Restore reuses the same update path with a backup zip instead of an uploaded
 * one.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update.AppSettings;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Utils;
using Gallerel.Service.UpdateService.Contracts;
using Gallerel.Service.UpdateService.Helpers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.Web;
using System.Threading;

namespace Gallerel.Service.UpdateService
{
    public partial class ServiceApi : ServiceApiBase, IUpdateServiceContract
    {
        /// <summary>
        /// Service web Application update
        /// </summary>
        /// <returns></returns>
        public ApiCollection WebApplicationUpdate(WebApplication application, string _zipPath = null)
        {
            // Entry point for both fresh uploads and restores: a non-empty _zipPath means a
            // restore from an existing backup zip, otherwise the package is looked up under the
            // upload folder.
            LogDebug("Start WebApplicationUpdate");

            // Authentication is checked before any file or database work, so an unauthenticated
            // caller gets no side effects.
            if (!IsAuthenticated())
            {
                LogInformation("WebApplicationUpdate Response_Unauthorized");
                return Response_Unauthorized();
            }

            // All working folders, upload and backup, are resolved relative to the directory of
            // the running executable rather than the current working directory.
            var folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            try
            {
                // The database check is optional and only runs when the request names a database;
                // a missing database stops the install before any file is touched.
                if (application.Database != null)
                {
                    LogDebug($"Checking the database connection to '{application.Database.Name}'");

                    // The shared _settings field is passed by reference to the helper.
                    if (!Helpers.DatabaseHelper.Exists(application.Database, ref _settings))
                    {
                        return Response_InternalServerError("500", $"The database '{application.Database.Name}' is missing on server '{application.Database.Server}'", "Cannot install");
                    }
                }

                // _setRestore records which mode was chosen here and is passed on so
                // InternalWebApplicationUpdate knows where to unpack and whether to clean up the
                // upload folder.
                string _setZipPath = _zipPath;
                bool _setRestore = true;
                if (string.IsNullOrWhiteSpace(_setZipPath))
                {
                    _setRestore = false;
                    var _uploadRoot = Path.GetFullPath(Path.Combine(folder, @"upload"));
                    _setZipPath = Path.GetFullPath(Path.Combine(_uploadRoot, application.Version.ToString(), application.Filename));

                    // Version and Filename come from the request, so the combined path is
                    // normalised and checked against the upload root; a Filename such as
                    // "..\..\x.zip" resolves outside it and is rejected with 400.
                    if (!IsPathInsideFolder(_setZipPath, _uploadRoot))
                    {
                        return Response_BadRequest("400", "Bad Request", "Incorrect file path or invalid file name specified");
                    }
                }


                // GetInstallPath reports failure through _error rather than by throwing; a
                // non-null _error is returned to the caller unchanged.
                string _setInstallPath = GetInstallPath(application.Server, application.Path, out var _error);

                string _backupPath = Path.Combine(folder, "backup");

                if (_error != null)
                    return _error;

                // Without an account the update runs under the service's own identity.
                if (application.Account == null)
                    return InternalWebApplicationUpdate(application, _setZipPath, _setInstallPath, _backupPath, _setRestore);
                else
                {
                    // An invalid account is rejected before impersonation is attempted, and
                    // IsValid's message is echoed back in the 400 response.
                    if (!application.Account.IsValid(out var message))
                    {
                        return Response_BadRequest("400", "Account is not valid", "The Account is not valid. Error: '" + message + "'");
                    }

                    // The update runs entirely inside the impersonation scope; the using block
                    // disposes the impersonation after the return value has been computed.
                    using (var impersonation = Impersonation.WithAccountv2(application.Account.Name, application.Account.Password))
                    {
                        LogDebug($"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");
                        return InternalWebApplicationUpdate(application, _setZipPath, _setInstallPath, _backupPath, _setRestore);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the UpdateException thrown after a rollback, is logged
                // and turned into an error response rather than propagated.
                LogError("WebApplicationUpdate Response_Exception", ex);

                return Response_Exception(ex);
            }
        }

        /// <summary>
        /// Restore web Application from the existing backup
        /// </summary>
        /// <param name="filePathNameWebApp"></param>
        /// <returns></returns>
        public ApiCollection RestoreWebAppBackup(Tuple<string, string, WebApplication> filePathNameWebApp)
        {
            // Item1 must be exactly "backup" and IsFileValid must confirm the file, producing the
            // full zip path in zipPathTmp; only then is the update run in restore mode.
            if (String.Equals(filePathNameWebApp.Item1, "backup") && IsFileValid(filePathNameWebApp.Item1, filePathNameWebApp.Item2, out var zipPathTmp))
            {
                try
                {
                    // Passing a non-null zip path makes WebApplicationUpdate skip the
                    // upload-folder lookup and treat the call as a restore, so authentication and
                    // account handling still happen there.
                    return WebApplicationUpdate(filePathNameWebApp.Item3, zipPathTmp);
                }
                catch (Exception ex)
                {
                    return Response_Exception(ex);
                }
            }

            // Reached both for a wrong folder name and for a file that fails IsFileValid; the two
            // cases give the same response.
            return Response_BadRequest("400", "Bad Request", "Incorrect file path or invalid file name specified, or the file doesn't exist");
        }

        /// <summary>
        /// Returns the URL of the web application
        /// </summary>
        /// <returns></returns>
        public ApiCollection WebApplicationGetUrl(WebApplication application)
        {
            try
            {
                LogDebug("Start WebApplicationGetUrl");
                // Authentication is checked inside the try, so a failure in the check itself is
                // also turned into an error response.
                if (!IsAuthenticated())
                {
                    LogInformation("WebApplicationGetUrl Response_Unauthorized");
                    return Response_Unauthorized();
                }

                var errorMessages = new List<Error>();

                // A null application returns at once, because the remaining checks would
                // dereference it.
                if (application == null)
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing parameter 'application'",
                        Message = "The string parameter 'application' must be set"
                    });

                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                // Missing Server and WebSite.Name are collected together so both problems are
                // detected in one pass before the single 400 response.
                if (String.IsNullOrWhiteSpace(application.Server))
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing application parameter 'Server'",
                        Message = "The string parameter 'Server' must be set"
                    });
                }

                if (application.WebSite == null || String.IsNullOrWhiteSpace(application.WebSite.Name))
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing application parameter 'WebSite.Name'",
                        Message = "The string parameter 'WebSite.Name' must be set"
                    });
                }

                if (errorMessages.Count > 0)
                {
                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                // The account check only applies when an account was supplied; with none, the
                // lookup runs under the service identity.
                if (application.Account != null && !application.Account.IsValid(out var message))
                {
                    return Response_BadRequest("400", "Account is not valid", "The Account is not valid error: '" + message + "'");
                }

                string url;

                if (application.Account == null)
                {
                    // The URL is built with the "http" scheme from the site name, virtual path,
                    // folder and server.
                    var iisAccess = new IISAdministration();

                    url = iisAccess.GetWebSiteURL(application.WebSite.Name, application.VirtualPath, application.Folder, application.Server, "http");
                }
                else
                {
                    // Impersonation wraps only the IIS lookup, so the host rewrite below runs
                    // under the service identity again.
                    using (var impersonation = Impersonation.WithAccountv2(application.Account.Name, application.Account.Password))
                    {
                        LogDebug($"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        var iisAccess = new IISAdministration();
                        url = iisAccess.GetWebSiteURL(application.WebSite.Name, application.VirtualPath, application.Folder, application.Server, "http");
                    }
                }

                // For a local server the URL contains the machine name, which a remote caller may
                // not resolve.
                bool isLocal = ServiceHelper.IsServerLocalhost(application.Server);
                if (isLocal)
                {
                    // The host the caller used to reach this service comes from the current WCF
                    // request.
                    string host = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.RequestUri.Host;
                    if (url.Contains("://" + Environment.MachineName + "/"))
                        url = url.Replace("://" + Environment.MachineName + "/", "://" + host + "/");
                }

                LogDebug("WebApplicationGetUrl Response_Ok_WithEtag " + url);

                // The URL string is returned as the single item of an OK collection.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(url));
            }
            catch (Exception ex)
            {
                LogError("WebApplicationGetUrl Response_Exception", ex);

                return Response_Exception(ex);
            }
        }

        /// <summary>
        /// Starts the web application pool.
        /// </summary>
        /// <param name="webApp"></param>
        /// <returns></returns>
        public ApiCollection WebApplicationStart(WebApplication webApp)
        {
            try
            {
                LogDebug("Start WebApplicationStart");

                // Authentication is checked first, inside the try, so the caller gets 401 before
                // any validation messages.
                if (!IsAuthenticated())
                {
                    LogInformation("ServiceStart Response_Unauthorized");
                    return Response_Unauthorized();
                }

                var errorMessages = new List<Error>();

                // A null request returns immediately because the following checks read its
                // members.
                if (webApp == null)
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing parameter 'webApp'",
                        Message = "The string parameter 'webApp' must be set"
                    });

                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                if (String.IsNullOrWhiteSpace(webApp.Server))
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing service parameter 'Server'",
                        Message = "The string parameter 'Server' must be set"
                    });
                }

                // Both Server and ApplicationPool.Name are required; their errors are gathered and
                // returned together in the 400 response's error list.
                if (webApp.ApplicationPool == null || String.IsNullOrWhiteSpace(webApp.ApplicationPool.Name))
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing service parameter 'ApplicationPool.Name'",
                        Message = "The string parameter 'ApplicationPool.Name' must be set"
                    });
                }

                if (errorMessages.Count > 0)
                {
                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!", errorMessages);
                }

                // Whether the pool start succeeded is carried in the payload, so a failed start
                // still comes back as an OK response with StatusOk false and an explanatory
                // message.
                ExecutedActionMessage executedActionMessage = new ExecutedActionMessage();
                executedActionMessage.StatusOk = Helpers.IISHelper.TryStartApplicationPool(webApp);

                if (!executedActionMessage.StatusOk)
                {
                    executedActionMessage.Message = "Unable to start web application pool";
                }

                // On success Message is left unset, so this log line only carries text when the
                // start failed.
                LogDebug("WebApplicationStart " + executedActionMessage.Message);

                return Response_Ok_WithEtag(CreateCollection_SingleOk(executedActionMessage));
            }
            catch (Exception ex)
            {
                LogError("WebApplicationStart Response_Exception", ex);

                return Response_Exception(ex);
            }
        }

        /// <summary>
        /// Stops the web application pool.
        /// </summary>
        /// <param name="webApp"></param>
        /// <returns></returns>
        public ApiCollection WebApplicationStop(WebApplication webApp)
        {
            // A sequential GUID is prefixed to every log line of this call so the entries of one
            // stop request can be matched up in the log.
            var id = SequentialGuid.NewSequentialGuid();

            try
            {
                LogDebug($"{id} Start WebApplicationStop");

                if (!IsAuthenticated())
                {
                    LogInformation($"{id} ServiceStop Response_Unauthorized");

                    return Response_Unauthorized();
                }

                var errorMessages = new List<Error>();

                // A null request returns at once; the later checks dereference webApp.
                if (webApp == null)
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing parameter 'service'",
                        Message = "The string parameter 'service' must be set"
                    });

                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!");
                }

                if (String.IsNullOrWhiteSpace(webApp.Server))
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing service parameter 'Server'",
                        Message = "The string parameter 'Server' must be set"
                    });
                }

                // Missing Server and ApplicationPool.Name are collected together and sent back in
                // the 400 response's error list.
                if (webApp.ApplicationPool == null || String.IsNullOrWhiteSpace(webApp.ApplicationPool.Name))
                {
                    errorMessages.Add(new Error()
                    {
                        Title = "Missing service parameter 'ApplicationPool.Name'",
                        Message = "The string parameter 'ApplicationPool.Name' must be set"
                    });
                }

                if (errorMessages.Count > 0)
                {
                    return Response_BadRequest("400", "Missing parameter", "The required parameters must be set!", errorMessages);
                }

                // As with the start operation, a failed stop is reported through StatusOk and
                // Message inside an OK response, not as an error status.
                ExecutedActionMessage executedActionMessage = new ExecutedActionMessage();

                executedActionMessage.StatusOk = Helpers.IISHelper.TryStopApplicationPool(webApp);

                if (!executedActionMessage.StatusOk)
                {
                    executedActionMessage.Message = "Unable to stop web application pool";
                }

                LogDebug($"{id} WebApplicationStop {executedActionMessage.Message}");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(executedActionMessage));
            }
            catch (Exception ex)
            {
                LogError($"{id} WebApplicationStop Response_Exception", ex);

                return Response_Exception(ex);
            }
        }

        /// <summary>
        /// Installs a package, edits its config file, and for a localhost server creates the pool
        /// and site and applies identity settings.
        /// </summary>
        public void InternalWebApplicationInstall(WebApplication application, string zipPath, string installPath)
        {
            // The package is unpacked directly into installPath, so the config file is later
            // expected at installPath\<Folder>\<WebConfig.Filename>.
            FileHelper.UnpackZip(zipPath, installPath);

            // Only a folder named exactly "WebAPI" (case-sensitive) gets extra file rights on its
            // web.config for the application pool identity.
            if (application.Folder == "WebAPI")
            {
                SetPermissions(Path.Combine(application.Path, application.Folder, "web.config"), application.ApplicationPool.Name);
            }

            // Connection strings are written through a loaded Configuration object, while
            // appSettings and endpoints are written by file path, one setting per call.
            if (application.WebConfig.ConnectionStrings != null)
            {
                LogDebug("Application '" + application.Filename + "' has ConnectionStrings");

                Configuration config = AppConfigHelper.GetAppConfiguration(installPath, application.Folder, application.WebConfig.Filename);

                foreach (var setting in application.WebConfig.ConnectionStrings)
                {
                    AppConfigHelper.SetConnectionString(config, setting);
                }
            }

            if (application.WebConfig.AppSettings != null)
            {
                LogDebug("AppSettings exist");

                foreach (var setting in application.WebConfig.AppSettings)
                {
                    AppConfigHelper.SetAppSetting(Path.Combine(installPath, application.Folder, application.WebConfig.Filename), setting);
                }
            }

            if (application.WebConfig.EndPoints != null)
            {
                LogDebug("Application has Endpoints");

                foreach (var setting in application.WebConfig.EndPoints)
                {
                    AppConfigHelper.SetEndPoint(Path.Combine(installPath, application.Folder, application.WebConfig.Filename), setting);
                }
            }

            LogDebug("Server Name for application is: '" + application.Server + "'");

            // IIS setup runs only when Server is the exact string "localhost"; any other value,
            // including a differently cased one, leaves the files and config written but creates
            // no pool or site.
            if (application.Server == "localhost")
            {
                IISAdministration iisAccess = new IISAdministration();

                if (application.ApplicationPool.Account != null)
                {
                    LogDebug("ApplicationPool has account set, updating the setting..");

                    string accountName = application.ApplicationPool.Account.Name;

                    // An account name with no domain part is prefixed with ".\", the Windows form
                    // for a local machine account, so "svcuser" becomes ".\svcuser".
                    if (string.IsNullOrWhiteSpace(application.ApplicationPool.Account.Name.GetDomain()))
                    {
                        accountName = @".\" + accountName;
                    }

                    // The pool is created with the "v4.0" runtime; the credentials are used only
                    // when an account was supplied.
                    iisAccess.CreateApplicationPoolIfNotExists(application.ApplicationPool.Name, "v4.0", false, true, true, accountName, application.ApplicationPool.Account.Password, application.Server);
                }
                else
                {
                    LogDebug("No account, create the ApplicationPool if it does not already exist...");

                    iisAccess.CreateApplicationPoolIfNotExists(application.ApplicationPool.Name, "v4.0", false, true, false, "", "", application.Server);
                }

                LogDebug("Creating the WebSite...");

                // The site is created after the pool so it can be bound to that pool by name.
                iisAccess.CreateWebSite(installPath, Path.Combine(installPath, application.Folder),
                    application.Folder, application.VirtualPath, application.WebSite.Name,
                    application.ApplicationPool.Name, application.Server);

                if (application.WebConfig.Identity != null)
                {
                    LogDebug("WebConfig has an Identity section, need to encrypt!");

                    // Update applies the authentication settings through IIS and the config file;
                    // Delete only rewrites the identity section of the config file.
                    if (application.WebConfig.Identity.Action == SettingsAction.Update)
                    {
                        string username = null;
                        string password = null;

                        // Credentials are passed only when impersonation is on and an account is
                        // given; otherwise both stay null.
                        if (application.WebConfig.Identity.Impersonate && application.WebConfig.Identity.Account != null)
                        {
                            username = application.WebConfig.Identity.Account.Name;
                            password = application.WebConfig.Identity.Account.Password;
                        }

                        string _webAppPath = "";

                        // The application path is the virtual path plus the folder, for example
                        // VirtualPath "/shop" with Folder "api" gives "/shop/api", while the root
                        // "/" gives "/api" and avoids a double slash.
                        if (application.VirtualPath != "/")
                            _webAppPath = application.VirtualPath + "/" + application.Folder;
                        else
                            _webAppPath = "/" + application.Folder;

                        iisAccess.SetAuthentication(application.WebSite.Name, _webAppPath, application.WebConfig.Identity.WindowsAuthentication,
                            application.WebConfig.Identity.AnonymousAuthentication, application.WebConfig.Identity.Impersonate,
                            application.WebConfig.Identity.Encrypt,
                            Path.Combine(installPath, application.Folder, application.WebConfig.Filename),
                            username, password, application.Server);
                    }
                    else if (application.WebConfig.Identity.Action == SettingsAction.Delete)
                    {
                        LogDebug("Removing the Identity section...");

                        AppConfigHelper.SetIdentity(Path.Combine(installPath, application.Folder, application.WebConfig.Filename),
                            application.WebConfig.Identity);
                    }
                }
                else
                {
                    if (application.WebConfig.Identity != null)
                    {
                        AppConfigHelper.SetIdentity(Path.Combine(installPath, application.Folder, application.WebConfig.Filename),
                            application.WebConfig.Identity);
                    }
                }
            }
        }

        private static bool IsPathInsideFolder(string fullPath, string folderPath)
        {
            var root = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, in line with case-insensitive Windows paths.
            return Path.GetFullPath(fullPath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds an allow rule for the IIS AppPool\&lt;pool name&gt; identity to the file's existing
        /// access list, leaving earlier rules in place.
        /// </summary>
        public void SetPermissions(string filePath, string appPoolName)
        {
            try
            {
                System.Security.AccessControl.FileSecurity fileSecurity = System.IO.File.GetAccessControl(filePath);

                var accountName = "IIS AppPool\\" + appPoolName;

                // The rule grants reading and writing of data, attributes and extended attributes
                // plus reading permissions, but not delete or changing permissions.
                System.Security.AccessControl.FileSystemAccessRule accessRule = new System.Security.AccessControl.FileSystemAccessRule
                    (accountName, System.Security.AccessControl.FileSystemRights.ReadData
                    | System.Security.AccessControl.FileSystemRights.WriteData |
                    System.Security.AccessControl.FileSystemRights.AppendData |
                    System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes |
                    System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes |
                    System.Security.AccessControl.FileSystemRights.ReadAttributes |
                    System.Security.AccessControl.FileSystemRights.WriteAttributes |
                    System.Security.AccessControl.FileSystemRights.ReadPermissions,
                    System.Security.AccessControl.AccessControlType.Allow);

                fileSecurity.AddAccessRule(accessRule);
                System.IO.File.SetAccessControl(filePath, fileSecurity);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so an install continues even if the rights could not
                // be set.
                LogError($"Failed to set permissions on '{filePath}' for application pool '{appPoolName}'", ex);
            }
        }

        /// <summary>
        /// Replaces an installed application while preserving its existing config sections, and
        /// rolls back from a fresh backup if anything fails; it returns the backup file name.
        /// </summary>
        public ApiCollection InternalWebApplicationUpdate(WebApplication application, string zipPath, string installPath, string backupPath, bool isRestore = false)
        {
            LogDebug($"Now updating the Web Application: '{application.Filename}'");

            //Backup web application
            string backupFilename = $"backup {DateTime.UtcNow.ToString("yyyy-MM-dd HHmmss")} {application.BackupFileUniqueName} {application.Filename}";
            // The name combines a UTC timestamp in yyyy-MM-dd HHmmss form, BackupFileUniqueName
            // and the package file name, and is then passed through MakeFilenameValid.
            backupFilename = FileHelper.MakeFilenameValid(backupFilename);

            LogDebug($"Creating a new backup for the application '{application.Filename}' to folder '{backupPath}'");

            // The backup is taken before the try, so a failure here propagates to the caller with
            // the installed files untouched and no rollback attempted.
            FileHelper.PackZip(Path.Combine(installPath, application.Folder), backupFilename, backupPath);

            // backupCompleted marks the point after which files start being removed; only past
            // that point does the catch unpack the backup over the install folder.
            bool backupCompleted = false;

            try
            {
                LogDebug("SetOffline");
                // The application is taken offline and its pool stopped before any config reads,
                // so the files are not in use while they are replaced.
                FileHelper.SetOffline(Path.Combine(installPath, application.Folder));

                IISHelper.TryStopApplicationPool(application);

                LogDebug($"Get Configuration from: '{application.WebConfig.Filename}'");

                // Connection strings, appSettings and the raw identity and services sections are
                // read from the old config now, because the old files are deleted next and the new
                // package brings its own config.
                var config = AppConfigHelper.GetAppConfiguration(installPath, application.Folder, application.WebConfig.Filename);
                var connectionStrings = AppConfigHelper.GetConnectionString(config);

                LogDebug("Get appSettings");

                var appSettings = AppConfigHelper.GetAppSetting(Path.Combine(installPath, application.Folder, application.WebConfig.Filename));

                LogDebug("GetIdentityRaw");

                var identityRaw = AppConfigHelper.GetIdentityRaw(Path.Combine(installPath, application.Folder, application.WebConfig.Filename));

                LogDebug("GetServicesRaw");

                var servicesRaw = AppConfigHelper.GetServicesRaw(Path.Combine(installPath, application.Folder, application.WebConfig.Filename));

                backupCompleted = true;

                LogDebug("RemoveOldWebServiceFiles");

                // From here on the install folder is being modified, which is why backupCompleted
                // was set just before.
                FileHelper.RemoveOldWebServiceFiles(Path.Combine(installPath, application.Folder), application.Folder, true, application.Version);

                LogDebug("UnpackZip");

                // A restore unpacks into installPath\<Folder>, the same folder the backup was
                // zipped from, whereas an uploaded package is unpacked one level up into
                // installPath.
                if (isRestore)
                {
                    FileHelper.UnpackZip(zipPath, Path.Combine(installPath, application.Folder));
                }
                else
                {
                    FileHelper.UnpackZip(zipPath, installPath);
                }

                if (connectionStrings != null)
                {
                    LogDebug($"Application {application.Filename} has connectionStrings. Count: {connectionStrings.Count}");

                    // The configuration is reloaded because the unpack replaced the config file
                    // that the earlier object was read from.
                    config = AppConfigHelper.GetAppConfiguration(installPath, application.Folder, application.WebConfig.Filename);

                    foreach (var setting in connectionStrings)
                    {
                        LogDebug($"Working with '{setting.Name}'...");

                        // oldValue holds the captured value before any renaming, so the value
                        // written below is the one read from the old config.
                        string oldValue = setting.Value;

                        // An entry still named "IMConfig" (compared case-insensitively here) is
                        // first deleted from the new config under that name, then switched back to
                        // Update and renamed, so the value is written once under the new name.
                        if (Strings.Compare(setting.Name, "IMConfig", true))
                        {
                            LogDebug($"Old Settings name ({setting.Name}) in use for the Settings, updating it");

                            setting.Action = SettingsAction.Delete;
                            AppConfigHelper.SetConnectionString(config, setting);
                            setting.Action = SettingsAction.Update;

                            setting.Name = "GallerelConfigDatabase";
                        }

                        LogDebug($"Writing the connection string to the config with name: '{setting.Name}'");

                        if (Strings.Compare(setting.Value, oldValue, false))
                        {
                            LogWarning("The connection string has been changed, reverting it....");
                            setting.Value = oldValue;
                        }

                        LogDebug("Writing the old setting to the new config file...");

                        // Writing each captured connection string into the new config keeps the
                        // server's existing values over whatever the package contains.
                        AppConfigHelper.SetConnectionString(config, setting);

                        LogDebug("Done Writing the old setting to the new config file");
                    }
                }

                if (appSettings != null)
                {
                    foreach (var setting in appSettings)
                    {

                        // Each captured appSetting is written back into the new config file, one
                        // call per setting.
                        AppConfigHelper.SetAppSetting(Path.Combine(installPath, application.Folder, application.WebConfig.Filename), setting);

                    }
                }

                if (servicesRaw != null && application.Version < new Version("6.0.0.46"))
                {
                    LogDebug("SetServicesRaw is not null");

                    AppConfigHelper.SetServicesRaw(Path.Combine(installPath, application.Folder, application.WebConfig.Filename), servicesRaw);
                }

                // The raw identity section from the old config is always carried over when one
                // existed.
                if (identityRaw != null)
                {
                    LogDebug("SetIdentityRaw is not null");

                    AppConfigHelper.SetIdentityRaw(Path.Combine(installPath, application.Folder, application.WebConfig.Filename), identityRaw);
                }

                LogDebug("Going to sleep for 1 second");
                // Pauses one second after the config writes and before the pool is started.
                Thread.Sleep(1000);

                LogDebug($"Trying to start the application pool: '{application?.ApplicationPool?.Name}'");
                IISHelper.TryStartApplicationPool(application);

                LogDebug("SetOnline");
                // The site is brought back online only after the pool start has been attempted.
                FileHelper.SetOnline(Path.Combine(installPath, application.Folder));

                if (!isRestore)
                {
                    // Uploaded packages are removed after a successful install; in restore mode
                    // the backup zip is left in place.
                    CleanupUploadFolder(zipPath);
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to update", ex);
                // The two flags record pool failures during recovery so they can be named in the
                // final error message instead of hiding the original exception.
                bool _appPoolStartFailure = false;
                bool _appPoolStopFailure = false;

                // When failure happened before any files were removed, no unpack is needed and
                // recovery only restarts the pool and brings the site online.
                if (backupCompleted)
                {
                    try
                    {
                        // The pool is stopped again before unpacking the backup, since it may
                        // already have been started by the failed run.
                        IISHelper.TryStopApplicationPool(application);
                    }
                    catch
                    {
                        _appPoolStopFailure = true;
                    }

                    LogInformation($"Start rollback from '{Path.Combine(backupPath, backupFilename)}'");
                    // The backup was zipped from installPath\<Folder>, so it is unpacked back into
                    // that same folder.
                    FileHelper.UnpackZip(Path.Combine(backupPath, backupFilename), Path.Combine(installPath, application.Folder));
                    LogInformation($"Done rollback");

                }

                Thread.Sleep(1000);

                try
                {
                    // The pool is restarted whether or not a rollback was needed, because the
                    // update stopped it before the failure.
                    IISHelper.TryStartApplicationPool(application);
                }
                catch
                {
                    _appPoolStartFailure = true;
                }
                Thread.Sleep(1000);
                // The site is set online in every failure path, so the application is not left
                // offline after a failed update.
                FileHelper.SetOnline(Path.Combine(installPath, application.Folder));

                // The original exception is kept as the inner exception; the message names the
                // backup file and adds manual steps for any pool that could not be started or
                // stopped.
                throw new UpdateException($"Failed to Update {application.Folder} tried a rollback of the Web Application from the backup {Path.Combine(backupPath, backupFilename)}. "
                    + (_appPoolStartFailure ? $"Unable to start application pool {application.ApplicationPool.Name}, try starting it manually. " : "")
                    + (_appPoolStopFailure ? $"Unable to stop application pool {application.ApplicationPool.Name}, try restarting it manually. " : ""), ex);
            }

            LogDebug($"Updated Web Application '{application?.VirtualPath}'.");

            // On success the caller receives the backup file name, which a later restore can refer
            // to.
            return Response_Ok_WithEtag(CreateCollection_SingleOk(backupFilename));
        }
    }
}
