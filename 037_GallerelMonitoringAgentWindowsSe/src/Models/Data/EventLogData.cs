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

    /// <summary>
    /// Monitored records by level (1 critical, 2 error, 3 warning) and whether any matched at error
    /// or warning level; EventLogHelper.ProcessEventInstance sets them.
    /// </summary>
    public int CriticalCount { get; set; }
    public int ErrorCount { get; set; }
    public int WarningCount { get; set; }
    public bool HasMonitoringErrorMatch { get; set; }
    public bool HasMonitoringWarningMatch { get; set; }
}
