/*
 * Works out the local-time window that a monthly interval covers, based on the clock's current
 * local date. It picks a month for the start day and then a month for the end day. Each day is
 * mapped into its month by ResolveMonthlyDay, and both bounds go through the clock's
 * LocalToInstant.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

public static class MonthlyIntervalWindowResolver
{
	public static (DateTimeOffset FromLocalTime, DateTimeOffset ToLocalTime)? ResolveMonthlyWindow(
			MonthlyInterval monthly,
			CycleClock clock)
	{
		// A zero StartDay or EndDay produces no window.
		if (monthly.StartDay == 0 || monthly.EndDay == 0)
			return null;

		var now = clock.Local;
		var year = now.Year;
		var month = now.Month;

		var daysInMonth = DateTime.DaysInMonth(year, month);

		// Determine whether we belong to "current" or "previous" month window.
		if (monthly.StartDay >= 0 || monthly.EndDay >= 0 ||
				daysInMonth + monthly.StartDay >= now.Day || daysInMonth + monthly.EndDay >= now.Day)
		{
			// For example, StartDay 1, EndDay -1 on 15 April: none of these tests hold, so the
			// start stays in April on the 1st. Because the month is unchanged, the end stays in
			// April and resolves to the 30th.
			if (monthly.StartDay < 0 || (monthly.StartDay > monthly.EndDay && monthly.EndDay > 0) || monthly.StartDay > now.Day)
				month--;
		}

		// Stepping back from January wraps to December of the previous year.
		if (month == 0)
		{
			year--;
			month = 12;
		}

		var fromDay = ResolveMonthlyDay(monthly.StartDay, DateTime.DaysInMonth(year, month));

		var fromLocal = clock.LocalToInstant(new DateTime(year, month, fromDay, 0, 0, 0));

		// Pick month for EndDay similarly.
		int tempYear2 = now.Year;
		int tempMonth2 = now.Month;
		if (month != now.Month &&
				(monthly.EndDay < 0 || (monthly.EndDay > now.Day && monthly.StartDay > now.Day)))
		{
			tempMonth2 -= 1;
		}
		if (tempMonth2 == 0)
		{
			tempYear2--;
			tempMonth2 = 12;
		}

		var toDay = ResolveMonthlyDay(monthly.EndDay, DateTime.DaysInMonth(tempYear2, tempMonth2));

		// The end bound is the last tick of the end day, so the whole end day falls inside the
		// window.
		var toLocal = clock.LocalToInstant(new DateTime(tempYear2, tempMonth2, toDay, 0, 0, 0).AddDays(1).AddTicks(-1));

		return (fromLocal, toLocal);
	}

	/// <summary>
	/// Negative days count back from the month end: -1 in a 30-day month gives 30 and -2 gives 29.
	/// Positive days are clamped, so 31 becomes 30.
	/// </summary>
	private static int ResolveMonthlyDay(int day, int daysInMonth) =>
			day <= 0 ? Math.Max(1, daysInMonth + (1 + day)) : Math.Min(day, daysInMonth);
}
