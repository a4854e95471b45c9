/*
 * Holds one Mule application with its server name and flows, deriving application totals from the
 * flow list on every read, so replacing Flows changes every total.
 */
using Gallerel.Agent.Mule.Models;

namespace Gallerel.Agent.Mule.ViewModels;
public class MuleApplicationDetailsViewModel
{
    public MuleApplicationDetailsViewModel(MuleApplication application, string serverName, List<MuleFlow> flows)
    {
        Application = application;
        ServerName = serverName;
        Flows = flows;
    }
    public MuleApplication Application { get; set; }
    public string ServerName { get; set; }
    public List<MuleFlow> Flows { get; set; }


    /// <summary>
    /// On-Prem Flows
    /// </summary>
    public int TotalFatalErrors => Flows.Sum(f => f.FatalErrors);
    /// <summary>
    /// Averages the per-flow averages without weighting by event count, so flows at 10 and 30 give
    /// 20; an empty list yields 0 rather than dividing by zero.
    /// </summary>
    public decimal AverageProcessingTime => Flows.Count == 0 ? 0 : Flows.Sum(f => f.AverageProcessingTime) / Flows.Count;
    public int TotalProcessedEvents => Flows.Sum(f => f.ProcessedEvents);
    public int TotalSyncEventsReceived => Flows.Sum(f => f.SyncEventsReceived);
    public int TotalExecutionErrors => Flows.Sum(f => f.ExecutionErrors);
    /// <summary>
    /// Min and Max throw on an empty sequence, hence the guards here and on the next line.
    /// </summary>
    public long MinProcessingTime => Flows.Count == 0 ? 0 : Flows.Min(f => f.MinProcessingTime);
    public long MaxProcessingTime => Flows.Count == 0 ? 0 : Flows.Max(f => f.MaxProcessingTime);
    public int TotalAsyncEventsReceived => Flows.Sum(f => f.AsyncEventsReceived);
    public long TotalProcessingTime => Flows.Sum(f => f.TotalProcessingTime);
    public int TotalEventsReceived => Flows.Sum(f => f.TotalEventsReceived);
}
