/*
 * Formats time spans as readable text and cuts them down to a unit. ToReadableString returns early
 * for three single-expression formats. For the others it lists each nonzero day, hour, minute,
 * second and millisecond part of the absolute span with a label from GetDisplayFormatName, strips
 * the trailing separator with CleanEnd and adds a minus sign for negative spans. The two Floor
 * overloads drop everything below a chosen unit: one always to whole minutes, the other relative
 * to the largest unit present.
 */
namespace Gallerel.Libraries.Common.Generic;

using System;
using System.Globalization;
using System.Linq;

public static class TimeSpans
{
    /// <summary>
    /// These are the layouts for ToReadableString. For 1 day 2 hours 3 minutes, Full gives "1 day,
    /// 2 hours, 3 minutes", Short gives "1 day, 2 hrs, 3 min" and Minimal gives "1d 2h 3m".
    /// </summary>
    public enum DisplayFormat
    {
        Full,
        Short,
        Minimal,
        /// <summary>
        /// None has no labels, only numbers separated by spaces, such as "1 2 3" for the same span.
        /// </summary>
        None,
        // clock form, hours:minutes:seconds
        HoursMinutesSeconds,
        // the largest whole unit alone, a year being 365 days
        Years,
        // the whole span in milliseconds, e.g. "1500.5 ms"
        Total_Milliseconds,
        /// <summary>
        /// Each alias shares its target's value and renders exactly like it; Milliseconds, for
        /// instance, is Full and does not select Total_Milliseconds.
        /// </summary>
        Classic = Full,
        Display = Short,
        Long = Full,
        Verbose = Full,
        TwoWords = Full,
        Concatenate = Minimal,
        Days = Short,
        Milliseconds = Full
    }

    /// <summary>
    /// Selects which unit label GetDisplayFormatName returns.
    /// </summary>
    private enum FD
    {
        Day,
        Hour,
        Minute,
        Second,
        Millisecond
    }

    // DoubleTimeSpanValuesToShow > 0 keeps only that many leading values, e.g. 1 gives "1 day" for 1 day 2 hours.
    public static string ToReadableString(this TimeSpan span, int fractionsDecimals = 1, DisplayFormat displayFormat = DisplayFormat.Full, int DoubleTimeSpanValuesToShow = 0)
    {
        if (displayFormat == DisplayFormat.HoursMinutesSeconds)
        {
            // Hours are not wrapped at 24, so 1 day 2 h 3 min 4 s becomes "26:03:04". The sign
            // comes from the span, the fields come from its absolute value, and fractionsDecimals
            // is not used.
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}:{3:00}", span < TimeSpan.Zero ? "-" : string.Empty, (int)span.Duration().TotalHours, span.Duration().Minutes, span.Duration().Seconds);
        }

        if (displayFormat == DisplayFormat.Years)
        {
            var duration = span.Duration();
            // Picks the largest nonzero unit, truncated, and counts a year as 365 days. So 400
            // days gives "1 year", 3 h 20 min gives "3 hours", and anything under one second gives
            // "0 seconds".
            var (value, unit) = duration.TotalDays >= 365 ? ((int)(duration.TotalDays / 365), "year") : duration.Days > 0 ? (duration.Days, "day") : duration.Hours > 0 ? (duration.Hours, "hour") : duration.Minutes > 0 ? (duration.Minutes, "minute") : (duration.Seconds, "second");
            return $"{(span < TimeSpan.Zero ? "-" : string.Empty)}{value} {unit}{(value == 1 ? string.Empty : "s")}";
        }

        if (displayFormat == DisplayFormat.Total_Milliseconds)
        {
            // Negative spans keep their sign; 1234.5678 ms with two decimals prints "1234.57 ms",
            // and a negative decimal count is treated as 0.
            return Math.Round(span.TotalMilliseconds, Math.Max(0, fractionsDecimals)).ToString(CultureInfo.InvariantCulture) + " ms";
        }

        if (DoubleTimeSpanValuesToShow > 0)
        {
            // Formats once without the limit and keeps the first N pieces split on ", ". Only Full
            // and Short separate pieces that way, so Minimal and None come back whole. With N = 2,
            // 1 day 2 hours 3 minutes gives "1 day, 2 hours".
            var values = span.ToReadableString(fractionsDecimals, displayFormat).Split(new[] { ", " }, StringSplitOptions.None);
            return string.Join(", ", values.Take(DoubleTimeSpanValuesToShow));
        }

        string formatted = string.Empty;
        // Units are taken from the absolute value, and the sign is added back at the end.
        TimeSpan time = span.Duration();

