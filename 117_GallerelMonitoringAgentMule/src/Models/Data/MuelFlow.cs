/*
 * Holds one entry of the "data" array in the JSON sample above, with one property for each of its
 * per-flow event, error and timing counters.
 */
using System;

namespace Gallerel.MonitoringAgent.Mule.Models.Data
{
    /*
    {
        "data":
        [
          {
            "name": "Benefit",
            "type": "flow",
            "fatalErrors": 0,
            "averageProcessingTime": 539,
            "processedEvents": 9,
            "syncEventsReceived": 9,
            "executionErrors": 0,
            "minProcessingTime": 76,
            "maxProcessingTime": 21456,
            "asyncEventsReceived": 0,
            "totalProcessingTime": 4856,
            "totalEventsReceived": 9
          }
      ]

    */
    public class MuelFlow
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int FatalErrors { get; set; }
        /// <summary>
        /// Whole number only: in the sample, 4856 total time over 9 processed events is about
        /// 539.6, shown as 539.
        /// </summary>
        public int AverageProcessingTime { get; set; }
        public int ProcessedEvents { get; set; }
        public int SyncEventsReceived { get; set; }
        public int ExecutionErrors { get; set; }
        public int MinProcessingTime { get; set; }
        public int MaxProcessingTime { get; set; }
        public int AsyncEventsReceived { get; set; }
        public int TotalProcessingTime { get; set; }
        /// <summary>
        /// In the sample this equals SyncEventsReceived plus AsyncEventsReceived (9 + 0).
        /// </summary>
        public int TotalEventsReceived { get; set; }

    }
}
