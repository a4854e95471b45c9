using System.Collections.Generic;
using System.Net;

using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;

using Gallerel.Libraries.Contracts.DataContracts;

using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolder.Models
{
    /// <summary>
    /// Monitored Resource Path for File Folder monitoring.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.FileFolder.Models.Interfaces.BaseLocationConfiguration" />
    public class ResourcePath : BaseLocationConfiguration
    {
        /// <summary>
        /// Category setting for File Folder scanners.
        /// </summary>
        public int CategoryId { get; set; }
        
        /// <summary>
        /// Exception message if collection have failed.
        /// </summary>
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Files in error.
        /// </summary>
        public string[] ErrorFilenames { get; set; }
     
        /// <summary>
        /// Return all filenames in Resource.
        /// </summary>
        public bool ReturnAllFileNames { get; set; }

        /// <summary>
        /// Child folder names to exclude. This list is separate from the regex exclusions on the
        /// base configuration.
        /// </summary>
        public List<ExcludeChildFolder> ExcludeChildFolder { get; set; }
        public TimeEvaluationType TimeEvaluationType { get; set; }

        /// <summary>
        /// Result of the last collection for this path.
        /// </summary>
        public ResourceStatusCode StatusCode { get; set; }

        /// <summary>
        /// Impersonation for matching files, requires impersonated access to scanned resource.
        /// </summary>
        public Impersonation Impersonation { get; set; }

        /// <summary>
        /// Credentials to collect the Data.
        /// </summary>
        public Impersonation NetworkCredential { get; set; }
    }
}
