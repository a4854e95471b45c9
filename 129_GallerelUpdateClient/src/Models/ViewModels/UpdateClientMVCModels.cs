/*
 * View models for the update client's pages: log database management, log agent sources, license
 * update, install configuration and the index. Most are plain property bags, and two carry logic.
 * ManageLogDatabasesViewModel derives the admin log-databases address from WebClientUrl.
 * TypeVersionExtensions.GetVersion finds a named entry in a list and parses its version text.
 */
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Gallerel.Config;
using System.Collections.Generic;

namespace Gallerel.UpdateClient.Models.ViewModels
{
    using System.Linq;
    using Gallerel.Libraries.Common.Generic;

    public class ManageLogDatabasesViewModel
    {
        public string Environment { get; set; }
        public string CustomerName { get; set; }
        public string SqlPackagePath { get; set; }
        public string DacpacPath { get; set; }
        public string RecoveryMode { get; set; }
        public string AvailableVersionsJson { get; set; }
        public string WebClientUrl { get; set; } // {instance-WebClient}
        /// <summary>
        /// Appends the path with no separator, so WebClientUrl must end with a slash: "x/" gives
        /// "x/Admin/LogDatabases".
        /// </summary>
        public string WebClientLogDatabaseUrl =>
            $"{WebClientUrl}Admin/LogDatabases"; // Final Url to WebClient

        /// <summary>
        /// The setter is internal, so only code in this assembly can assign the value.
        /// </summary>
        public string StringJsonDatabaseInstallation { get; internal set; }
    }

    public class UpdateLogAgentSourcesViewModel
    {
        public string CustomerName { get; set; }
        public string Environment { get; set; }
        public List<LogAgentSource> LogAgentSources { get; set; }
    }

    public class UpdateLogAgentSourceViewModel
    {
        public ApiMessage ApiMessage { get; set; }
        public ApiState ApiState { get; set; }

        public string CustomerName { get; set; }
        public string Environment { get; set; }
        public bool IsBizTalkActivated { get; set; }
        public LogAgentSource LogAgentSource { get; set; }
    }

    public class UpdateLicenseViewModel
    {
        public string ProductKeyValue { get; set; }
        public string CustomerNameValue { get; set; }
        public bool LicenseIsValid { get; set; }
        public string LicenseType { get; set; }
        public string Environment { get; set; }
        public string CustomerName { get; set; }

        public ApiMessage ApiMessage { get; set; }
        public ApiState ApiState { get; set; }
    }

    public class InstallConfigureViewModel
    {
        public string CustomerName { get; set; }
        public string Environment { get; set; }
        public string Self { get; set; }
        public int DaysToKeepMessageEventsDefault { get; set; }
        public int DaysToKeepMessageDataDefault { get; set; }
        public int DaysToKeepMessageContextDefault { get; set; }
        public int DaysToKeepMonitorEvents { get; set; }
        public string LoggingServiceAccountName { get; set; }
        public string ServiceAddress { get; set; }
        public string LoggingServiceAccountPassword { get; set; }
        public int SizeToSplitDatabaseOn { get; set; }
        public int DaysToSplitDatabaseOn { get; set; }
        public bool UseActiveDirectoryGroups { get; set; }
        public List<InstallConfigureMiniUser> Administrators { get; set; }
    }

    /// <summary>
    /// A name paired with its version as text, parsed on demand by GetVersion.
    /// </summary>
    public class TypeVersion
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }

    public static class TypeVersionExtensions
    {
        /// <summary>
        /// Matches names with the Compare extension and takes the first match. Because Select is
        /// deferred, only that entry's Version is parsed, so "2.2" yields Version 2.2. With no
        /// match, First throws InvalidOperationException, and malformed text makes Version.Parse
        /// throw.
        /// </summary>
        public static System.Version GetVersion(this List<TypeVersion> list, string name)
        {
            return list.Where(tv => tv.Name.Compare(name)).Select(tv => System.Version.Parse(tv.Version)).First();
        }
    }

    public class UpdateIndexViewModel
    {
        public System.Version HighestVersionAvailable { get; set; }
        public List<Gallerel.UpdateClient.Models.Settings.Customer> Customers { get; set; }
    }
}
