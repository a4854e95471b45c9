using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SSISProject.
    /// </summary>
    public class SSISProject
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SSISProject"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name of the project.
        /// </summary>
        /// <value>The name of the project.</value>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the name of the folder.
        /// </summary>
        /// <value>The name of the folder.</value>
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Datetime SSIS project is cleared/acknowledged by user.
        /// </summary>
        /// <value>The clear dateTime.</value>
        public string ClearDateTime { get; set; }

        /// <summary>
        /// Gets the dateTimeOffset for <see cref="ClearDateTime"/>
        /// </summary>
        /// <returns>datetimeoffset? of <see cref="ClearDateTime"/>.</returns>
        public DateTimeOffset? GetClearDateTime()
        {
            // Null, empty or unparsable text returns null instead of throwing. Parsing uses the
            // current culture, and text without an offset is read in the local offset.
            if (DateTimeOffset.TryParse(this.ClearDateTime, out DateTimeOffset dateTimeOffset))
            {
                return dateTimeOffset;
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the packages.
        /// </summary>
        /// <value>The packages.</value>
        public List<SSISProjectPackage> Packages { get; set; }

        /// <summary>s the valid.</summary>
        /// <param name="errors">The list with invalid data errors., used to validate input data related to this class.</param>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public bool IsValid(List<Error> errors)
        {
            // A disabled project is always valid, whatever errors the list already holds.
            if (this.Enabled == false)
            {
                return true;
            }

            // The result reflects the whole shared list, so errors added by earlier validators
            // also make this return false.
            return true && (errors.Count == 0);
        }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        public static SSISProject DefaultSettings()
        {
            // Only Enabled is set; names, description and Packages stay null.
            var ssisProject = new SSISProject
            {
                Enabled = true,
            };

            return ssisProject;
        }

    }
}
