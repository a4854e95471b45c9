/*
 * UpdateAll runs on a thread pool task. It loads the installation, builds the ordered list of
 * parts and, for each part, sets the version, the backup name and the typed passwords. It then
 * uploads the part's package and posts the part's update operation. A failed part is recorded and
 * the next part is still tried. LastVersion is saved only when every part succeeds; otherwise one
 * UpdateException carries all the errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.AppSettings;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Models.Update.Types.Abstract;
using Gallerel.Libraries.Models.Update.Upload;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.UpdateClient.Exceptions;
using Gallerel.UpdateClient.Models;
using Gallerel.UpdateClient.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.UpdateClient.Helpers
{
    /// <summary>
    /// Updates every part of one installation to a version from the versions folder: each part's package is sent to
    /// the update service at the part's address, which then updates the part (configuration database, the two
    /// Windows services, the three web applications, in that order).
    /// </summary>
    public class UpdateHelper
    {
        /// <summary>
        /// The update services' X-ApiKey, from the settings (appSettings UpdateServiceKey); read once, before anything
        /// loads System.Web, after which Mono reads the program's appSettings no more.
        /// </summary>
        internal static readonly string UpdateServiceKey = System.Configuration.ConfigurationManager.AppSettings["UpdateServiceKey"];

        private readonly Log4NetLogger _log;

        public UpdateHelper(ref IServiceSettings settings)
        {
            _log = new Log4NetLogger(ref settings);
        }

        /// <summary>
        /// The version is not used, so every version gets the same dacpac name; the same holds for
        /// the log dacpac below.
        /// </summary>
        public static string ConfigDacPacFileNameFromVersion(Version version) => UpdaterConstants.ConfigurationDacPac;

        public static string LogDacPacFileNameFromVersion(Version version) => UpdaterConstants.LogDacPac;

        /// <summary>
        /// data holds the passwords the user typed for the parts' accounts, by account name. Progress goes from 0 to
        /// 100 part by part; the failed parts come back together in an UpdateException's Items.
        /// </summary>
        public Task UpdateAll(List<Account> data, string customerName, string environmentName, Database database, string version, CancellationToken token, IProgress<ProgressData> progress)
        {
            // When the token is cancelled before the task starts, the body never runs; once it is
            // running, cancellation is checked only between parts, so a part already under way
            // finishes.
            return Task.Run(() =>
            {
                var appJsonHelper = new AppJsonHelper(DataFolder.Root);
                // Thrown inside the task, so it faults the returned Task rather than escaping
                // UpdateAll itself.
                var installation = appJsonHelper.GetInstallation(customerName, environmentName)
                    ?? throw new UpdateException($"There is no installation '{environmentName}' for the customer '{customerName}'");
                // For example, version 5.2.0 reads its packages from versions/5.2.0 in the data
                // folder.
                var packages = Path.Combine(DataFolder.GetPath("versions"), version);
                if (!Directory.Exists(packages))
                    throw new UpdateException($"The version {version} is not in the versions folder");

                var parts = new List<(string Name, string Address, BaseType Part, string Operation)>();
                // A database passed in takes the place of the installation's, but the service
                // address still comes from the installation's DatabaseInstallation.
                var db = database ?? installation.DatabaseInstallation?.Database;
                if (db != null)
                {
                    // The folder name must parse as a System.Version, for example 5.2.0; a name
                    // such as 5.2-beta throws here or at the later parse and faults the task.
                    db.Filename = ConfigDacPacFileNameFromVersion(Version.Parse(version));
                    parts.Add((UpdaterConstants.ConfigurationDatabase, installation.DatabaseInstallation.ServiceAddress, db, "DatabaseUpdate"));
                }

                // The order of the calls is the update order. A part missing from the installation
                // is simply left out.
                AddService(parts, UpdaterConstants.LoggingServiceArtifactName, installation.LoggingServiceInstallation, UpdaterConstants.LoggingServiceZip, UpdaterConstants.LoggingServiceFolder, UpdaterConstants.LoggingServiceExecutableConfig);
                AddService(parts, UpdaterConstants.MonitoringServiceArtifactName, installation.MonitoringServiceInstallation, UpdaterConstants.MonitoringServiceZip, UpdaterConstants.MonitoringServiceFolder, UpdaterConstants.MonitoringServiceExecutableConfig);
                AddWebApplication(parts, UpdaterConstants.WebApiArtifactName, installation.WebApiInstallation, UpdaterConstants.WebApiZip, UpdaterConstants.WebApiFolder, UpdaterConstants.WebApiWebConfig);
                AddWebApplication(parts, UpdaterConstants.WebClientArtifactName, installation.WebClientInstallation, UpdaterConstants.WebClientZip, UpdaterConstants.WebClientFolder, UpdaterConstants.WebClientWebConfig);
                AddWebApplication(parts, UpdaterConstants.LogApiArtifactName, installation.LogApiInstallation, UpdaterConstants.LogApiZip, UpdaterConstants.LogApiFolder, UpdaterConstants.LogApiWebConfig);

                var errors = new List<Item>();
                for (var i = 0; i < parts.Count; i++)
                {
                    token.ThrowIfCancellationRequested();
                    var (name, address, part, operation) = parts[i];
                    // Reports the percent before each part; with six parts, integer division gives
                    // 0, 16, 33, 50, 66 and 83, and 100 comes only after all parts succeed.
                    progress.Report(new ProgressData { Percent = i * 100 / parts.Count, CurrentPart = name });
                    part.Version = Version.Parse(version);
                    part.BackupFileUniqueName = customerName + "-" + environmentName;
                    SetPassword(part.Account, data);
                    // Windows services and web applications also need the passwords of their
                    // service or pool accounts.
                    if (part is WindowsService service)
                        SetPassword(service.ServiceAccount, data);
                    if (part is WebApplication application)
                        SetPassword(application.ApplicationPool?.Account, data);

                    // part.Filename was set when the part was added, so the package path is the
                    // version folder plus that name.
                    var error = UpdatePart(address, part, operation, Path.Combine(packages, part.Filename));
                    // A failure is recorded under the part's name, and the loop goes on with the
                    // next part.
                    if (error != null)
                        errors.Add(new Item { Data = new Error { Title = name, Code = error.Code, Message = error.Message } });
                }

                // Thrown only after every part has been tried, and before LastVersion is saved.
                if (errors.Count > 0)
                    throw new UpdateException("There is a problem updating one or more parts") { Items = errors };

                // Reached only when no part failed; the installation is written back with the new
                // version.
                installation.LastVersion = version;
                appJsonHelper.UpdateInstallation(installation, customerName);
                appJsonHelper.Save();
                progress.Report(new ProgressData { Percent = 100, CurrentPart = "" });
            }, token);
        }

        private static void AddService(List<(string, string, BaseType, string)> parts, string name, WindowsServiceInstallation installation, string zip, string folder, string config)
        {
            if (installation?.WindowsService == null)
                return;
            var service = installation.WindowsService;
            service.Filename = zip;
            service.Folder = folder;
            // An existing AppConfig keeps its own Filename; only a missing one gets the default
            // config file name.
            service.AppConfig = service.AppConfig ?? new AppConfig { Filename = config };
            parts.Add((name, installation.ServiceAddress, service, "ServiceUpdate"));
        }

        private static void AddWebApplication(List<(string, string, BaseType, string)> parts, string name, WebApplicationInstallation installation, string zip, string folder, string config)
        {
            if (installation?.WebApplication == null)
                return;
            var application = installation.WebApplication;
            application.Filename = zip;
            application.Folder = folder;
            application.WebConfig = application.WebConfig ?? new AppConfig { Filename = config };
            parts.Add((name, installation.ServiceAddress, application, "WebApplicationUpdate"));
        }

        private static void SetPassword(Account account, List<Account> data)
        {
            // Matches by account name, ignoring case; with a null account or no match, the
            // password stays as it was.
            var typed = account == null ? null : data?.FirstOrDefault(a => string.Equals(a.Name, account.Name, StringComparison.OrdinalIgnoreCase));
            if (typed != null)
                account.Password = typed.Password;
        }

        /// <summary>
        /// Uploads the package (a dacpac goes to DatabaseUpload), then asks for the update; null when both succeed.
        /// </summary>
        private Error UpdatePart(string address, BaseType part, string operation, string packagePath)
        {
            // A missing package is reported as a 404 error without contacting the update service.
            if (!File.Exists(packagePath))
                return new Error { Code = "404", Message = $"The package '{Path.GetFileName(packagePath)}' is not in the version's folder" };

            // One requester, with Timeout set to 600, serves both the upload and the update call.
            var requester = new ApiConnectionManager(address, UpdateServiceKey) { Timeout = 600 };
            // The whole package is read into memory and grows by about a third as base64.
            var file = Convert.ToBase64String(File.ReadAllBytes(packagePath));
            var upload = part is Database
                ? requester.PostAction("DatabaseUpload", new DacPacFile { Version = part.Version, Filename = part.Filename, File = file })
                : requester.PostAction("Upload", new ZipFile { Version = part.Version, Filename = part.Filename, File = file });
            // When the upload fails, the update operation is never called.
            var error = ErrorOf(upload);
            if (error != null)
                return error;
            _log.LogDebug($"Uploaded '{part.Filename}' to {address}");
            // The part object itself is the body of the update operation.
            return ErrorOf(requester.PostAction(operation, part));
        }

        private static Error ErrorOf(ApiResponse response)
        {
            // An empty body, or one without a Collection, becomes an error built from the status
            // code, for example code 0 when no answer came; otherwise the Collection's Error is
            // returned, which is null on success.
            var apiCollection = string.IsNullOrEmpty(response.Body) ? null : JsonConvert.DeserializeObject<ApiCollection>(response.Body);
            if (apiCollection?.Collection == null)
                return new Error { Code = ((int)response.StatusCode).ToString(), Message = response.Exception?.Message ?? "The update service did not answer" };
            return apiCollection.Collection.Error;
        }
    }
}
