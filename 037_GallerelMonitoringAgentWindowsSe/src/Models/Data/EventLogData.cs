namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class EventLogData : NamedUsage
{
    
    /// <summary>
    /// Count and MonitoringCount are independent; this class never derives one from the other.
    /// </summary>
    public int Count { get; set; }
    public int MonitoringCount { get; set; }
    public string Description { get; set; }
    
    /// <summary>
    /// Name of evet log, etc, Application, System, or User-defined log name.
    /// </summary>
    public string LogName { get; set; }

    public string OldestLogText { get; set; }
}
