using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// SSIS settings
    /// </summary>
    public class SSIS
    {
        /// <summary>
        /// Gets or sets a value indicating whether the SSIS check is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// SSIS project settings
        /// </summary>
        public List<SSISProject> SSISProjects { get; set; }

        /// <summary>
        /// Indicates that the item is valid
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool IsValid(List<Error> errors)
        {
            // A disabled SSIS check skips all project validation.
            if (!Enabled)
            {
                return true; // Ok since it is not enabled.
            }

            if (SSISProjects is { Count: > 0 })
            {
                foreach (var project in SSISProjects)
                {
                    // Null projects are skipped; each project's own result is ignored and counted
                    // through the shared list.
                    project?.IsValid(errors);
                }
            }

            return errors.Count == 0;
        }

        /// <summary>
        /// Default Settings for SSIS
        /// </summary>
        /// <returns>Instance of SSIS defaults</returns>
        public static SSIS DefaultSettings()
        {
            // Enabled with no projects, so validation passes with nothing to check.
            return new SSIS
            {
                Enabled = true,
                SSISProjects = []
            };
        }

        /// <summary>
        /// Returns null when SSISProjects is null or no project matches both folder and project
        /// name.
        /// </summary>
        internal SSISProject GetSSISProject(string folderName, string projectName)
        {
            return SSISProjects?
                .FirstOrDefault(p => p != null && Strings.Compare(p.FolderName, folderName) && Strings.Compare(p.ProjectName, projectName));
        }
    }
}
