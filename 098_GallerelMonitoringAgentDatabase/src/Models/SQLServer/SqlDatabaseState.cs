/*
 * Describes one database's settings and state together with its files, and derives display strings
 * for the space taken by data files and by log files. Each of the four space properties filters
 * Files by type, sums the page counts as long, and divides by 128 to get whole megabytes. The two
 * Title variants turn those megabytes back into a byte count. All four return N/A when Files is
 * null or holds no file of the wanted type.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SqlDatabaseState
    {
        public int DatabaseId { get; set; }

        public string Name { get; set; }

        public string Collation { get; set; }

        public int CompatibilityLevel { get; set; }

        public DatabaseRecoveryModel RecoveryModel { get; set; }

        public DatabaseState State { get; set; }

        public bool IsAutoShrinkOn { get; set; }

        public List<DatabaseFileSize> Files { get; set; } = new List<DatabaseFileSize>();

        /// <summary>
        /// Data-file size as text such as '2 MB'. The division truncates, so a total under 128
        /// pages shows '0 MB' rather than N/A.
        /// </summary>
        public string UsedSpace
        {
            get
            {
                if (this.Files != null)
                {
                    // The count only checks that at least one data file exists, so an empty set
                    // yields N/A instead of '0 MB'.
                    if (this.Files.Count(f => f.Type == DatabaseFileType.Rows) > 0)
                    {
                        // A page is 8 KB, so 128 pages make 1 MB. Pages are summed over all files
                        // before the division. Example: 300 pages give 2 MB.
                        long rows = this.Files.Where(f => f.Type == DatabaseFileType.Rows).Sum(f => (long)f.SizeInPages) / 128;

                        return String.Format("{0} MB", rows);
                    }
                }

                return "N/A";
            }
        }

        public string UsedSpaceTitle
        {
            get
            {
                if (this.Files != null)
                {
                    if (this.Files.Count(f => f.Type == DatabaseFileType.Rows) > 0)
                    {
                        long rows = this.Files.Where(f => f.Type == DatabaseFileType.Rows).Sum(f => (long)f.SizeInPages) / 128;

                        // Whole megabytes times 1048576, written as a byte count with no unit. The
                        // division of the summed pages makes this a multiple of 1 MB.
                        return String.Format("{0}",  rows * 1024d * 1024d);
                    }
                }

                return "N/A";
            }
        }

        /// <summary>
        /// Same computation as UsedSpace but over log files; for example, two log files of 64 and
        /// 192 pages give 256 / 128 = 2 MB.
        /// </summary>
        public string UsedSpaceLog
        {
            get
            {
                if (this.Files != null)
                {
                    if (this.Files.Count(f => f.Type == DatabaseFileType.Log) > 0)
                    {
                        // Each page count is cast to long before summing, so a large total does
                        // not overflow int.
                        long rows = this.Files.Where(f => f.Type == DatabaseFileType.Log).Sum(f => (long)f.SizeInPages) / 128;

                        return String.Format("{0} MB", rows);
                    }
                }

                return "N/A";
            }
        }

        /// <summary>
        /// Log counterpart of UsedSpaceTitle; 256 log pages give 2 * 1048576 = 2097152.
        /// </summary>
        public string UsedSpaceLogTitle
        {
            get
            {
                if (this.Files != null)
                {
                    if (this.Files.Count(f => f.Type == DatabaseFileType.Log) > 0)
                    {
                        long rows = this.Files.Where(f => f.Type == DatabaseFileType.Log).Sum(f => (long)f.SizeInPages) / 128;

                        return String.Format("{0}", rows * 1024d * 1024d);
                    }
                }

                return "N/A";
            }
        }

    }
}
