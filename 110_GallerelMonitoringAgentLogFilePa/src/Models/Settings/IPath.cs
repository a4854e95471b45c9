namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    /// <summary>
    /// Where a configuration looks for its files; the schema names its fields after these members.
    /// </summary>
    public interface IPath
    {
        string Folder { get; set; }
        string Filter { get; set; }
    }
}
