/*
 * Represents one job history row whose run date, time and duration arrive as packed integers, and
 * turns them into DateTime and TimeSpan values on first read. Both derived values are cached in
 * nullable fields, so changing RunDate, RunTime or RunDuration after a read does not change them.
 */
using Gallerel.MonitoringAgent.Database.Models.SQLServer;
using System;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class JobHistory
    {
        public int GroupNumber { get; set; }
        public int StepNumber { get; set; }
        public string StepName { get; set; }
        public string Message { get; set; }
        public JobStatus RunStatus { get; set; }
        public int RunDuration { get; set; }
        public string Server { get; set; }
        public int RunDate { get; set; }
        public int RunTime { get; set; }

        public DateTime RunDateTime
        {
            get
            {
                if (_runDateTime == null)
                {

                    // RunDate pads to eight digits and RunTime to six before parsing as
                    // yyyyMMddHHmmss; RunTime 93005 becomes 093005, that is 09:30:05, and an
                    // impossible part such as hour 25 makes ParseExact throw.
                    _runDateTime = DateTime.ParseExact(string.Format("{0:D8}{1:D6}", FormatIntegerDate(RunDate), RunTime), "yyyyMMddHHmmss", null);
                }

                return (DateTime)_runDateTime;
            }
        }

        private int intparse(string v)
        {
            try
            {
                return int.Parse(v);
            }
            catch
            {
                return 0;
            }
        }

        public TimeSpan RunDurationTime
        {
            get
            {
                if (_runDurationTime == null)
                {
                    if (RunDuration < 60)
                    {
                        _runDurationTime = TimeSpan.FromSeconds(RunDuration);
                    }
                    else
                    {
                        // Larger values are read as packed DDHHMMSS digits: 13005 gives 0 days, 1
                        // hour, 30 minutes and 5 seconds, 5405 seconds in all.
                        var totalSeconds = (int)(RunDuration / (1000000)) * 86400      // Add days
                            + (int)((RunDuration / 10000) % 100) * 3600       // Add hours
                            + (int)((RunDuration / 100) % 100) * 60           // Add minutes
                            + (int)(RunDuration % 100); // Add seconds
                        _runDurationTime = TimeSpan.FromSeconds(totalSeconds);
                    }
                }

                return (TimeSpan)_runDurationTime;
            }
        }

        private int FormatIntegerDate(int date)
        {
            // Dates below 10101, such as 0, become 10101, which pads to 00010101, the earliest
            // date DateTime can hold, so the parse above succeeds.
            if (date < 10101)
                date = 10101;
            return date;
        }

        private DateTime? _runDateTime;
        private TimeSpan? _runDurationTime;
    }
}
