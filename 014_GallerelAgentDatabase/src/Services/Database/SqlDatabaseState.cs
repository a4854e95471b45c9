using System.Linq;

namespace Gallerel.Agent.Database.Services.Database;

/// <summary> 
/// Collection holding information about a Database and its state. 
/// </summary> 
public class SqlDatabaseState
{
    public string Name { get; set; } = string.Empty;

    public int DatabaseId { get; set; }

    public string Collation { get; set; }

    public int CompatibilityLevel { get; set; }

    public DatabaseRecoveryModel RecoveryModel { get; set; }

    public DatabaseState State { get; set; }

    public bool IsAutoShrinkOn { get; set; }

    public List<DatabaseFileSize> Files { get; set; } = [];

    /// <summary>
    /// Returns the total Rows space usage for the database in MB.
    /// </summary>
    public string UsedSpace
    {
        get
        {
            // Counts only data (Rows) files. Returns "N/A" when there are none or Files is null.
            if ((Files is not null) && Files.Count(f => f.Type == DatabaseFileType.Rows) > 0)
            {
                // SQL Server pages are 8 KB, so 128 pages make 1 MB. Integer division runs per
                // file before summing: two files of 200 pages give 1 + 1 = 2 MB, not 3.
                var usedSpace = Files.Where(f => f.Type == DatabaseFileType.Rows).Sum(f => f.SizeInPages / 128);
                return $"{usedSpace} MB";
            }

            return "N/A";
        }
    }

    /// <summary>
    /// Returns the total Log space usage for the database in MB.
    /// </summary>
    public string UsedSpaceLog
    {
        get
        {
            // Same rule as UsedSpace, applied to log files only.
            if ((Files is not null) && Files.Count(f => f.Type == DatabaseFileType.Log) > 0)
            {
                var usedSpace = Files.Where(f => f.Type == DatabaseFileType.Log).Sum(f => f.SizeInPages / 128);
                return $"{usedSpace} MB";
            }

            return "N/A";
        }
    }
}

/// <summary> 
/// DatabaseFileSize 
/// </summary> 
public class DatabaseFileSize
{
    public int FileId { get; set; }

    public string Name { get; set; } = string.Empty;

    public DatabaseFileType Type { get; set; }

    public DatabaseFileState State { get; set; }

    public int SizeInPages { get; set; }

    public int MaxSizeInPages { get; set; }

    public int Growth { get; set; }

    public bool IsPercentGrowth { get; set; }
}
