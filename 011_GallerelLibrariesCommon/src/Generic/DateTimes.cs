using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Common.Generic;

/// <summary>
/// Some date time utilities.
/// </summary>
public static class DateTimes
{

    /// <summary>
    /// Defines the start of a unit.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="unit"></param>
    /// <returns></returns>
    public static DateTime StartOf(this DateTime dateTime, Unit unit)
    {
        int year = dateTime.Year;
        int month = dateTime.Month;
        int day = dateTime.Day;
        int hour = dateTime.Hour;
        int minute = dateTime.Minute;
        int second = dateTime.Second;
        int millisecond = dateTime.Millisecond;
        if (unit == Unit.WeekISO)
        {
            // The week starts on Monday, the time is cleared and the original Kind is kept.
            DateTime dateTime2 = dateTime.StartOfWeek(DayOfWeek.Monday);
            year = dateTime2.Year;
            month = dateTime2.Month;
            day = dateTime2.Day;
            return new DateTime(year, month, day, 0, 0, 0, 0, dateTime.Kind);
        }
        else if (unit == Unit.Each15Min || unit == Unit.Each5Min)
        {
            // This floors to the bucket start, e.g. 10:37 gives 10:30 for Each15Min and 10:35 for
            // Each5Min. Seconds and milliseconds are cleared.
            if (unit == Unit.Each15Min)
                minute = minute - (minute % 15);
            else if (unit == Unit.Each5Min)
                minute = minute - (minute % 5);
            else
                throw new NotImplementedException($"Could not find any case for {unit}");

            return new DateTime(year, month, day, hour, minute, 0, 0, dateTime.Kind);
        }
        else
        {
            // For example, Quarter on 14 August starts on 1 July.
            if (unit == Unit.Year)
                month = 1;
            else if (unit == Unit.Quarter)
                month = dateTime.Month.StartMonthOfQuarter();

            // These checks rely on Unit's numeric order from coarse to fine, so each unit clears
            // every field finer than itself. WeekISO and the minute buckets never reach here.
            if (unit <= Unit.Month)
                day = 1;
            if (unit <= Unit.Day)
                hour = 0;
            if (unit <= Unit.Hour)
                minute = 0;
            if (unit <= Unit.Minute)
                second = 0;
            if (unit <= Unit.Second)
                millisecond = 0;
            // Rebuilding from fields drops ticks below one millisecond, even for Unit.Millisecond.
            return new DateTime(year, month, day, hour, minute, second, millisecond, dateTime.Kind);
        }
    }

    /// <summary>
    /// Defines the end of unit.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="unit"></param>
    /// <returns></returns>
    public static DateTime EndOf(this DateTime dateTime, Unit unit = Unit.Day)
    {
        int year = dateTime.Year;
        int month = dateTime.Month;
        int day = dateTime.Day;
        int hour = dateTime.Hour;
        int minute = dateTime.Minute;
        int second = dateTime.Second;
        int millisecond = dateTime.Millisecond;
        if (unit == Unit.WeekISO)
        {
            // The week ends at Sunday's last tick, matching the Monday start in StartOf.
            DateTime dateTime2 = dateTime.EndOfWeek(DayOfWeek.Sunday);
            year = dateTime2.Year;
            month = dateTime2.Month;
            day = dateTime2.Day;
            DateTime dateTime3 = new DateTime(year, month, day, 23, 59, 59, 999, dateTime.Kind);
            return dateTime3.AddTicks(9999L);
        }
        else if (unit == Unit.Each15Min || unit == Unit.Each5Min)
        {
            if (unit == Unit.Each15Min)
            {
                // This floors to the bucket start and then adds its last minute, e.g. 10:37 gives
                // 10:44:59.9999999.
                minute = minute - (minute % 15);
                minute = minute + 14;
            }
            else if (unit == Unit.Each5Min)
            {
                // For example, 10:37 gives 10:39:59.9999999.
                minute = minute - (minute % 5);
                minute = minute + 4;
            }
            else
                throw new NotImplementedException($"Could not find any case for {unit}");

            DateTime dateTime2 = new DateTime(year, month, day, hour, minute, 59, 999, dateTime.Kind);
            return dateTime2.AddTicks(9999L);
        }
        else
        {
            if (unit == Unit.Year)
                month = 12;
            else if (unit == Unit.Quarter)
                month = dateTime.Month.EndMonthOfQuarter();

            // This runs after the month is settled so the day count fits it, e.g. Quarter in
            // February moves to March with 31 days, and Year gives 31 December.
            if (unit <= Unit.Month)
                day = DateTime.DaysInMonth(year, month);
            if (unit <= Unit.Day)
                hour = 23;
            if (unit <= Unit.Hour)
                minute = 59;
            if (unit <= Unit.Minute)
                second = 59;
            if (unit <= Unit.Second)
                millisecond = 999;

            DateTime dateTime3 = new DateTime(year, month, day, hour, minute, second, millisecond, dateTime.Kind);
            // 999 ms plus 9999 ticks of 100 ns reaches the last tick of the unit, e.g. Day ends at
            // 23:59:59.9999999. For Millisecond the kept millisecond is closed the same way.
            return dateTime3.AddTicks(9999L);
        }
    }

