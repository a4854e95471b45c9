using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using System;
using System.Collections.Generic;
using System.Text;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Interfaces
{
    /// <summary>
    /// Shared settings for every location kind, together with the conversion into a reported
    /// Resource.
    /// </summary>
    public abstract class BaseLocationConfiguration : TimeCountThreshold
    {
        /// <summary>
        /// Stores location state
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Stores location name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Stores location description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Stores application id
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Stores solution folder path
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Stores use of sub directories
        /// </summary>
        public bool IncludeChildFolders { get; set; }

        /// <summary>
        /// Stores if DFS Share is used
        /// </summary>
        public bool IsDFSShare { get; set; }

        /// <summary>
        /// Stores filter
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Stores filter file size max value (optional)
        /// </summary>
        public bool FilterSizeEnabled { get; set; }

        /// <summary>
        /// Stores filter file size max value (optional)
        /// </summary>
        public long FilterSizeMax { get; set; }

        /// <summary>
        /// Stores filter file size min value (optional)
        /// </summary>
        public long FilterSizeMin { get; set; }

        /// <summary>
        /// Child folders to exclude from search. Partial name is used, like: *Backup*
        /// </summary>
        public List<ExcludeChildFolder> ExcludeChildFolders { get; set; }

        /// <summary>
        /// Child folders to exclude from search
        /// </summary>
        public List<ExcludeChildFolderRegEx> ExcludeChildFoldersByRegEx { get; set; }

        /// <summary>
        /// Stores value for using scheduling
        /// </summary>
        public bool SchedulingEnabled { get; set; }

        /// <summary>
        /// Stores schedules to use when executing location
        /// </summary>
        public List<ScheduleInterval> SchedulingIntervals { get; set; }

        /// <summary>
        /// Create a resource instance based upon this location instance
        /// </summary>
        /// <param name="categoryId">System flow category id</param>
        /// <returns>Resource instance</returns>
        public Resource CreateDefaultResource(int categoryId)
        {
            // Every new resource starts as OK with empty log text. Callers then overwrite the
            // status and text after evaluation.
            var resource = new Resource
            {
                Name = Name,
                Description = GenerateResourceDescription(),
                CategoryId = categoryId,
                ApplicationId = ApplicationId,
                StatusCode = ResourceStatusCode.OK,
                LogText = string.Empty
            };

            return resource;
        }

        /// <summary>
        /// Create a simple description of current values
        /// </summary>
        /// <returns>Description</returns>
        public string GenerateResourceDescription()
        {
            var descriptionBuilder = new StringBuilder();

            // The free-text description leads, followed by a divider, only when it holds visible
            // text.
            if (!string.IsNullOrWhiteSpace(this.Description))
            {
                descriptionBuilder.AppendLine(this.Description);
                descriptionBuilder.AppendLine("--------------");
            }

            // The folder line is always written, even when Folder is null.
            descriptionBuilder.AppendLine("Folder: " + this.Folder);
            if (!string.IsNullOrWhiteSpace(this.Filter))
            {
                descriptionBuilder.AppendLine("Filter: " + this.Filter);
            }

            // Unparsable time spans are reported in the description as they are, marked invalid,
            // rather than throwing. A missing value also falls into this branch.
            if (TimeSpan.TryParse(this.WarningTimeSpan, out TimeSpan warningTimeSpan))
            {
                descriptionBuilder.AppendLine("Warning time span: " + warningTimeSpan.ToReadableString());
            }
            else
            {
                descriptionBuilder.AppendLine("Warning time span: " + this.WarningTimeSpan + " - " + "NOTE INVALID");
            }

            if (TimeSpan.TryParse(this.ErrorTimeSpan, out TimeSpan errorTimeSpan))
            {
                descriptionBuilder.AppendLine("Error time span: " + errorTimeSpan.ToReadableString());
            }
            else
            {
                descriptionBuilder.AppendLine("Error time span: " + this.ErrorTimeSpan + " - " + "NOTE INVALID");
            }

            return descriptionBuilder.ToString();
        }

        #region Json Methods

        /// <summary>
        /// Make sure child folders are not null (assume empty)
        /// </summary>
        public virtual void NullCheck()
        {
            // This runs after JSON load. The exclusion helpers enumerate these lists without null
            // checks.
            if (this.ExcludeChildFolders == null)
                this.ExcludeChildFolders = new List<ExcludeChildFolder>();

            if (this.ExcludeChildFoldersByRegEx == null)
                this.ExcludeChildFoldersByRegEx = new List<ExcludeChildFolderRegEx>();

            if (this.SchedulingIntervals == null)
                this.SchedulingIntervals = new List<ScheduleInterval>();
        }

        #endregion
    }
}
