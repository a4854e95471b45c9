/*
 * Copies a ValueMetrics object's LastUpdated time and its hour, day and week histories into three
 * typed lists of PingResponseTimeStatistic. The parameterless constructor leaves them empty. The
 * other constructor fills each list by indexing one GetData result per window.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
    public class PingResponseTimeMetricsInFile
    {
        public PingResponseTimeMetricsInFile()
        {
            // LastUpdated starts at DateTime.MinValue; the capacities only preallocate, so all
            // three lists begin with zero items.
            LastUpdated = DateTime.MinValue;
            PastHour = new List<PingResponseTimeStatistic>(61);
            PastDay = new List<PingResponseTimeStatistic>(97);
            PastWeek = new List<PingResponseTimeStatistic>(85);
        }

        public PingResponseTimeMetricsInFile(ValueMetrics pingMetrics)
        {
            // Every default set here is overwritten below, and a null pingMetrics throws
            // NullReferenceException at the LastUpdated read.
            LastUpdated = DateTime.MinValue;
            PastHour = new List<PingResponseTimeStatistic>(61);
            PastDay = new List<PingResponseTimeStatistic>(97);
            PastWeek = new List<PingResponseTimeStatistic>(85);

            LastUpdated = pingMetrics.LastUpdated;
            var pastHourData = pingMetrics.PastHour.GetData();
            // Sizing to the source count avoids regrowth during the copy, and items keep the order
            // GetData returns.
            PastHour = new List<PingResponseTimeStatistic>(pastHourData.Count);
            
            for (int i = 0; i < pastHourData.Count; i++)
            {
                // A source item of any other type throws InvalidCastException here, leaving
                // construction unfinished.
                PastHour.Add((PingResponseTimeStatistic)pastHourData[i]);
            }
            
            var pastDayData = pingMetrics.PastDay.GetData();
            PastDay = new List<PingResponseTimeStatistic>(pastDayData.Count);
            for (int i = 0; i < pastDayData.Count; i++)
            {
                PastDay.Add((PingResponseTimeStatistic)pastDayData[i]);
            }
            
            var pastWeekData = pingMetrics.PastWeek.GetData();
            PastWeek = new List<PingResponseTimeStatistic>(pastWeekData.Count);
            for (int i = 0; i < pastWeekData.Count; i++)
            {
                PastWeek.Add((PingResponseTimeStatistic)pastWeekData[i]);
            }
        }

        public DateTime LastUpdated { get; set; }
        public List<PingResponseTimeStatistic> PastDay { get; set; }
        public List<PingResponseTimeStatistic> PastHour { get; set; }
        public List<PingResponseTimeStatistic> PastWeek { get; set; }
    }
}
