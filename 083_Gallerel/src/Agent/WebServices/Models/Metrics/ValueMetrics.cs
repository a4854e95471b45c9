using Gallerel.Libraries.Models.Generic.Queues;

namespace Gallerel.Agent.WebServices.Models.Metrics;

/// <summary>
/// Rolls the samples into three fixed-size windows: one slot a minute for the past hour, one per
/// 15 minutes for the past day and one per 2 hours for the past week. Each push cascades from hour
/// to day to week.
/// </summary>
public class ValueMetrics
{
    public DateTime LastUpdated { get; set; } = DateTime.MinValue;

    // 61 one-minute slots cover an hour with both ends, 97 quarter hours a day, 85 two-hour slots a
    // week.
    public FixedSizedQueue<IStatistic> PastHour { get; } = new(61);
    public FixedSizedQueue<IStatistic> PastDay { get; } = new(97);
    public FixedSizedQueue<IStatistic> PastWeek { get; } = new(85);

    public ValueMetrics()
    {
    }

    /// <summary>
    /// Restores the windows from the metrics file.
    /// </summary>
    public ValueMetrics(ResponseTimeMetricsInFile saved)
    {
        LastUpdated = saved.LastUpdated;
        PastHour.Enqueue(saved.PastHour ?? []);
        PastDay.Enqueue(saved.PastDay ?? []);
        PastWeek.Enqueue(saved.PastWeek ?? []);
    }

    /// <summary>
    /// Seconds are cut so every slot is stamped on a whole minute. Nothing is pushed until a full
    /// minute has passed since LastUpdated.
    /// </summary>
    public void PushData(FixedSizedQueue<IStatistic> history, DateTime now)
    {
        now = now.Subtract(new TimeSpan(0, 0, 0, now.Second, now.Millisecond));

        if (LastUpdated.AddMinutes(1) < now)
        {
            PushHourData(now, history.GetData());
        }
    }

    /// <summary>
    /// Averages the samples in (now-90s, now-30s] into one slot stamped now-1min, once the history
    /// reaches now-30s. Skipped minutes are filled first, with NaN where no sample falls.
    /// </summary>
    private void PushHourData(DateTime now, List<IStatistic> data)
    {
        var start = now.AddSeconds(-90);
        var end = now.AddSeconds(-30);

        if (data.Count > 0 && data.Last().LogDateTime >= end && TryCalculateMeanBetween(now.AddMinutes(-1), data, start, end, out var mean))
        {
            var last = PastHour.GetLastOrDefault();
            AddMissingValues(PastHour, data, start, last != null ? last.LogDateTime.AddMinutes(1) : now.AddMinutes(-60), 1);
            PastHour.Enqueue(mean);
            PushDayData(now);
            LastUpdated = now;
        }
    }

    /// <summary>
    /// Adds a quarter-hour slot, stamped 8 minutes before the quarter mark, from the hour slots of
    /// the 15 minutes before the mark.
    /// </summary>
    public void PushDayData(DateTime now)
    {
        var previous = PastDay.GetLastOrDefault();
        var mark = GetEach15Min(now);

        if (previous == null || previous.LogDateTime.AddMinutes(15) < mark)
        {
            var start = mark.AddSeconds(-15.5 * 60);
            var end = mark.AddSeconds(-30);
            var data = PastHour.GetData();

            if (data.Last().LogDateTime >= end && TryCalculateMeanBetween(mark.AddMinutes(-8), data, start, end, out var mean))
            {
                AddMissingValues(PastDay, data, start, previous != null ? previous.LogDateTime.AddMinutes(15) : mark.AddMinutes(-8).AddDays(-1), 15);
                PastDay.Enqueue(mean);
                PushWeekData(mark);
            }
        }
    }

    /// <summary>
    /// Moves back to the nearest minute 8 past a quarter hour, for example 10:31 gives 10:23.
    /// </summary>
    public static DateTime GetEach15Min(DateTime now) => now.AddMinutes(-((((now.Minute - 8) % 15) + 15) % 15));

    /// <summary>
    /// Drops the minutes and moves odd hours forward, so 09:40 and 10:40 both give 10:00.
    /// </summary>
    public static DateTime GetEach2Hour(DateTime now)
    {
        now = now.AddMinutes(-now.Minute);
        return now.AddHours(now.Hour % 2);
    }

    /// <summary>
    /// A 2-hour slot is stamped two hours before the current even hour and averages the day slots
    /// within an hour on either side of it.
    /// </summary>
    public void PushWeekData(DateTime now)
    {
        var previous = PastWeek.GetLastOrDefault();
        var stamp = GetEach2Hour(now).AddHours(-2);

        if (previous == null || previous.LogDateTime.AddHours(2) < stamp)
        {
            var start = stamp.AddHours(-1);
            var end = stamp.AddHours(1);
            var data = PastDay.GetData();

            if (data.Last().LogDateTime >= end && TryCalculateMeanBetween(stamp, data, start, end, out var mean))
            {
                AddMissingValues(PastWeek, data, start, previous != null ? previous.LogDateTime.AddHours(2) : stamp.AddDays(-7), 2 * 60);
                PastWeek.Enqueue(mean);
            }
        }
    }

    /// <summary>
    /// Enqueues one slot per interval from newest up to minStart, each the mean of the data within
    /// half an interval on either side, or NaN.
    /// </summary>
    private static void AddMissingValues(FixedSizedQueue<IStatistic> queue, List<IStatistic> data, DateTime minStart, DateTime newest, int intervalMinutes)
    {
        var half = intervalMinutes * 30;

        while (newest < minStart)
        {
            TryCalculateMeanBetween(newest, data, newest.AddSeconds(-half), newest.AddSeconds(half), out var mean);
            queue.Enqueue(mean);
            newest = newest.AddMinutes(intervalMinutes);
        }
    }

    /// <summary>
    /// The mean of the non-NaN samples in (start, end], stamped logDateTime; false, with a NaN
    /// sample, when there are none.
    /// </summary>
    private static bool TryCalculateMeanBetween(DateTime logDateTime, List<IStatistic> data, DateTime start, DateTime end, out IStatistic mean)
    {
        var values = data.OfType<ResponseTimeStatistic>()
            .Where(d => !double.IsNaN(d.Milliseconds) && d.LogDateTime > start && d.LogDateTime <= end)
            .Select(d => d.Milliseconds)
            .ToList();

        mean = new ResponseTimeStatistic { LogDateTime = logDateTime, Milliseconds = values.Count > 0 ? values.Average() : double.NaN };
        return values.Count > 0;
    }
}
