/*
 * Copies a ValueMetrics object's LastUpdated time and its hour, day and week histories into three
 * typed lists of NetworkUsageStatistic. The parameterless constructor leaves them empty. The other
 * constructor fills each list from one GetData call on the matching window.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
    public class NetworkMetricsInFile
    {
        public NetworkMetricsInFile()
        {
            // LastUpdated starts at DateTime.MinValue; the capacities only preallocate, so all
            // three lists start with zero items.
            LastUpdated = DateTime.MinValue;
            PastHour = new List<NetworkUsageStatistic>(61);
            PastDay = new List<NetworkUsageStatistic>(97);
            PastWeek = new List<NetworkUsageStatistic>(85);
        }

        public NetworkMetricsInFile(ValueMetrics networkMetrics)
        {
            // These defaults are all replaced below, and a null networkMetrics throws
            // NullReferenceException when LastUpdated is read.
            LastUpdated = DateTime.MinValue;
            PastHour = new List<NetworkUsageStatistic>(61);
            PastDay = new List<NetworkUsageStatistic>(97);
            PastWeek = new List<NetworkUsageStatistic>(85);

            LastUpdated = networkMetrics.LastUpdated;
            var pastHourData = networkMetrics.PastHour.GetData();
            // The list is sized to the source count so the copy loop never regrows it, and items
            // keep GetData's order.
            PastHour = new List<NetworkUsageStatistic>(pastHourData.Count);
            
            for (int i = 0; i < pastHourData.Count; i++)
            {
                // An item that is not a NetworkUsageStatistic throws InvalidCastException and
                // aborts construction.
                PastHour.Add((NetworkUsageStatistic)pastHourData[i]);
            }
            
            var pastDayData = networkMetrics.PastDay.GetData();
            PastDay = new List<NetworkUsageStatistic>(pastDayData.Count);
            for (int i = 0; i < pastDayData.Count; i++)
            {
                PastDay.Add((NetworkUsageStatistic)pastDayData[i]);
            }
            
            var pastWeekData = networkMetrics.PastWeek.GetData();
            PastWeek = new List<NetworkUsageStatistic>(pastWeekData.Count);
            for (int i = 0; i < pastWeekData.Count; i++)
            {
                PastWeek.Add((NetworkUsageStatistic)pastWeekData[i]);
            }
        }

        public DateTime LastUpdated { get; set; }
        public List<NetworkUsageStatistic> PastDay { get; set; }
        public List<NetworkUsageStatistic> PastHour { get; set; }
        public List<NetworkUsageStatistic> PastWeek { get; set; }
    }
}
