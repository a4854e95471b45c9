/*
 * Exposes Windows service control and maintenance-mode switching as web operations on the update
 * service's API class, returning ApiCollection responses. Each public method follows the same
 * path: check authentication, validate the incoming DTO into a list of Error entries, then call
 * ServiceHelper or a private worker either directly or inside an impersonation scope built from
 * service.Account. The result is then wrapped as a single-item collection with an ETag. The
 * maintenance-mode methods instead forward a PUT to another API described by the artifact and
 * relay its boolean answer. Every public method except RestoreServiceBackup catches exceptions and
 * turns them into Response_Exception. RestoreServiceBackup resolves a backup file and reuses
 * ServiceUpdate with a zip path.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Windows.Security;
using Gallerel.Libraries.Models;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Utils;
using log4net;
using Newtonsoft.Json;
using Gallerel.Service.UpdateService.Contracts;
using Gallerel.Service.UpdateService.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel.Web;
using System.ServiceProcess;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.Service.UpdateService
{
    public partial class ServiceApi : Gallerel.Libraries.Service.ServiceApiBase, IUpdateServiceContract
    {
        /// <summary>
        /// Puts the given artifact into maintenance mode.
        /// </summary>
        /// <param name="artifact">The given Gallerel artifact containing server URL.</param>
        /// <returns><see cref="ApiCollection"/></returns>
        public ApiCollection EnterMaintenanceMode(Artifact artifact)
        {
            #region Trace

            #endregion

            // The try block covers the authentication check, the outbound call and
            // deserialization, so any failure from them reaches the caller as an exception
            // response instead of escaping the service operation.
            try
            {
                // Authentication is checked before the artifact is read, so an unauthenticated
                // caller gets 401 whether or not the body is valid.
                if (!IsAuthenticated())
                {
                    LogInformation("DiagnosticsDownloadGet Response_Unauthorized");
                    return Response_Unauthorized();
                }

                List<Error> errorList = new List<Error>();
                // A null artifact ends the call with 400 before a connection manager is built,
                // because the manager is constructed from the artifact.
                if (artifact == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'artifact'", Message = "The string parameter 'artifact' must be set" });
                    return Response_BadRequest();
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest();
                }

                // The connection manager targets the server the artifact describes, and default
                // credentials are switched on for its outgoing request.
                var theAPIConnectionManager = new ApiConnectionManager(artifact) { UseDefaultCredentials = true };

                ApiResponse response;

                // The comparison is exact and case-sensitive. Only an artifact named "WebAPI" uses
                // the full api/SystemParameters route, and any other name, including null, uses
                // the bare "MaintenanceMode" route. The body "true" is the requested new state.
                if (artifact.Name == "WebAPI")
                {
                    response = theAPIConnectionManager.PutAction("api/SystemParameters/MaintenanceMode", "true");
                }
                else
                {
                    response = theAPIConnectionManager.PutAction("MaintenanceMode", "true");
                }
                // The remote body is parsed as a collection document. A body that cannot be parsed
                // throws, and the exception ends in the catch block below.
                var apiResponse = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                // The returned flag is whatever the remote side reports, so a caller can receive
                // false even though "true" was sent.
                var result = apiResponse.ToObject<bool>();

                // The remote value is rewrapped in a fresh single-item collection, so the caller
                // gets this service's own response and ETag rather than the remote one.
                return Response_Ok_WithEtag(CreateCollection_SingleOk(result));
            }
            catch (Exception exception)
            {
                LogError("EnterMaintenanceMode Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Takes the given artifact out of maintenance mode.
        /// </summary>
        /// <param name="artifact">The given Gallerel artifact containing server URL.</param>
        /// <returns><see cref="ApiCollection"/></returns>
        public ApiCollection ExitMaintenanceMode(Artifact artifact)
        {
            #region Trace

            #endregion

            // This mirrors EnterMaintenanceMode step for step. The only difference is the "false"
            // body, so a change to the route choice or response handling usually belongs in both
            // methods.
            try
            {
                if (!IsAuthenticated())
                {
                    LogInformation("DiagnosticsDownloadGet Response_Unauthorized");
                    return Response_Unauthorized();
                }

                List<Error> errorList = new List<Error>();
                if (artifact == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'artifact'", Message = "The string parameter 'artifact' must be set" });
                    return Response_BadRequest();
                }

                if (errorList.Count > 0)
                {
                    // Validation failures come back as 400 carrying the collected error entries.
                    return Response_BadRequest(errors: errorList);
                }

                var theAPIConnectionManager = new ApiConnectionManager(artifact) { UseDefaultCredentials = true };

                ApiResponse response;

                // The same exact, case-sensitive "WebAPI" name test picks between the full route
                // and the bare route as when entering maintenance mode.
                if (artifact.Name == "WebAPI")
                {
                    response = theAPIConnectionManager.PutAction("api/SystemParameters/MaintenanceMode", "false");
                }
                else
                {
                    response = theAPIConnectionManager.PutAction("MaintenanceMode", "false");
                }
                
                var apiResponse = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                // As on entry, the flag is the remote answer and may differ from the "false" that
                // was sent.
                var result = apiResponse.ToObject<bool>();

                return Response_Ok_WithEtag(CreateCollection_SingleOk(result));
            }
            catch (Exception exception)
            {
                LogError("ExitMaintenanceMode Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Starts the windows service with the given name.
        /// </summary>
        /// <param name="service">The given service url to start.</param>
        /// <returns><see cref="ApiCollection"/></returns>
        public ApiCollection ServiceStart(WindowsService service)
        {
            // Unlike the maintenance-mode methods, the trace line runs inside the try, so even a
            // logging failure is turned into an exception response.
            try
            {
                #region Trace
                LogDebug("Start ServiceStart");
                #endregion

                if (!IsAuthenticated())
                {
                    LogInformation("ServiceStart Response_Unauthorized");
                    return Response_Unauthorized();
                }

                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    return Response_BadRequest();
                }

                // Server and ServiceName are both checked before returning, so a request missing
                // both gets two error entries in one 400. Whitespace-only values count as missing.
                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                if (string.IsNullOrWhiteSpace(service.ServiceName))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'ServiceName'", Message = "The string parameter 'ServiceName' must be set" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }

                ExecutedActionMessage executedActionMessage;
                // Without an Account, the helper runs under the identity the hosting process
                // already has.
                if (service.Account == null)
                {
                    executedActionMessage = ServiceHelper.Start(service);
                }
                else
                {
                    // Credentials are validated before any logon is attempted, so a malformed
                    // account yields 400 with the message IsValid produced rather than an
                    // exception from the impersonation call.
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // The using block undoes the impersonation when it exits, including when
                    // ServiceHelper.Start throws. That exception then reaches the outer catch
                    // after the identity is restored. NewCredentials is the logon type here;
                    // ServicePathAvailable is the only method in this class that uses Interactive
                    // instead.
                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.NewCredentials))
                    {
                        // Logs the identity the thread reports inside the scope, which shows in
                        // the logs whether impersonation changed the visible user.
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        executedActionMessage = ServiceHelper.Start(service);
                    }
                }
                // The whole ExecutedActionMessage, not just its text, is returned to the caller.
                LogDebug($"ServiceStart {executedActionMessage.Message}");
                return Response_Ok_WithEtag(CreateCollection_SingleOk(executedActionMessage));
            }
            catch (Exception exception)
            {
                LogError("ServiceStart Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Stops the windows service with the given name.
        /// </summary>
        /// <param name="service">The given service url to stop.</param>
        /// <returns><see cref="ApiCollection"/></returns>
        public ApiCollection ServiceStop(WindowsService service)
        {
            // The GUID is created before the try so the catch block can use it as well. Every log
            // line of one ServiceStop call, including the unauthorized and error lines, carries
            // the same prefix and can be correlated.
            var uniqueGuid = SequentialGuid.NewSequentialGuid();

            try
            {
                #region Trace
                // The null-conditional access is needed because this line runs before the null
                // check on service. A null body logs an empty name here and fails validation
                // below.
                LogDebug($"{uniqueGuid} Start ServiceStop for {service?.ServiceName}");
                #endregion

                if (!IsAuthenticated())
                {
                    LogInformation($@"{uniqueGuid} ServiceStop Response_Unauthorized");
                    return Response_Unauthorized();
                }

                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    return Response_BadRequest();
                }

                // Validation matches ServiceStart: Server and ServiceName are required, and all
                // missing fields are reported together.
                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                if (string.IsNullOrWhiteSpace(service.ServiceName))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'ServiceName'", Message = "The string parameter 'ServiceName' must be set" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }

                ExecutedActionMessage executedActionMessage;

                if (service.Account == null)
                {
                    executedActionMessage = ServiceHelper.Stop(service);
                }
                else
                {
                    // An invalid account is rejected before impersonation, exactly as in
                    // ServiceStart.
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // Stop runs under the supplied account for the duration of the using block
                    // only. The previous identity returns before the result is logged.
                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.NewCredentials))
                    {
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        executedActionMessage = ServiceHelper.Stop(service);
                    }
                }

                // The correlation GUID prefixes the helper's outcome message, tying it to the
                // start line logged above.
                LogDebug($"{uniqueGuid} ServiceStop {executedActionMessage.Message}");

                return Response_Ok_WithEtag(CreateCollection_SingleOk(executedActionMessage));
            }
            catch (Exception exception)
            {
                LogError($@"{uniqueGuid} ServiceStop Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Gets the status of the windows service with the given name.
        /// </summary>
        /// <param name="service">The given service url.</param>
        /// <returns><see cref="ApiCollection"/></returns>
        public ApiCollection ServiceStatus(WindowsService service)
        {
            #region Trace

            #endregion

            // Status has the same validation and identity handling as start and stop, but returns
            // the controller state instead of an action message.
            try
            {
                if (!IsAuthenticated())
                {
                    LogInformation("ServiceStatus Response_Unauthorized");
                    return Response_Unauthorized();
                }
                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    return Response_BadRequest();
                }

                // Server and ServiceName are required here too, and missing fields accumulate into
                // one 400.
                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                if (string.IsNullOrWhiteSpace(service.ServiceName))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'ServiceName'", Message = "The string parameter 'ServiceName' must be set" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }

                // ServiceControllerStatus is the System.ServiceProcess enum, with values such as
                // Running or Stopped. The enum value itself is placed in the response collection.
                ServiceControllerStatus serviceStatus;
                if (service.Account == null)
                {
                    serviceStatus = ServiceHelper.Status(service);
                }
                else
                {
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // The status query runs inside the impersonation scope, so the result reflects
                    // what the supplied account can see.
                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.NewCredentials))
                    {
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        serviceStatus = ServiceHelper.Status(service);
                    }
                }
                return Response_Ok_WithEtag(CreateCollection_SingleOk(serviceStatus));
            }
            catch (Exception exception)
            {
                LogError("ServiceStatus Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Checks if a windows service with the given name already exists
        /// </summary>
        /// <param name="service">The given service url.</param>
        /// <returns><see cref="ApiCollection"/> with a bool value.</returns>
        public ApiCollection ServiceExists(WindowsService service)
        {
            // Exists uses the same authentication, validation and account handling as the other
            // service operations.
            try
            {
                #region Trace
                LogDebug("Start ServiceExists");
                #endregion

                if (!IsAuthenticated())
                {
                    LogInformation("ServiceExists Response_Unauthorized");
                    return Response_Unauthorized();
                }

                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    return Response_BadRequest();
                }

                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                if (string.IsNullOrWhiteSpace(service.ServiceName))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'ServiceName'", Message = "The string parameter 'ServiceName' must be set" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }

                // The helper's bool is the answer. An unknown service is a normal false result,
                // not an error response.
                bool result;
                if (service.Account == null)
                {
                    result = ServiceHelper.Exists(service);
                }
                else
                {
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.NewCredentials))
                    {
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        result = ServiceHelper.Exists(service);
                    }
                }
                // Both branches return the same shape with the bool as payload. The split only
                // gives each outcome its own log line.
                if (result)
                {
                    LogDebug("ServiceExists Response_Ok_WithEtag true");
                    return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
                }
                else
                {
                    LogDebug("ServiceExists Response_Ok_WithEtag false");
                    return Response_Ok_WithEtag(CreateCollection_SingleOk(false));
                }
            }
            catch (Exception exception)
            {
                LogError("ServiceExists Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Checks if the service path of Windows Service exists
        /// </summary>
        /// <param name="service">The given service url.</param>
        /// <returns><see cref="ApiCollection"/>.</returns>
        public ApiCollection ServicePathAvailable(WindowsService service)
        {
            // Checks path reachability instead of a service, so Path rather than ServiceName is
            // required below.
            try
            {
                #region Trace
                LogDebug("Start ServerPathAvailable");
                #endregion

                if (!IsAuthenticated())
                {
                    LogInformation("ServerPathAvailable Response_Unauthorized");
                    return Response_Unauthorized();
                }
                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    return Response_BadRequest();
                }

                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                // Path is mandatory because IsServicePathAvailable calls Path.GetPathRoot on it,
                // and a missing path would leave nothing to check.
                if (string.IsNullOrWhiteSpace(service.Path))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Path'", Message = "The string parameter 'Path' must be set" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }

                ApiCollection response;
                if (service.Account == null)
                {
                    response = IsServicePathAvailable(service);
                }
                else
                {
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // The Interactive logon type is used here, unlike the other operations. The
                    // directory checks in IsServicePathAvailable run under the token this scope
                    // provides.
                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.Interactive))
                    {
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        response = IsServicePathAvailable(service);
                    }
                }
                // The worker's response is returned as-is, so it may be a 404 as well as the
                // positive result.
                return response;
            }
            catch (Exception exception)
            {
                LogError("ServerPathAvailable Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Tests whether the root of service.Path is reachable from this machine, not whether the
        /// full directory exists. A remote drive-letter path is first turned into a network path. A
        /// reachable root returns true, and an unreachable one returns 404 rather than false.
        /// </summary>
        private ApiCollection IsServicePathAvailable(WindowsService service)
        {
            // The server name decides whether the path is checked as a local drive or through a
            // network path.
            var isServicePath = ServiceHelper.IsServerLocalhost(service.Server);
            if (isServicePath)
            {
                // Only the root is tested. For Path "D:\Services\App" the check is
                // Directory.Exists("D:\"), which passes when drive D exists even if the Services
                // folder does not.
                if (!Directory.Exists(Path.GetPathRoot(service.Path)))
                {
                    LogError($@"ServerPathAvailable The root path  '{Path.GetPathRoot(service.Path)}' is not available!");
                    return Response_NotFound("404", "Path is not available", $"The root '{Path.GetPathRoot(service.Path)}' of path '{service.Path}' is not available");
                }
            }
            else
            {
                // For a remote server, a path containing a colon is treated as a drive-letter path
                // and replaced with a network form built from the server and the path root. A path
                // without a colon, such as a UNC path, is kept as given.
                if (service.Path.Contains(':'))
                {
                    // This overwrites service.Path on the caller's object with the converted root
                    // only. Any later use of the same WindowsService instance sees the converted
                    // value, and the subfolders are no longer included.
                    service.Path = StringHelper.ConvertToNetworkPath(service.Server, Path.GetPathRoot(service.Path));
                }

                // The root of the converted path is checked. For a UNC-style result,
                // Path.GetPathRoot yields the server and share part.
                if (!Directory.Exists(Path.GetPathRoot(service.Path)))
                {
                    LogError($@"ServerPathAvailable The network root path  '{Path.GetPathRoot(service.Path)}' is not available!");
                    return Response_NotFound("404", "Path is not available", $"The root '{Path.GetPathRoot(service.Path)}' of path '{service.Path}' is not available");
                }
            }
            // Reached only when the root is reachable, so this positive result is the sole success
            // outcome of the worker.
            LogDebug("ServerPathAvailable Response_Ok_WithEtag true");
            return Response_Ok_WithEtag(CreateCollection_SingleOk(true));
        }

        /// <summary>
        /// Install the Windows Service from DTO.
        /// </summary>
        /// <param name="service"><see cref="Gallerel.Libraries.Models.Update.Types.WindowsService"/>.</param>
        /// <returns><see cref="ApiCollection"/>.</returns>
        public ApiCollection ServiceInstall(WindowsService service)
        {
            // Install validates and chooses an identity; the install itself is done by
            // InstallWindowsService.
            try
            {
                #region Trace
                LogDebug("Start ServiceInstall");
                #endregion

                if (!IsAuthenticated())
                {
                    LogInformation("ServiceInstall Response_Unauthorized");
                    return Response_Unauthorized();
                }
                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    return Response_BadRequest();
                }

                // Install requires Server and Path but not ServiceName. Missing fields are
                // reported together in one 400.
                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                if (string.IsNullOrWhiteSpace(service.Path))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Path'", Message = "The string parameter 'Path' must be set" });
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }

                if (errorList.Count > 0)
                {
                    return Response_BadRequest();
                }

                ApiCollection response;
                if (service.Account == null)
                {
                    response = InstallWindowsService(service);
                }
                else
                {
                    // The account is validated before impersonation, so bad credentials give 400
                    // without attempting a logon.
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // The whole install runs inside the impersonation scope, and the identity is
                    // restored even if the install throws.
                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.NewCredentials))
                    {
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        response = InstallWindowsService(service);
                    }
                }
                // The worker's ApiCollection is passed through unchanged, so its status code and
                // payload reach the caller directly.
                return response;
            }
            catch (Exception exception)
            {
                LogError("ServiceInstall Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Installs or Updates the Windows Service Windows Service from DTO.
        /// </summary>
        /// <param name="service">The Windows Service.</param>
        /// <returns><see cref="ApiCollection"/>.</returns>
        public ApiCollection ServiceUpdate(WindowsService service)
        {
            // This overload serves the public contract and forwards with no zip path.
            return ServiceUpdate(service, null);
        }

        /// <summary>
        /// When zipPath is set, it is passed unchanged to UpdateWindowsService.
        /// RestoreServiceBackup is the caller in this class that supplies one.
        /// </summary>
        public ApiCollection ServiceUpdate(WindowsService service, string zipPath = null)
        {
            try
            {
                #region Trace
                LogDebug("Start ServiceUpdate");
                #endregion

                if (!IsAuthenticated())
                {
                    LogInformation("ServiceUpdate Response_Unauthorized");
                    return Response_Unauthorized();
                }
                List<Error> errorList = new List<Error>();
                if (service == null)
                {
                    errorList.Add(new Error() { Title = "Missing parameter 'service'", Message = "The string parameter 'service' must be set" });
                    // A null service returns 400 carrying the single error entry built just above.
                    return Response_BadRequest(errors: errorList);
                }

                // Server and Path are required as for install, and both gaps are reported in one
                // response.
                if (string.IsNullOrWhiteSpace(service.Server))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Server'", Message = "The string parameter 'Server' must be set" });
                }

                if (string.IsNullOrWhiteSpace(service.Path))
                {
                    errorList.Add(new Error() { Title = "Missing service parameter 'Path'", Message = "The string parameter 'Path' must be set" });
                }
                if (errorList.Count > 0)
                {
                    return Response_BadRequest(errors: errorList);
                }
                ApiCollection response;
                if (service.Account == null)
                {
                    response = UpdateWindowsService(service, zipPath);
                }
                else
                {
                    if (!service.Account.IsValid(out var errorMessage))
                    {
                        return Response_BadRequest("400", "Account is not valid", $"The Account is not valid error: '{errorMessage}'");
                    }

                    // The update runs under the supplied account, and the zip path travels into
                    // the scope with it.
                    using (Impersonation.WithAccountv2(service.Account.Name, service.Account.Password, Impersonation.LogonTypes.NewCredentials))
                    {
                        LogDebug($@"Run with impersonation as user: {WindowsIdentity.GetCurrent().Name}");

                        response = UpdateWindowsService(service, zipPath);
                    }
                }
                return response;
            }
            catch (Exception exception)
            {
                LogError("ServiceUpdate Response_Exception", exception);
                return Response_Exception(exception);
            }
        }

        /// <summary>
        /// Item1 is compared to "backup", Item2 is the file name, and Item3 is the service to
        /// update. A valid file makes IsFileValid produce the zip path, and the update then reuses
        /// ServiceUpdate, which performs its own authentication and validation.
        /// </summary>
        public ApiCollection RestoreServiceBackup(Tuple<string, string, WindowsService> filePathNameService)
        {
            // The comparison is ordinal and case-sensitive, so "Backup" fails. The null check
            // comes first, so a null tuple never reaches the property reads. Short-circuit
            // evaluation means IsFileValid runs only when the tuple is non-null and Item1 matches.
            if (filePathNameService != null && string.Equals(filePathNameService.Item1, "backup") &&
                IsFileValid(filePathNameService.Item1, filePathNameService.Item2, out var zipPath))
            {
                // Exceptions raised while updating from the backup are also converted into an
                // exception response here.
                try
                {
                    return ServiceUpdate(filePathNameService.Item3, zipPath);
                }
                catch (Exception exception)
                {
                    return Response_Exception(exception);
                }
            }
            // A null tuple, a wrong Item1 and an invalid or missing file all produce this same
            // 400, so the caller cannot tell which condition failed.
            return Response_BadRequest("400", "Bad Request", "Incorrect file path or invalid file name specified, or the file doesn't exist");
        }
    }
}
