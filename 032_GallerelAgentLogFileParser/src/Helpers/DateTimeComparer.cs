namespace Gallerel.Agent.LogFileParser.Helpers;

/// <summary>
/// Compares two points in time after cutting both down to the given precision.
/// </summary>
public class DateTimeComparer(DateTimeComparer.Precision precision) : IComparer<DateTimeOffset>
{
    public enum Precision
    {
        Milliseconds
    }

    public int Compare(DateTimeOffset x, DateTimeOffset y)
    {
        var ticks = precision switch
        {
            Precision.Milliseconds => TimeSpan.TicksPerMillisecond,
            _ => throw new ArgumentOutOfRangeException(nameof(precision))
        };

        return (x.UtcTicks - x.UtcTicks % ticks).CompareTo(y.UtcTicks - y.UtcTicks % ticks);
    }
}
