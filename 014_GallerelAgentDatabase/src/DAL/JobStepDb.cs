using System;

namespace Gallerel.Agent.Database.DAL
{
    /// <summary>
    /// One job step as SQL Server Agent stores it, with the last run date and time kept as yyyyMMdd
    /// and HHmmss integers.
    /// </summary>
    public class JobStepDb
    {
        private DateTime? lastRunDateTime;

        public Int32 Number { get; set; }

        public Int32 OnSuccessAction { get; set; }

        public Int32 OnSuccessGoToNumber { get; set; }

        public Int32 OnFailureAction { get; set; }

        public Int32 OnFailureGoToNumber { get; set; }

        public Int32 RetryAttempts { get; set; }

        public Int32 RetryInterval { get; set; }

        public String Name { get; set; } = string.Empty;

        public String Type { get; set; } = string.Empty;

        public Int32? LastRunStatus { get; set; }

        public Int32 LastRunDate { get; set; }

        public Int32 LastRunTime { get; set; }

        public DateTime? LastRunDateTime
        {
            get
            {
                // Only return a value if SQL Server has executed the job step at least once
                if (this.LastRunStatus.HasValue)
                {
                    // The parsed value is cached, so later changes to LastRunDate or LastRunTime
                    // are not seen.
                    if (!lastRunDateTime.HasValue)
                    {
                        // A missing run date of 0 becomes 0001-01-01; time 5 pads to 000005, which
                        // is 00:00:05.
                        lastRunDateTime = DateTime.ParseExact($"{FormatIntegerDate(LastRunDate):D8}{LastRunTime:D6}", "yyyyMMddHHmmss", null);
                    }
                    return new DateTime?(lastRunDateTime.Value);
                }
                return null;
            }
        }

        /// <summary>
        /// Is accepting partial <c>date</c> values like yMd = 0 yyyyMMdd = yyy...
        /// </summary>
        /// <param name="date"></param>
        /// <returns>Number of same length as <c>date</c></returns>
        private Int32 FormatIntegerDate(Int32 date)
        {
            // Partial dates has no effect
            if (date < 10101)  // 10101 = 0001-01-01
            {
                // Returns earliest date
                date = 10101;
            }

            return date;
        }
    }
}
