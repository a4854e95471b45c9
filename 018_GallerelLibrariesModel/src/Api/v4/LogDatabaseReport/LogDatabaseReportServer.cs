using System;

namespace Gallerel.Libraries.Model.Api.v4.LogDatabaseReport
{
    /// <summary>
    /// DTO that holds information about the SQL server instance.
    /// </summary>
    public class LogDatabaseReportServer
    {
        /// <summary>
        /// Gets or sets the name of the machine that hosts the SQL server.
        /// </summary>
        public string MachineName { get; set; } = null!;

        /// <summary>
        /// Gets or sets the server name of the SQL server instance.
        /// </summary>
        public string ServerName { get; set; } = null!;

        /// <summary>
        /// Gets or sets the instance name of the SQL server.
        /// </summary>
        public string InstanceName { get; set; } = null!;

        /// <summary>
        /// Gets or sets the edition of the SQL server instance.
        /// </summary>
        public string Edition { get; set; } = null!;

        /// <summary>
        /// Gets or sets the product version of the SQL server instance.
        /// </summary>
        public string ProductVersion { get; set; } = null!;

        /// <summary>
        /// Gets or sets the product level of the SQL server instance.
        /// </summary>
        public string ProductLevel { get; set; } = null!;

        /// <summary>
        /// Gets or sets the maximum degree of parallelism configured on the SQL server instance.
        /// </summary>
        public int MaxDegreeOfParallelism { get; set; }

        /// <summary>
        /// Gets or sets the maximum amount of memory that the SQL server instance may use.
        /// </summary>
        public int MaxServerMemory { get; set; }

        /// <summary>
        /// Gets or sets the number of logical CPUs.
        /// </summary>
        public int NumberOfLogicalCPU { get; set; }

        /// <summary>
        /// Gets or sets the number of hyperthreads.
        /// </summary>
        public int NumberOfHyperthreads { get; set; }

        /// <summary>
        /// Gets or sets the number of physical CPUs.
        /// </summary>
        public int NumberOfPhysicalCPU { get; set; }

        /// <summary>
        /// Gets or sets the total amount of physical memory in megabytes.
        /// </summary>
        public int TotalPhysicalMemoryInMB { get; set; }

        /// <summary>
        /// Gets or sets the date and time the SQL server instance was started.
        /// </summary>
        public DateTime Started { get; set; }
    }
}
