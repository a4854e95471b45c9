/*
 * Declares the update service's web contract: each operation answers with an ApiCollection and is
 * reached at a literal route that repeats its method name. The POST operations take exactly one
 * parameter, bound from the request body, so an operation that needs several values receives them
 * packed into one Tuple. The three WebGet operations take no body, and only the download reads
 * arguments from the query string. The routes are fixed strings, so renaming a method leaves its
 * URL unchanged, and editing a UriTemplate changes the URL clients must call.
 */
using System;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Models.Update.Upload;
using System.ServiceModel;
using System.ServiceModel.Web;
using Database = Gallerel.Libraries.Models.Update.Types.Database;

namespace Gallerel.Service.UpdateService.Contracts
{
    /// <summary>
    /// The update service's operations, each at its own name: POST with the JSON body as the one parameter, GET for
    /// the upload folder's listing, download and clean-up (the routes the update client calls).
    /// </summary>
    [ServiceContract]
    public interface IUpdateServiceContract : IBaseContract
    {
        /// <summary>
        /// OperationContract exposes the method through WCF, and WebInvoke fixes POST and the
        /// literal route AdministratorsGetAll, which clients keep calling whatever the method is
        /// later named.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AdministratorsGetAll")]
        ApiCollection AdministratorsGetAll(Database database);

        /// <summary>
        /// The whole body is one User; it is a different type from the AdministratorsSetAll body,
        /// so the two routes cannot take the same payload.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AdministratorsSet")]
        ApiCollection AdministratorsSet(User user);

        /// <summary>
        /// The body is bound straight to InstallConfigureAdminSource; in the default bare body
        /// style the parameter name inputData plays no part in binding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "AdministratorsSetAll")]
        ApiCollection AdministratorsSetAll(InstallConfigureAdminSource inputData);

        /// <summary>
        /// The Artifact body type is shared with DiagnosticsDownloadGet and both maintenance-mode
        /// routes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ArtifactInformationGet")]
        ApiCollection ArtifactInformationGet(Artifact artifact);

