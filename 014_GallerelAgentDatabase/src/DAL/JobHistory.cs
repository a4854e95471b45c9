using System;

namespace Gallerel.Agent.Database.DAL;

/// <summary>
/// One history row for a job run or step, with date, time and duration in SQL Server Agent integer
/// form.
/// </summary>
public class JobHistory
{

    public Int32 GroupNumber { get; set; }

    public Int32 StepNumber { get; set; }

    public string? StepName { get; set; }

    public Int32 RunStatus { get; set; }

    public DateTime? runDateTime { get; set; }

    public Int32 RunDuration { get; set; }

    /// <summary>
    /// The run duration timespan.
    /// </summary>
    public TimeSpan RunDurationTime
    {
        get
        {
            // RunDuration is HHMMSS in decimal digits: 13205 means 1 hour, 32 minutes, 5 seconds,
            // which is 5525 seconds.
            return TimeSpan.FromSeconds((this.RunDuration / 10000) * 3600 + (this.RunDuration / 100 % 100) * 60 + (this.RunDuration % 100));
        }
    }

    public Int32 RunDate { get; set; }

    public Int32 RunTime { get; set; }

    public String Message { get; set; } = string.Empty;

    public String Server { get; set; } = string.Empty;

    /// <summary>
    /// The run date time.
    /// </summary>
    public DateTime RunDateTime
    {
        get
        {
            // A runDateTime value mapped from the query is used as is; otherwise it is parsed from
            // RunDate and RunTime and cached.
            if (!runDateTime.HasValue)
            {
                runDateTime = DateTime.ParseExact($"{FormatIntegerDate(RunDate):D8}{RunTime:D6}", "yyyyMMddHHmmss", null);
            }
            return runDateTime.Value;
        }
    }

    /// <summary>
    /// Is accepting partial <c>date</c> values like yMd = 0 yyyyMMdd = yyy...
    /// </summary>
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
