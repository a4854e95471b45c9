/*
 * Holds one backup entry's name, creation time, time-zone number and last backup time, and renders
 * that time as display strings.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class BackupState()
{
    public DateTime Created { get; set; }

    public string Name { get; set; } = string.Empty;

    public DateTime? LastBackupDateTime { get; set; }

    public short? TimeZone { get; set; }

    /// <summary>
    /// Empty when no time is set or it equals DateTime.MinValue; otherwise date, time and
    /// milliseconds followed by a literal Z.
    /// </summary>
    public string LastBackup => LastBackupDateTime.HasValue && LastBackupDateTime.Value != DateTime.MinValue ? LastBackupDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fffZ") : string.Empty;

    public string LastBackupTimeUTC => LastBackupDateTime.HasValue && LastBackupDateTime.Value != DateTime.MinValue ? $"UTC: {LastBackupDateTime}" : string.Empty;
}