        if (fractionsDecimals > 0)
        {
            // The digits after the point of the total milliseconds are the sub-millisecond part.
            // They are cut, not rounded, to fractionsDecimals digits, so 2.25 ms with one decimal
            // becomes "2.2".
            string[] s = span.TotalMilliseconds.ToString(CultureInfo.InvariantCulture).Split('.');

            if (s.Length > 1)
            {
                string fractionsSzero = s[1];

                if (fractionsSzero.Length > 0)
                {
                    //create a string of only the desired fractions
                    //NOTE: TimeSpan max is "0.9999999s" thus we can have max ToString() of length 7
                    if (fractionsSzero.Length < fractionsDecimals)
                    {
                        fractionsDecimals = fractionsSzero.Length;
                    }

                    string fractions = fractionsSzero.Substring(0, fractionsDecimals);

                    // A fraction made only of zeros is dropped, which leaves the whole
                    // milliseconds.
                    if (!fractions.All(c => c == '0'))
                    {
                        formatted = string.Format("{0:0}.{1}", time.Milliseconds, fractions);
                    }
                }
            }
        }

        if (formatted == string.Empty)
        {
            formatted = time.Milliseconds > 0 ? $"{time.Milliseconds:0}" : string.Empty;
        }

        // Zero units are left out, and each kept unit is written as value, label and a space. The
        // string therefore ends in ", " for Full and Short, or in " " otherwise.
        formatted = $"{(time.Days > 0 ? string.Format("{0:0}{1} ", time.Days, GetDisplayFormatName(time, displayFormat, FD.Day)) : string.Empty)}{(time.Hours > 0 ? string.Format("{0:0}{1} ", time.Hours, GetDisplayFormatName(time, displayFormat, FD.Hour)) : string.Empty)}{(time.Minutes > 0 ? string.Format("{0:0}{1} ", time.Minutes, GetDisplayFormatName(time, displayFormat, FD.Minute)) : string.Empty)}{(time.Seconds > 0 ? string.Format("{0:0}{1} ", time.Seconds, GetDisplayFormatName(time, displayFormat, FD.Second)) : string.Empty)}{(formatted != string.Empty ? string.Format("{0}{1} ", formatted, GetDisplayFormatName(time, displayFormat, FD.Millisecond)) : string.Empty)}";
        formatted = CleanEnd(formatted);

        if (string.IsNullOrEmpty(formatted))
        {
            // A span that shows nothing, such as zero or under one millisecond without fractions,
            // becomes "0 seconds", "0 sec" or "0s", with no minus sign.
            formatted = "0" + GetDisplayFormatName(TimeSpan.Zero, displayFormat, FD.Second);
            formatted = CleanEnd(formatted);
        }
        else if (span < TimeSpan.Zero)
        {
            formatted = "-" + formatted;
        }

