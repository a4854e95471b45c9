using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport
{
    /// <summary>
    /// DTO that holds information about one log database.
    /// </summary>
    public class LogDatabaseReportInformation
    {
        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// Gets or sets the owner of the database.
        /// </summary>
        public string Owner { get; set; } = null!;

        /// <summary>
        /// Gets or sets the recovery model of the database.
        /// </summary>
        public string RecoveryModel { get; set; } = null!;

        /// <summary>
        /// Gets or sets the date and time the database was created.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the start date of the database.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date of the database.
        /// </summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets the allocated size of the database.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the space used in the database.
        /// </summary>
        public long SpaceUsed { get; set; }

        /// <summary>
        /// Gets the free space in the database.
        /// </summary>
        public long SpaceFree => Size - SpaceUsed;

        /// <summary>
        /// Gets or sets the size to split the database on.
        /// </summary>
        public long SizeToSplitDatabaseOn { get; set; }

        /// <summary>
        /// Gets or sets the number of days covered by the database.
        /// </summary>
        public long Days { get; set; }

        /// <summary>
        /// Gets the number of days left before the database is split.
        /// </summary>
        public long DaysLeft => DaysToSplitDatabaseOn - Days;

        /// <summary>
        /// Gets or sets the configured number of days to split the database on.
        /// </summary>
        public long DaysToSplitDatabaseOn { get; set; }

        /// <summary>
        /// Gets or sets the database compatibility level.
        /// </summary>
        public int CompatibilityLevel { get; set; }

        /// <summary>
        /// Gets or sets the collection of data and log files for the database.
        /// </summary>
        public List<LogDatabaseReportFile> Files { get; set; }
    }
}