        /// <summary>
        /// From here the Database routes all take the same Database body, so one serialized object
        /// fits any of them and the route alone picks the operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseAllInformations")]
        ApiCollection DatabaseAllInformations(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseCheckRequirements")]
        ApiCollection DatabaseCheckRequirements(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseCreate")]
        ApiCollection DatabaseCreate(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseDefaultDataPath")]
        ApiCollection DatabaseDefaultDataPath(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseDefaultLogPath")]
        ApiCollection DatabaseDefaultLogPath(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseDefaultPathExists")]
        ApiCollection DatabaseDefaultPathExists(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseExists")]
        ApiCollection DatabaseExists(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseServerVersion")]
        ApiCollection DatabaseServerVersion(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseSetLinkedServers")]
        ApiCollection DatabaseSetLinkedServers(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseTestConnection")]
        ApiCollection DatabaseTestConnection(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseUpdate")]
        ApiCollection DatabaseUpdate(Database database);

        /// <summary>
        /// Unlike the neighbouring Database routes, this body is a DacPacFile.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DatabaseUpload")]
        ApiCollection DatabaseUpload(DacPacFile dacPacFile);

        /// <summary>
        /// A plain GET with no parameters: the route alone triggers the call, with no body or query
        /// values.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "DeleteAllUploadedFiles")]
        ApiCollection DeleteAllUploadedFiles();

        /// <summary>
        /// Two strings travel as one Tuple because a bare POST binds the body to a single
        /// parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DeleteUploadedFile")]
        ApiCollection DeleteUploadedFile(Tuple<string, string> filePathName);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "DiagnosticsDownloadGet")]
        ApiCollection DiagnosticsDownloadGet(Artifact artifact);

        /// <summary>
        /// EnterMaintenanceMode and ExitMaintenanceMode take the same Artifact type, so a client
        /// can send the same body to both.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "EnterMaintenanceMode")]
        ApiCollection EnterMaintenanceMode(Artifact artifact);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ExitMaintenanceMode")]
        ApiCollection ExitMaintenanceMode(Artifact artifact);

        /// <summary>
        /// A bare string body, so a JSON client sends a quoted JSON string rather than an object.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "FindSqlPackage")]
        ApiCollection FindSqlPackage(string server);

        /// <summary>
        /// The connection string travels in the request body as that single string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetInstalledAgents")]
        ApiCollection GetInstalledAgents(string connectionString);

        /// <summary>
        /// A GET with no parameters, like DeleteAllUploadedFiles.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "GetUploadedFiles")]
        ApiCollection GetUploadedFiles();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "IISTestConnection")]
        ApiCollection IISTestConnection(WebApplication application);

        /// <summary>
        /// The parameter is named like its type, LogAgentSource; C# allows this, and in a bare body
        /// the name does not affect binding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LogAgentSourceGet")]
        ApiCollection LogAgentSourceGet(LogAgentSource LogAgentSource);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LogAgentSourceSet")]
        ApiCollection LogAgentSourceSet(LogAgentSource LogAgentSource);

        /// <summary>
        /// All log agent sources are asked for with a Database body, not a LogAgentSource.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LogAgentSourcesGetAll")]
        ApiCollection LogAgentSourcesGetAll(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "QuickAddAgent")]
        ApiCollection QuickAddAgent(QuickAddAgentSource agentSource);

        /// <summary>
        /// Three values in one Tuple body; the third item is a WindowsService, the same type the
        /// Service routes take.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "RestoreServiceBackup")]
        ApiCollection RestoreServiceBackup(Tuple<string, string, WindowsService> filePathNameService);

        /// <summary>
        /// Same shape as RestoreServiceBackup, with a WebApplication as the third item.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "RestoreWebAppBackup")]
        ApiCollection RestoreWebAppBackup(Tuple<string, string, WebApplication> filePathNameWebApp);

        /// <summary>
        /// ServerPath and SqlServerPath take the same ServerPath body; only the route tells them
        /// apart.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServerPath")]
        ApiCollection ServerPath(ServerPath serverPath);

        /// <summary>
        /// From ServiceExists to ServiceUpdate every route takes a WindowsService body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceExists")]
        ApiCollection ServiceExists(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceInstall")]
        ApiCollection ServiceInstall(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServicePathAvailable")]
        ApiCollection ServicePathAvailable(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceServerConnection")]
        ApiCollection ServiceServerConnection(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceStart")]
        ApiCollection ServiceStart(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceStatus")]
        ApiCollection ServiceStatus(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceStop")]
        ApiCollection ServiceStop(WindowsService service);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "ServiceUpdate")]
        ApiCollection ServiceUpdate(WindowsService service);

        /// <summary>
        /// SetReadOnly and UnsetReadOnly take the same Database body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SetReadOnly")]
        ApiCollection SetReadOnly(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SqlServerPath")]
        ApiCollection SqlServerPath(ServerPath serverPath);

        /// <summary>
        /// The SystemParameter routes take one SystemParameter, except SystemParametersGetAll,
        /// which takes a Database.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SystemParametersGet")]
        ApiCollection SystemParametersGet(SystemParameter systemParameter);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SystemParametersGetAll")]
        ApiCollection SystemParametersGetAll(Database database);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SystemParametersGetInfo")]
        ApiCollection SystemParametersGetInfo(SystemParameter systemParameter);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SystemParametersSet")]
        ApiCollection SystemParametersSet(SystemParameter systemParameter);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "TestAccount")]
        ApiCollection TestAccount(Account account);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "UnsetReadOnly")]
        ApiCollection UnsetReadOnly(Database database);

        /// <summary>
        /// ZipFile here resolves to a type from the imported Gallerel namespaces, since
        /// System.IO.Compression is not imported in this file.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Upload")]
        ApiCollection Upload(ZipFile zipFile);

        /// <summary>
        /// path and fileName are bound from the query string by the {path} and {fileName} names,
        /// which must match the parameter names; a missing query value binds as null.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "UploadedFileDownload?path={path}&fileName={fileName}")]
        ApiCollection UploadedFileDownload(string path, string fileName);

        /// <summary>
        /// From here every route takes a WebApplication body; the parameter names application and
        /// webApp do not affect binding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationGetUrl")]
        ApiCollection WebApplicationGetUrl(WebApplication application);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationInstall")]
        ApiCollection WebApplicationInstall(WebApplication application);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationSearchApplicationPool")]
        ApiCollection WebApplicationSearchApplicationPool(WebApplication application);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationSearchSite")]
        ApiCollection WebApplicationSearchSite(WebApplication application);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationSearchVirtualPath")]
        ApiCollection WebApplicationSearchVirtualPath(WebApplication application);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationStart")]
        ApiCollection WebApplicationStart(WebApplication webApp);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationStop")]
        ApiCollection WebApplicationStop(WebApplication webApp);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "WebApplicationUpdate")]
        ApiCollection WebApplicationUpdate(WebApplication application);
    }
}
