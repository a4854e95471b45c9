/*
 * Collects the IIS application pools, websites and log-folder summary of one server. The
 * constructor starts both lists empty, so a new instance has no null lists.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.MonitoringAgent.WindowsServer.Models.Query;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class InternetInformationServiceDetails : BaseUsage
{
    public InternetInformationServiceDetails()
    {
        ApplicationPools = new List<Query.IISApplicationPool>();
        WebSites = new List<IISWebsite>();
    }

    /// <summary>
    /// Qualified as Query.IISApplicationPool because this namespace has its own IISApplicationPool
    /// type.
    /// </summary>
    public List<Query.IISApplicationPool> ApplicationPools { get; set; }

    public List<IISWebsite> WebSites { get; set; }

    /// <summary>
    /// Filters WebSites on IsFTP into a new list on each call, and returns null if WebSites was set
    /// to null.
    /// </summary>
    public List<IISWebsite> GetFtpSites()
    {
        return this.WebSites?.Where(f => f.IsFTP).ToList();
    }

    public string LogDirectory { get; set; }
    public long LogTotalSizeBytes { get; set; }
    public int LogFileCount { get; set; }
    public string LogError { get; set; }
}
