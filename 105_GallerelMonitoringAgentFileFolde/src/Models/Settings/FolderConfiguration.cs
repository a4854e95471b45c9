/*
 * Settings for one folder location. On top of the base location settings, it adds a category id, a
 * switch for returning all file names, the time type to evaluate, and two credential sets: one for
 * impersonation and one for network access. NullCheck repairs a configuration so that neither
 * credential set nor its password is null. DefaultSettings builds a fresh, enabled, unnamed
 * location on C:\temp.
 */
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;

using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Filesystem access-settings.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.FileFolder.Models.Interfaces.BaseLocationConfiguration" />
    public class FolderConfiguration : BaseLocationConfiguration
    {
        /// <summary>
        /// Folder configuration for the <see cref="FileFolderCategories"/>.
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// Return all filenames of files matching filter.
        /// </summary>
        public bool ReturnAllFileNames { get; set; }

        public TimeEvaluationType TimeEvaluationType { get; set; }

        /// <summary>
        /// Impersonation for matching files, requires impersonated access to scanned resource.
        /// </summary>
        public Impersonation Impersonation { get; set; }

        /// <summary>
        /// Credentials to collect the Data.
        /// </summary>
        public Impersonation NetworkCredential { get; set; }

        /// <summary>
        /// Verify if the settings are on the right format.
        /// </summary>
        public override void NullCheck()
        {
            // The base checks run first; then the two credential sets added here are repaired.
            base.NullCheck();

            // A missing block is replaced by the disabled default; an existing block keeps its
            // values, and only a null password becomes empty.
            if (Impersonation == null)
            {
                // Here the name Impersonation resolves to the type, so this calls the static
                // factory and does not touch the null property.
                Impersonation = Impersonation.DefaultSettings();
            }
            else if (Impersonation.Password == null)
            {
                // Assigning string.Empty works through an implicit conversion from string to
                // ProtectedString.
                Impersonation.Password = string.Empty;
            }

            // NetworkCredential gets the same repair, independently of Impersonation.
            if (NetworkCredential == null)
            {
                NetworkCredential = Impersonation.DefaultSettings();
            }
            else if (NetworkCredential.Password == null)
            {
                NetworkCredential.Password = string.Empty;
            }
        }

        /// <summary>
        /// Create default settings.
        /// </summary>
        /// <returns>Folder setting.</returns>
        public static FolderConfiguration DefaultSettings()
        {
            // Defaults: warning span 00:10:00 and error span 00:20:00, count evaluation on with
            // warning at 500 and error at 1000, size filter off with limits 0 and 1024 * 1024 =
            // 1048576, no scheduling, and times judged by creation.
            return new FolderConfiguration
            {
                ApplicationId = 0,

                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                WarningTimeSpan = "00:10:00",
                ErrorTimeSpan = "00:20:00",

                Filter = string.Empty,
                Folder = @"C:\temp",
                IncludeChildFolders = false,
                ExcludeChildFolders = new List<ExcludeChildFolder>(),
                ExcludeChildFoldersByRegEx = new List<ExcludeChildFolderRegEx>(),

                CountEvaluationEnabled = true,
                ErrorCount = 1000,
                WarningCount = 500,

                FilterSizeEnabled = false,
                FilterSizeMax = 1024 * 1024,
                FilterSizeMin = 0,

                SchedulingEnabled = false,
                SchedulingIntervals = new List<ScheduleInterval>(),

                CategoryId = 0,
                ReturnAllFileNames = false,

                TimeEvaluationType = TimeEvaluationType.Created,

                Impersonation = Impersonation.DefaultSettings(),
                NetworkCredential = Impersonation.DefaultSettings()
            };
        }
    }
}
