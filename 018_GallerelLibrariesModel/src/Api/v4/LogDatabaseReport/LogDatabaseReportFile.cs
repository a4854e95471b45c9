namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport
{
    /// <summary>
    /// DTO that holds one data or log file within a database.
    /// </summary>
    public class LogDatabaseReportFile
    {
        /// <summary>
        /// Gets or sets the name of the database file.
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// Gets or sets the physical file path on disk.
        /// </summary>
        public string Filename { get; set; } = null!;

        /// <summary>
        /// Gets or sets the filegroup the file belongs to.
        /// </summary>
        public string Filegroup { get; set; } = null!;

        /// <summary>
        /// Gets or sets the allocated size of the file.
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the space used in the file.
        /// </summary>
        public long SpaceUsed { get; set; }

        /// <summary>
        /// Gets the free space in the file.
        /// </summary>
        public long SpaceFree => Size - SpaceUsed;

        /// <summary>
        /// Gets or sets the maximum size the file may grow to.
        /// </summary>
        public long? MaxSize { get; set; }

        /// <summary>
        /// Gets or sets the auto growth configuration.
        /// </summary>
        public string AutoGrowth { get; set; } = null!;

        /// <summary>
        /// Gets or sets the file type.
        /// </summary>
        public string FileType { get; set; } = null!;
    }
}