    /// <summary>
    /// Month is assumed to be 1 to 12, e.g. 8 gives 7 here and 9 in EndMonthOfQuarter.
    /// </summary>
    private static int StartMonthOfQuarter(this int month)
    {
        if (month <= 3)
            return 1;
        if (month <= 6)
            return 4;
        return month <= 9 ? 7 : 10;
    }

    private static int EndMonthOfQuarter(this int month)
    {
        if (month <= 3)
            return 3;
        if (month <= 6)
            return 6;
        return month <= 9 ? 9 : 12;
    }

    private static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
    {
        // DayOfWeek runs from Sunday = 0 to Saturday = 6, so a Sunday with a Monday start gives
        // -1, which wraps to 6 days back.
        int num = dt.DayOfWeek - startOfWeek;
        if (num < 0)
            num += 7;

        // .Date drops the time of day and keeps the Kind.
        return dt.AddDays(-1 * num).Date;
    }

    private static DateTime EndOfWeek(this DateTime dt, DayOfWeek endOfWeek)
    {
        // With Sunday = 0 as the end, a Wednesday gives -3, which wraps to 4 days ahead. A Sunday
        // stays put.
        int num = endOfWeek - dt.DayOfWeek;
        if (num < 0)
            num += 7;

        return dt.AddDays(num).Date;
    }

    /// <summary>
    /// Converts a <see cref="DateTime"/> to a <see cref="String"/> formatted according to the <see cref="CultureInfo"/> supplied.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="cultureInfoName"></param>
    /// <returns></returns>
    public static string ToFormattedDateTime(this DateTime dateTime, string cultureInfoName)
    {
        CultureInfo cultureInfo = cultureInfoName.ToCultureInfo();
        // This uses the culture's general date and time pattern, without milliseconds.
        string str = dateTime.ToString(cultureInfo.DateTimeFormat);
        return str;
    }

    /// <summary>
    /// Converts a <see cref="DateTimeOffset"/> to a <see cref="String"/> formatted according to the <see cref="CultureInfo"/> supplied.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="cultureInfoName"></param>
    /// <returns></returns>
    public static string ToFormattedDateTime(this DateTimeOffset dateTime, string cultureInfoName)
    {
        CultureInfo cultureInfo = cultureInfoName.ToCultureInfo();
        string str = dateTime.ToString(cultureInfo.DateTimeFormat);
        return str;
    }

    /// <summary>
    /// Tries to compare two nullable DateTime objects, with the option to ignore the DateTime Kind.
    /// </summary>
    /// <remarks>
    /// Defaults to ignoring the kind of the DateTime objects.
    /// </remarks>
    /// <param name="firstDateTime"></param>
    /// <param name="secondDateTime"></param>
    /// <param name="ignoreKind">Defaults to true if not specified</param>
    /// <returns></returns>
    public static bool Compare(DateTime? firstDateTime, DateTime? secondDateTime, bool ignoreKind = true)
    {
        if (!firstDateTime.HasValue && !secondDateTime.HasValue)
            return true;

        // Exactly one value is null here, so they differ.
        if (firstDateTime.HasValue != secondDateTime.HasValue)
            return false;

        DateTime one = firstDateTime.Value;
        DateTime two = secondDateTime.Value;

        if (ignoreKind)
        {
            // Both values get the same Kind, so only the tick counts decide equality.
            one = new DateTime(firstDateTime.Value.Ticks, DateTimeKind.Utc);
            two = new DateTime(secondDateTime.Value.Ticks, DateTimeKind.Utc);
        }

        return one == two;
    }

