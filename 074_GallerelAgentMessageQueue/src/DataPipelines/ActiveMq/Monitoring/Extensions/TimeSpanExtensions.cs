/*
 * Turns a TimeSpan into readable text such as "1 day, 2 hours, 500.2 milliseconds", and truncates
 * a TimeSpan to its leading units. ToReadableString builds one "value+unit " piece for each
 * nonzero component and gets the unit words from GetDisplayFormatName. CleanEnd then trims the
 * single separator left after the last piece. Floor works on the absolute value and keeps the
 * largest nonzero unit plus as many smaller units as the precision asks for.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;

public static class TimeSpanExtensions
{

    /// <summary>
    /// Full spells out every unit with plurals. Short abbreviates every unit except days. Minimal
    /// appends a letter, or "ms", with no space. None prints bare numbers.
    /// </summary>
    public enum DisplayFormat
    {
        Full,
        Short,
        Minimal,
        None
    }

    /// <summary>
    /// Each component is tested on the absolute span but printed from span itself, so a negative
    /// span shows negative numbers. fractionsDecimals caps how many digits of the millisecond
    /// fraction are kept; the digits are truncated, not rounded.
    /// </summary>
    public static string ToReadableString(this TimeSpan span, int fractionsDecimals = 1, DisplayFormat displayFormat = DisplayFormat.Full)
    {
        var formatted = string.Empty;

        var tsa = span.Duration();

        if (fractionsDecimals > 0)
        {
            var fraction = span.TotalMilliseconds;
            // ToString uses the invariant culture, so the decimal separator is always a
            // point. Then 1500.25 ms yields "25", one decimal keeps "2", giving
            // "500.2".
            var fractions = fraction.ToString(CultureInfo.InvariantCulture).Split('.');
            if (fractions.Length > 1)
            {
                var fractionsString = fractions[1];
                if (fractionsString.Length > 0)
                {
                    // If the fraction has fewer digits than requested, all of its digits are used,
                    // so Substring cannot run past the end.
                    if (fractionsString.Length < fractionsDecimals)
                        fractionsDecimals = fractionsString.Length;

                    var check = fractionsString.Substring(0, fractionsDecimals);
                    // A fraction that truncates to all zeros is dropped, and whole milliseconds
                    // are used below instead.
                    if (!check.All(c => c == '0'))
                        formatted = $"{tsa.Milliseconds:0}.{check}";
                }
            }
        }

        if (formatted == string.Empty)
        {
            formatted = (tsa.Milliseconds > 0) ? $"{tsa.Milliseconds:0}" : string.Empty;
        }

        var days = (tsa.Days > 0) ? $"{span.Days:0}{GetDisplayFormatName(span, displayFormat, FD.Day)} " : string.Empty;
        var hours = (tsa.Hours > 0) ? $"{span.Hours:0}{GetDisplayFormatName(span, displayFormat, FD.Hour)} " : string.Empty;
        var minutes = (tsa.Minutes > 0) ? $"{span.Minutes:0}{GetDisplayFormatName(span, displayFormat, FD.Minute)} " : string.Empty;
        var seconds = (tsa.Seconds > 0) ? $"{span.Seconds:0}{GetDisplayFormatName(span, displayFormat, FD.Second)} " : string.Empty;
        // In Full and Short every unit name ends with a comma, so the pieces read "1 day, 2 hours,
        // ". Only the final ", " is left for CleanEnd to remove.
        formatted = $"{days}{hours}{minutes}{seconds}{((formatted != string.Empty) ? formatted + GetDisplayFormatName(span, displayFormat, FD.Millisecond) + " " : string.Empty)}";

        formatted = CleanEnd(formatted);

        // This runs when every part was zero, including sub-millisecond spans whose fraction
        // truncated to zeros. For example, 0.0003 ms with one decimal gives the fraction "0", so
        // the result becomes "0 seconds", "0 sec", "0s" or "0".
        if (string.IsNullOrEmpty(formatted))
        {
            // TimeSpan.Zero has 0 seconds, which is not 1, so the unit name is plural in Full.
            formatted = "0" + GetDisplayFormatName(TimeSpan.Zero, displayFormat, FD.Second);
            formatted = CleanEnd(formatted);
        }

        return formatted;
    }

    /// <summary>
    /// Removes one trailing ",", ", " or " ". The zero fallback has no trailing space, so it is the
    /// only caller that reaches the first branch.
    /// </summary>
    private static string CleanEnd(string formatted)
    {
        if (formatted.EndsWith(","))
        {
            formatted = formatted.Substring(0, formatted.Length - 1);
        }
        else if (formatted.EndsWith(", "))
        {
            formatted = formatted.Substring(0, formatted.Length - 2);
        }
        else if (formatted.EndsWith(" "))
        {
            formatted = formatted.Substring(0, formatted.Length - 1);
        }
        return formatted;
    }

    private enum FD
    {
        Day,
        Hour,
        Minute,
        Second,
        Millisecond
    }

    /// <summary>
    /// The plural form is used unless the signed component equals exactly 1, so 1 hour is singular
    /// and -1 hour is plural. None, or any case not matched, gets an empty suffix.
    /// </summary>
    private static string GetDisplayFormatName(TimeSpan span, DisplayFormat displayFormat, FD fd)
    {
        switch(fd)
        {
            case FD.Day:
                if (displayFormat == DisplayFormat.Full || displayFormat == DisplayFormat.Short)
                    return $" day{((span.Days == 1) ? string.Empty : "s")},";
                else if (displayFormat == DisplayFormat.Minimal)
                    return $"d";

                break;
            case FD.Hour:
                if (displayFormat == DisplayFormat.Full)
                    return $" hour{((span.Hours == 1) ? string.Empty : "s")},";
                else if (displayFormat == DisplayFormat.Short)
                    return $" hr{((span.Hours == 1) ? string.Empty : "s")},";
                else if (displayFormat == DisplayFormat.Minimal)
                    return $"h";
                break;
            case FD.Minute:
                if (displayFormat == DisplayFormat.Full)
                    return $" minute{((span.Minutes == 1) ? string.Empty : "s")},";
                else if (displayFormat == DisplayFormat.Short)
                    return $" min,";
                else if (displayFormat == DisplayFormat.Minimal)
                    return $"m";
                break;
            case FD.Second:
                if (displayFormat == DisplayFormat.Full)
                    return $" second{((span.Seconds == 1) ? string.Empty : "s")},";
                else if (displayFormat == DisplayFormat.Short)
                    return $" sec,";
                else if (displayFormat == DisplayFormat.Minimal)
                    return $"s";
                break;
            case FD.Millisecond:
                if (displayFormat == DisplayFormat.Full)
                    return $" millisecond{((span.Milliseconds == 1) ? string.Empty : "s")},";
                else if (displayFormat == DisplayFormat.Short)
                    return $" ms,";
                else if (displayFormat == DisplayFormat.Minimal)
                    return $"ms";
                break;
        }
        return string.Empty;
    }

    /// <summary>
    /// precision is how many units below the largest nonzero one are kept, in the order hours,
    /// minutes, seconds, milliseconds, then sub-millisecond ticks. Precision 0 keeps only the
    /// leading unit. Duration drops the sign, so the result is never negative.
    /// </summary>
    public static TimeSpan Floor(this TimeSpan timeSpan, int precision = 0)
    {
        var ticks = timeSpan.Duration();
        var hours = ticks.Hours;
        var mins = ticks.Minutes;
        var secs = ticks.Seconds;
        var mills = ticks.Milliseconds;

        // ticks2 is the sub-millisecond remainder, which the whole-millisecond parts cannot
        // express.
        var ticks2 = ticks.Subtract(new TimeSpan(ticks.Days, hours, mins, secs, mills));

        // Example: 1 d 2 h 3 min with precision 1 sets hours to 0 so they survive the subtraction,
        // then subtracts minutes, seconds, milliseconds and ticks2, leaving 1 d 2 h. Precision 5
        // or more keeps everything.
        if ((int)ticks.TotalDays > 0)
        {
            if (precision > 0) hours = 0;
            if (precision > 1) mins = 0;
            if (precision > 2) secs = 0;
            if (precision > 3) mills = 0;
            if (precision < 5) ticks = ticks.Subtract(ticks2);
            // A unit set to zero above is kept in the result; every unit still nonzero is removed.
            ticks = ticks.Subtract(new TimeSpan(0, hours, mins, secs, mills));
        }
        else if ((int)ticks.TotalHours > 0)
        {
            if (precision > 0) mins = 0;
            if (precision > 1) secs = 0;
            if (precision > 2) mills = 0;
            if (precision < 4) ticks = ticks.Subtract(ticks2);
            ticks = ticks.Subtract(new TimeSpan(0, 0, mins, secs, mills));
        }
        else if ((int)ticks.TotalMinutes > 0)
        {
            if (precision > 0) secs = 0;
            if (precision > 1) mills = 0;
            if (precision < 3) ticks = ticks.Subtract(ticks2);
            ticks = ticks.Subtract(new TimeSpan(0, 0, 0, secs, mills));
        }
        else if ((int)ticks.TotalSeconds > 0)
        {
            if (precision > 0) mills = 0;
            if (precision < 2) ticks = ticks.Subtract(ticks2);
            ticks = ticks.Subtract(new TimeSpan(0, 0, 0, 0, mills));
        }
        else if ((int)ticks.TotalMilliseconds > 0 && precision < 1)
        {
            ticks = ticks.Subtract(ticks2);
        }
        return ticks;
    }
}
