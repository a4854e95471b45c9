/*
 * Wraps a list of MetricsInFile entries that starts empty, not null, so callers can add to it at
 * once.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WebServices.Models.Metrics
{
    public class MetricsModel
    {
        public List<MetricsInFile> Metrics { get; set; }

        public MetricsModel()
        {
            this.Metrics = new List<MetricsInFile>();
        }
    }
}