    /// <summary>
    /// Converts a <see cref="DateTime"/> to a <see cref="String"/> formatted according to the <see cref="CultureInfo"/> supplied, including an optional milliseconds delimiter (.fff).
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="cultureInfoName"></param>
    /// <param name="includeMilliseconds"></param>
    /// <returns></returns>
    public static string ToFormattedDateTime(this DateTime dateTime, string cultureInfoName, bool includeMilliseconds)
    {
        if (!includeMilliseconds)
            return dateTime.ToFormattedDateTime(cultureInfoName);

        var cultureInfo = cultureInfoName.ToCultureInfo();

        var longTimePatternWithMilliseconds = LongTimePatternWithMilliseconds(cultureInfo);

        // Date and time are formatted separately and joined with a space, both using the given
        // culture's separators.
        var val = $"{dateTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern, cultureInfo)} {dateTime.ToString(longTimePatternWithMilliseconds, cultureInfo)}";

        return val;
    }

    private static string LongTimePatternWithMilliseconds(CultureInfo cultureInfo)
    {
        var val = cultureInfo.DateTimeFormat.LongTimePattern;

        // ":ss" is tried before ":s" so "HH:mm:ss" becomes "HH:mm:ss.fff" and not ":s.fffs". A
        // pattern with no ":s" gets no milliseconds.
        val = Regex.Replace(val, "(:ss|:s)", "$1.fff");

        return val;
    }

    /// <summary>
    /// Converts a <see cref="DateTimeOffset"/> to a <see cref="String"/> formatted according to the <see cref="CultureInfo"/> supplied, including an optional milliseconds delimiter (.fff) and time zone offset (e.g., +02:00).
    /// </summary>
    /// <param name="dateTime"></param>
    /// <param name="cultureInfoName">Example designators: en-GB, sv-SE</param>
    /// <param name="includeMilliseconds"></param>
    /// <returns>Example output: sv-SE -> 2023-09-20 04:49:38.652 +02:00.</returns>
    public static string ToFormattedDateTime(this DateTimeOffset dateTime, string cultureInfoName, bool includeMilliseconds)
    {
        if (!includeMilliseconds)
            return dateTime.ToFormattedDateTime(cultureInfoName);

        var cultureInfo = cultureInfoName.ToCultureInfo();

        var longTimePatternWithMilliseconds = LongTimePatternWithMilliseconds(cultureInfo);

        // "zzz" appends the offset as signed hours and minutes, e.g. +02:00.
        var val = $"{dateTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern, cultureInfo)} {dateTime.ToString($@"{longTimePatternWithMilliseconds} zzz", cultureInfo)}";

        return val;
    }

    /// <summary>
    /// Converts a <see cref="DateTime"/> to its short date in the <see cref="CultureInfo"/> supplied, e.g. sv-SE gives 2023-09-20.
    /// </summary>
    public static string ToFormatedShortDate(this DateTime dateTime, string cultureInfoName)
    {
        var cultureInfo = cultureInfoName.ToCultureInfo();
        return dateTime.ToString(cultureInfo.DateTimeFormat.ShortDatePattern, cultureInfo);
    }

    /// <summary>
    /// Converts a <see cref="DateTime"/> to its long time in the <see cref="CultureInfo"/> supplied, e.g. en-US gives 2:30:00 PM.
    /// </summary>
    public static string ToFormattedTime(this DateTime dateTime, string cultureInfoName)
    {
        var cultureInfo = cultureInfoName.ToCultureInfo();
        return dateTime.ToString(cultureInfo.DateTimeFormat.LongTimePattern, cultureInfo);
    }

    private static CultureInfo ToCultureInfo(this string cultureInfoName) => CultureInfo.GetCultureInfo(cultureInfoName);

    /// <summary>
    /// The time units supported by <see cref="StartOf"/> and <see cref="EndOf"/>.
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// StartOf and EndOf compare these values with &lt;=, so members must stay ordered from
        /// coarsest to finest. WeekISO and the minute buckets are handled before those checks.
        /// </summary>
        Year = 0,
        Quarter = 1,
        Month = 2,
        WeekISO = 3,
        Day = 4,
        Hour = 5,
        Each15Min = 6,
        Each5Min = 7,
        Minute = 8,
        Minutes = Minute,
        Second = 9,
        Millisecond = 10,
        DAY = Day,
        SECOND = Second
    }
}
