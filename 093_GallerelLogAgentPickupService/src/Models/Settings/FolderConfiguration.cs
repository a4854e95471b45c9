using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

using System.Collections.Generic;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// Settings for picking up log files from one folder, optionally including its child folders.
    /// </summary>
    public class FolderConfiguration : BaseConfiguration
    {
        public string Folder { get; set; }

        /// <summary>
        /// Backout folder.
        /// </summary>
        public string BackoutFolder { get; set; }
        public bool RemoveEmptyFiles { get; set; }
        public bool IncludeChildFolders { get; set; }
        /// <summary>
        /// File name filter applied to the folder.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Exclude Child Folders
        /// </summary>
        public List<ExcludeChildFolder> ExcludeChildFolders { get; set; }
    }

    /// <summary>
    /// ExcludeChildFolder Settings
    /// </summary>
    public class ExcludeChildFolder
    {
        /// <summary>
        /// Name of child folder to exclude
        /// </summary>
        public string Name { get; set; }
    }
}
