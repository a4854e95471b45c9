/*
 * Holds fixed names for files, folders, databases, deployment packages, archives and service
 * endpoints, grouped by component, with an Old-prefixed set kept beside the current names, and
 * declares the UploadStatus enum. All members are const, so the compiler copies each value into
 * every assembly that references it, and those callers must be rebuilt to see a changed value.
 */
namespace Gallerel.UpdateClient.Models
{
    public static class UpdaterConstants
    {
        /// <summary>
        /// Old-prefixed names pair with current ones below, such as OldLogDacPac with LogDacPac and
        /// OldLoggingServiceFolder with LoggingServiceFolder. The old logging and monitoring
        /// services have folder and executable names here but no zip or endpoint entries.
        /// </summary>
        public const string OldAppConfigurationFile = "app.im.json";
        public const string OldLoggingServiceFolder = "IM Logging Service";
        public const string OldLoggingServiceExecutable = "IM.Service.LoggingServiceHost.exe";
        public const string OldLoggingServiceExecutableConfig = "IM.Service.LoggingServiceHost.exe.config";
        public const string OldMonitoringServiceFolder = "IM Monitoring Service";
        public const string OldMonitoringServiceExecutable = "IM.Service.MonitoringServiceHost.exe";
        public const string OldMonitoringServiceExecutableConfig = "IM.Service.MonitoringServiceHost.exe.config";
        public const string OldConfigurationDatabase = "IMConfig";
        public const string OldLogDatabase = "IMLog";
        public const string OldConfigurationDacPac = "ConfigDatabase.dacpac";
        public const string OldLogDacPac = "LogDatabase.dacpac";

        public const string AppConfigurationFile = "settings.json";
        public const string ConfigurationDatabase = "Config Database";
        public const string LogDatabase = "Log Database";
        public const string ConfigurationDacPac = "Gallerel.ConfigDatabase.dacpac";
        public const string ConfigurationDacPacAzure = "Gallerel.ConfigDatabase.dacpac";
        public const string LogDacPac = "Gallerel.LogDatabase.dacpac";
        public const string LogFullDacPac = "Gallerel.LogDatabase.Full.dacpac";

        /// <summary>
        /// Each of the two services has a zip, an install folder, an executable with its
        /// .exe.config, an endpoint name and an endpoint format.
        /// </summary>
        public const string LoggingServiceZip = "loggingservice.zip";
        public const string LoggingServiceFolder = "Logging Service";
        public const string LoggingServiceExecutable = "Gallerel.Service.LoggingServiceHost.exe";
        public const string LoggingServiceExecutableConfig = "Gallerel.Service.LoggingServiceHost.exe.config";
        public const string LoggingServiceEndPointName = "LoggingServiceEndPoint";
        public const string LoggingServiceEndPoint = "http://{0}:8000/Gallerel/{1}/Service/Logging/";
        public const string LoggingServiceArtifactName = "LoggingService";

        public const string MonitoringServiceZip = "monitoringservice.zip";
        public const string MonitoringServiceFolder = "Monitoring Service";
        public const string MonitoringServiceExecutable = "Gallerel.Service.MonitoringServiceHost.exe";
        public const string MonitoringServiceExecutableConfig = "Gallerel.Service.MonitoringServiceHost.exe.config";
        public const string MonitoringServiceEndPointName = "MonitoringServiceEndPoint";
        public const string MonitoringServiceEndPoint = "http://{0}:8000/Gallerel/{1}/Service/Monitoring/";
        public const string MonitoringServiceArtifactName = "MonitoringService";

        public const string LogApiApplicationName = "LogAPI";
        public const string LogApiZip = "logapi.zip";
        public const string LogApiFolder = "LogAPI";
        /// <summary>
        /// All three web applications use the same config file name, so only their folders tell
        /// their config files apart.
        /// </summary>
        public const string LogApiWebConfig = "web.config";
        public const string LogApiArtifactName = "LogAPI";

        public const string WebClientApplicationName = "WebClient";
        public const string WebClientZip = "webclient.zip";
        public const string WebClientFolder = "WebClient";
        public const string WebClientWebConfig = "web.config";
        public const string WebClientArtifactName = "WebClient";

        public const string WebApiApplicationName = "WebAPI";
        public const string WebApiZip = "webapi.zip";
        public const string WebApiFolder = "WebAPI";
        public const string WebApiWebConfig = "web.config";
        public const string WebApiArtifactName = "WebAPI";

        public const string PluginsFolder = "plugins";
    }

    /// <summary>
    /// NotStarted is the first member and so has the value 0, which an uninitialized field of this
    /// type holds.
    /// </summary>
    public enum UploadStatus
    {
        NotStarted,
        Success,
        Failed
    }
}