        return formatted;
    }

    /// <summary>
    /// Removes one trailing separator; ", " is tested before " " so that a space-only check does
    /// not leave the comma behind.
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

    /// <summary>
    /// In Full and Short, labels carry a leading space and a trailing comma; in Minimal they are
    /// bare suffixes, and any other format gets an empty label. The plural depends on whether that
    /// unit's component of the given span is 1.
    /// </summary>
    private static string GetDisplayFormatName(TimeSpan span, DisplayFormat displayFormat, FD fd)
    {
        switch (fd)
        {
            case FD.Day:
                if (displayFormat == DisplayFormat.Full || displayFormat == DisplayFormat.Short)
                {
                    return $" day{(span.Days == 1 ? string.Empty : "s")},";
                }
                else if (displayFormat == DisplayFormat.Minimal)
                {
                    return "d";
                }

                break;
            case FD.Hour:
                if (displayFormat == DisplayFormat.Full)
                {
                    return $" hour{(span.Hours == 1 ? string.Empty : "s")},";
                }
                else if (displayFormat == DisplayFormat.Short)
                {
                    return $" hr{(span.Hours == 1 ? string.Empty : "s")},";
                }
                else if (displayFormat == DisplayFormat.Minimal)
                {
                    return "h";
                }

                break;
            case FD.Minute:
                if (displayFormat == DisplayFormat.Full)
                {
                    return $" minute{(span.Minutes == 1 ? string.Empty : "s")},";
                }
                else if (displayFormat == DisplayFormat.Short)
                {
                    // Unlike days and hours, the Short labels for minutes, seconds and
                    // milliseconds have no plural form.
                    return " min,";
                }
                else if (displayFormat == DisplayFormat.Minimal)
                {
                    return "m";
                }

                break;
            case FD.Second:
                if (displayFormat == DisplayFormat.Full)
                {
                    return $" second{(span.Seconds == 1 ? string.Empty : "s")},";
                }
                else if (displayFormat == DisplayFormat.Short)
                {
                    return " sec,";
                }
                else if (displayFormat == DisplayFormat.Minimal)
                {
                    return "s";
                }

                break;
            case FD.Millisecond:
                if (displayFormat == DisplayFormat.Full)
                {
                    return $" millisecond{(span.Milliseconds == 1 ? string.Empty : "s")},";
                }
                else if (displayFormat == DisplayFormat.Short)
                {
                    return " ms,";
                }
                else if (displayFormat == DisplayFormat.Minimal)
                {
                    return "ms";
                }

                break;
        }

        return string.Empty;
    }

    /// <summary>
    /// The part a span is floored to.
    /// </summary>
    public enum TimeSpanParts
    {
        Minutes
    }

    /// <summary>
    /// Drops what lies below the part: 1 h 4 min 50 s floored to minutes is 1 h 4 min.
    /// </summary>
    public static TimeSpan Floor(this TimeSpan timeSpan, TimeSpanParts part)
    {
        // Minutes is the only part, so the span is always cut to whole minutes. Because the
        // remainder keeps the sign of the ticks, negative spans move toward zero: -1 min 30 s
        // becomes -1 min.
        return TimeSpan.FromTicks(timeSpan.Ticks - timeSpan.Ticks % TimeSpan.TicksPerMinute);
    }

    /// <summary>
    /// Works on the absolute value, so the result is never negative. It keeps the largest nonzero
    /// unit plus as many units below it as precision says, so 2 days 5 h 30 min with precision 1
    /// gives 2 days 5 h.
    /// </summary>
    public static TimeSpan Floor(this TimeSpan timeSpan, int precision = 0)
    {
        TimeSpan timeSpanDuration = timeSpan.Duration(); // use abs value
        var hours = timeSpanDuration.Hours;
        var min = timeSpanDuration.Minutes;
        var sec = timeSpanDuration.Seconds;
        var millisec = timeSpanDuration.Milliseconds;
        // These are the ticks below one whole millisecond, which each branch keeps only at its
        // highest precision.
        TimeSpan lowerTimeBoundary = timeSpanDuration.Subtract(new TimeSpan(timeSpanDuration.Days, hours, min, sec, millisec));

        // The branch is chosen by the largest nonzero unit, and precision counts how many smaller
        // units survive.
        if ((int)timeSpanDuration.TotalDays > 0)
        {
            //cut hours, min, sec and ms if required by given precision
            if (precision > 0)
            {
                // Zeroing a component means it is not subtracted below, so it survives in the
                // result.
                hours = 0;
            }

            if (precision > 1)
            {
                min = 0;
            }

            if (precision > 2)
            {
                sec = 0;
            }

            if (precision > 3)
            {
                millisec = 0;
            }

            // Sub-millisecond ticks stay only when precision reaches 5, one more than the four
            // units below days.
            if (precision < 5)
            {
                timeSpanDuration = timeSpanDuration.Subtract(lowerTimeBoundary);
            }

            timeSpanDuration = timeSpanDuration.Subtract(new TimeSpan(0, hours, min, sec, millisec));
        }
        else if ((int)timeSpanDuration.TotalHours > 0)
        {
            //cut min, sec and ms if required by given precision
            if (precision > 0)
            {
                min = 0;
            }

            if (precision > 1)
            {
                sec = 0;
            }

            if (precision > 2)
            {
                millisec = 0;
            }

            if (precision < 4)
            {
                timeSpanDuration = timeSpanDuration.Subtract(lowerTimeBoundary);
            }

            timeSpanDuration = timeSpanDuration.Subtract(new TimeSpan(0, 0, min, sec, millisec));
        }
        else if ((int)timeSpanDuration.TotalMinutes > 0)
        {
            //cut sec and ms if required by given precision
            if (precision > 0)
            {
                sec = 0;
            }

            if (precision > 1)
            {
                millisec = 0;
            }

            if (precision < 3)
            {
                timeSpanDuration = timeSpanDuration.Subtract(lowerTimeBoundary);
            }

            timeSpanDuration = timeSpanDuration.Subtract(new TimeSpan(0, 0, 0, sec, millisec));
        }
        else if ((int)timeSpanDuration.TotalSeconds > 0)
        {
            //cut ms if required by given precision
            if (precision > 0)
            {
                millisec = 0;
            }

            if (precision < 2)
            {
                timeSpanDuration = timeSpanDuration.Subtract(lowerTimeBoundary);
            }

            timeSpanDuration = timeSpanDuration.Subtract(new TimeSpan(0, 0, 0, 0, millisec));
        }
        else if ((int)timeSpanDuration.TotalMilliseconds > 0)
        {
            if (precision < 1)
            {
                timeSpanDuration = timeSpanDuration.Subtract(lowerTimeBoundary);
            }
        }

        // A span under one millisecond matches no branch and comes back as its absolute value,
        // unchanged.
        return timeSpanDuration;
    }
}
