/*
 * Holds a list of MetricsInFile records, and the constructor starts it empty so callers can add
 * without a null check.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
    public class MetricsModel
    {
        public MetricsModel()
        {
            Metrics = new List<MetricsInFile>();
        }

        public List<MetricsInFile> Metrics { get; set; }
    }
}
