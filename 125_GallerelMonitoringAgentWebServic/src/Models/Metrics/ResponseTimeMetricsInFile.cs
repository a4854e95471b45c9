/*
 * Serializable snapshot of response-time statistics in three windows: hour, day and week. It is
 * built either empty or by copying each window's data out of a ValueMetrics, converting each item
 * to ResponseTimeStatistic.
 */
using Gallerel.MonitoringAgent.WebServices.Models.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.WebServices.Models.Metrics;

public class ResponseTimeMetricsInFile
{
    public ResponseTimeMetricsInFile()
    {
        LastUpdated = DateTime.MinValue;
        // Each capacity is one more than 60, 96 or 84. Capacities only presize the lists and do
        // not limit them.
        PastHour = new List<ResponseTimeStatistic>(60 + 1);
        PastDay = new List<ResponseTimeStatistic>(96 + 1);
        PastWeek = new List<ResponseTimeStatistic>(84 + 1);
    }

    public ResponseTimeMetricsInFile(ValueMetrics responseTimeMetrics)
    {
        LastUpdated = DateTime.MinValue;
        PastHour = new List<ResponseTimeStatistic>(60 + 1);
        PastDay = new List<ResponseTimeStatistic>(96 + 1);
        PastWeek = new List<ResponseTimeStatistic>(84 + 1);

        // Overwrites the empty defaults set just above, so each list holds exactly what that
        // window's GetData returns, converted item by item.
        LastUpdated = responseTimeMetrics.LastUpdated;
        PastHour = responseTimeMetrics.PastHour.GetData()
            .Select(d => (ResponseTimeStatistic)d).ToList();
        PastDay = responseTimeMetrics.PastDay.GetData()
            .Select(d => (ResponseTimeStatistic)d).ToList();
        PastWeek = responseTimeMetrics.PastWeek.GetData()
            .Select(d => (ResponseTimeStatistic)d).ToList();
    }

    public DateTime LastUpdated { get; set; }

    public List<ResponseTimeStatistic> PastDay { get; set; }

    public List<ResponseTimeStatistic> PastHour { get; set; }

    public List<ResponseTimeStatistic> PastWeek { get; set; }
}
