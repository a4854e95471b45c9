using System;

namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    /// <summary>
    /// File size row. Sizes are SQL Server page counts, not bytes; pages are 8 KB, so 128 pages
    /// make 1 MB.
    /// </summary>
    public class DatabaseFileSize
    {
        public int FileId { get; set; } // file_id -- Description: ID of the file in SQL Server and Azure SQL Database. ID is unique within the database; it's also the same as name_in_db in sys.database_files.
        public string Name { get; set; } // Name -- Description: Name of the file as defined in the file system.
        public DatabaseFileType Type { get; set; }
        /// <summary>
        /// 
        /// https://learn.microsoft.com/en-us/sql/relational-databases/system-catalog-views/sys-master-files-transact-sql?view=sql-server-ver17#Cte
        /// </summary>
        public DatabaseFileState State { get; set; }
        public int SizeInPages { get; set; } // Size -- Description: Current size of the file, in pages. If state is OFFLINE (6), size is 0.
        public int MaxSizeInPages { get; set; } // Max_size -- Description: Maximum allowed size of the file, in pages. If max_size is 268435456, log file size limit is 2 TB. If max_size is –1, the file will grow until the disk is full. If max_size is 0, the file doesn't grow. See also Data files below.
        /// <summary>
        /// Read together with IsPercentGrowth: a percentage when true, otherwise a number of pages.
        /// </summary>
        public int Growth { get; set; } // Growth -- Description: Growth increment of the file. Growth is the amount of space added to the file every time new space is required. If growth is 0, the file is fixed size and grows only when the database is restored or when it's manually grown.
        public bool IsPercentGrowth { get; set; } // is_percent_growth -- Description: Determines how growth is defined.
    }
}
