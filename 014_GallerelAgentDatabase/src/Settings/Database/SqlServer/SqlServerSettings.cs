namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

/// <summary>
/// One monitored SQL Server (or AlwaysOn listener) connection and its checks.
/// </summary>
public class SqlServerSettings : ConnectionBase
{
    public SqlServerAgent Agent { get; set; } = new();

    public SqlServerBackup Backup { get; set; } = new();

    public SqlServerJob Job { get; set; } = new();

    public SqlServerLock Lock { get; set; } = new();

    public SqlServerSizeCheck SizeCheck { get; set; } = new();

    public SSIS SSIS { get; set; } = new();

    /// <summary>
    /// Set by the agent at run time, not part of the settings file.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string? Error { get; set; }
}
