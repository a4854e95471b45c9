/*
 * Holds a receive location's start and stop schedule with the time-zone text stored beside it, and
 * converts a schedule value to UTC. ToUtc resolves the zone through FindTimeZone. That lookup
 * tries the system id and then a display or standard name, and falls back to the machine's local
 * zone when the text is blank.
 */
using System;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
	/// <summary>
	/// Receive location schedule window configured in the BizTalk Server Administration console.
	/// The BizTalk database stores wall-clock date/time values together with a .NET time-zone id.
	/// </summary>
	public class ReceiveLocationSchedule
	{
		/// <summary>
		/// HasDates is true when either the start date or the stop date is enabled.
		/// </summary>
		public bool HasDates => this.StartEnabled || this.StopEnabled;
		public bool StartEnabled { get; set; }
		public DateTime Start { get; set; }
		public bool StopEnabled { get; set; }
		public DateTime Stop { get; set; }
		public string TimeZone { get; set; }

		/// <summary>
		/// If true, an ambiguous or invalid local time during a DST transition is resolved using the
		/// time zone rules (e.g. the fall-back hour is treated as the first occurrence). If false, the
		/// date/time is converted using the fixed base offset only.
		/// </summary>
		public bool AutoAdjustToDaylightSaving { get; set; } = true;

		/// <summary>
		/// Converts a configured schedule date/time to UTC using the time zone stored in BizTalk.
		/// </summary>
		public DateTime? ToUtc(DateTime value)
		{
			TimeZoneInfo zone = FindTimeZone(this.TimeZone);

			// A zone that cannot be resolved yields null rather than an exception, so callers must
			// handle a missing UTC value.
			if (zone == null)
			{
				return null;
			}

			// Clearing the Kind makes ConvertTimeToUtc treat the value as wall-clock time in zone;
			// a Local or Utc Kind that did not match the zone would make it throw
			// ArgumentException.
			DateTime local = DateTime.SpecifyKind(value, DateTimeKind.Unspecified);

			// A time skipped by a daylight-saving jump is invalid and would make ConvertTimeToUtc
			// throw, so it takes the base-offset path below, as does any value when the switch is
			// off.
			if (this.AutoAdjustToDaylightSaving && !zone.IsInvalidTime(local))
			{
				return TimeZoneInfo.ConvertTimeToUtc(local, zone);
			}

			// Subtracts only the standard offset, ignoring daylight saving: with a base offset of
			// +01:00, 10:00 gives 09:00 UTC and a skipped 02:30 gives 01:30 UTC.
			return DateTime.SpecifyKind(local - zone.BaseUtcOffset, DateTimeKind.Utc);
		}

		/// <summary>
		/// Returns TimeZoneInfo.Local for blank text, then the zone with a matching system id, then
		/// the first system zone whose display or standard name matches without regard to case, and
		/// null when none match. Exceptions for unknown or invalid zones are caught so the name
		/// search still runs.
		/// </summary>
		internal static TimeZoneInfo FindTimeZone(string timeZone)
		{
			if (string.IsNullOrWhiteSpace(timeZone))
			{
				return TimeZoneInfo.Local;
			}

			try
			{
				return TimeZoneInfo.FindSystemTimeZoneById(timeZone.Trim());
			}
			catch (TimeZoneNotFoundException)
			{
			}
			catch (InvalidTimeZoneException)
			{
			}

			// Fall back to matching the display name or standard name.
			return TimeZoneInfo.GetSystemTimeZones()
				.FirstOrDefault(z =>
					string.Equals(z.DisplayName, timeZone.Trim(), StringComparison.OrdinalIgnoreCase)
					|| string.Equals(z.StandardName, timeZone.Trim(), StringComparison.OrdinalIgnoreCase));
		}
	}
}
