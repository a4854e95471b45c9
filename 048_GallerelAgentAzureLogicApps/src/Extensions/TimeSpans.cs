/*
 * Trims and formats TimeSpan values for display. Floor takes the absolute value of a span and
 * removes units below its largest whole unit, keeping as many of them as precision asks for.
 * ToReadableString writes a span as labelled parts from days down to milliseconds, using
 * GetDisplayFormatName for each label and CleanEnd to strip the separator after the last part.
 * Neither method holds state, so they can be chained, flooring first and formatting after.
 */
using System.Globalization;

namespace Gallerel.Agent.AzureLogicApps.Extensions
{
	/// <summary>
	/// TimeSpan floor extension method.
	/// </summary>
	public static class TimeSpans
	{
		/// <summary>
		/// Remove parts of timespan.
		/// </summary>
		/// <param name="timeSpan">TimeSpan</param>
		/// <param name="precision"></param>
		/// <returns></returns>
		public static TimeSpan Floor(this TimeSpan timeSpan, int precision = 0)
		{
			// The sign is dropped here, so the result is never negative.
			TimeSpan result = timeSpan.Duration();

			int hours = result.Hours;
			int minutes = result.Minutes;
			int seconds = result.Seconds;
			int milliseconds = result.Milliseconds;

			// floorSpan is the leftover below whole milliseconds, the remaining ticks. It is
			// removed in each branch unless precision keeps every unit down to milliseconds.
			var floorSpan = result.Subtract(new TimeSpan(result.Days, hours, minutes, seconds, milliseconds));

			// The branch is picked by the largest unit that has a whole value. Precision counts
			// how many smaller units survive: a unit set to zero is kept, because only the nonzero
			// values are subtracted at the end. Example: 1 day 2 h 3 min 4.5 s at precision 1
			// keeps hours and drops minutes, seconds and milliseconds, giving 1 day 2 h.
			if ((int)(result.TotalDays) > 0)
			{
				if (precision > 0)
				{
					hours = 0;
				}

				if (precision > 1)
				{
					minutes = 0;
				}

				if (precision > 2)
				{
					seconds = 0;
				}

				if (precision > 3)
				{
					milliseconds = 0;
				}

				if (precision < 5)
				{
					result = result.Subtract(floorSpan);
				}

				result = result.Subtract(new TimeSpan(0, hours, minutes, seconds, milliseconds));
			}
			else if ((int)(result.TotalHours) > 0)
			{
				// With hours leading, precision 0 leaves whole hours only, and 4 or more also
				// keeps the ticks.
				if (precision > 0)
				{
					minutes = 0;
				}

				if (precision > 1)
				{
					seconds = 0;
				}

				if (precision > 2)
				{
					milliseconds = 0;
				}

				if (precision < 4)
				{
					result = result.Subtract(floorSpan);
				}

				result = result.Subtract(new TimeSpan(0, 0, minutes, seconds, milliseconds));
			}
			else if ((int)(result.TotalMinutes) > 0)
			{
				if (precision > 0)
				{
					seconds = 0;
				}

				if (precision > 1)
				{
					milliseconds = 0;
				}

				if (precision < 3)
				{
					result = result.Subtract(floorSpan);
				}

				result = result.Subtract(new TimeSpan(0, 0, 0, seconds, milliseconds));
			}
			else if ((int)(result.TotalSeconds) > 0)
			{
				// With seconds leading, precision 0 gives whole seconds, 1 keeps milliseconds, and
				// 2 or more also keeps the ticks. For example, 4.5678 s at precision 1 becomes
				// 4.567 s.
				if (precision > 0)
				{
					milliseconds = 0;
				}

				if (precision < 2)
				{
					result = result.Subtract(floorSpan);
				}

				result = result.Subtract(new TimeSpan(0, 0, 0, 0, milliseconds));
			}
			else if ((int)(result.TotalMilliseconds) > 0)
			{
				// Under one second, only the ticks can go, at precision 0. A span under one
				// millisecond matches no branch and comes back unchanged apart from its sign.
				if (precision < 1)
				{
					result = result.Subtract(floorSpan);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a string containing the span formatted in a friendly format with configurable parts and decimals.
		/// </summary>
		/// <param name="span"></param>
		/// <param name="fractionsDecimals"></param>
		/// <param name="displayFormat"></param>
		/// <returns></returns>
		public static string ToReadableString(this TimeSpan span, int fractionsDecimals = 1, DisplayFormat displayFormat = DisplayFormat.Full)
		{
			string fractions = string.Empty;
			TimeSpan duration = span.Duration();

			// The fraction is taken from the text of TotalMilliseconds. The digits after the point
			// are cut to fractionsDecimals, or fewer if there are fewer, and appended to the
			// millisecond component. Example: 1234.5678 ms with one decimal gives "5", so
			// fractions is "234.5", and Short format yields "1 sec, 234.5 ms".
			if (fractionsDecimals > 0)
			{
				var milliseconds = span.TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
				string[] splitMilliseconds = milliseconds.Split('.');

				if (splitMilliseconds.Length > 1)
				{
					string decimals = splitMilliseconds[1];

					if (decimals.Length > 0)
					{
						if (decimals.Length < fractionsDecimals)
						{
							fractionsDecimals = decimals.Length;
						}

						var showDecimals = decimals.Substring(0, fractionsDecimals);

						if (!showDecimals.All(c => c == '0'))
						{
							fractions = string.Format("{0:0}.{1}", duration.Milliseconds, showDecimals);
						}
					}
				}
			}

			// Reached when decimals are off, the value has no decimal part, or the shown digits
			// are all zero. Zero milliseconds then give no millisecond part at all.
			if (fractions == string.Empty)
			{
				fractions = (duration.Milliseconds > 0) ? string.Format("{0:0}", duration.Milliseconds) : string.Empty;
			}

			// A part is written only when that component of the absolute duration is above zero,
			// but the number printed is the span's own component. Every part ends in a space, and
			// Full and Short labels put a comma before it.
			string formatted = string.Format("{0}{1}{2}{3}{4}",
				duration.Days > 0 ? string.Format("{0:0}{1} ", span.Days, GetDisplayFormatName(span, displayFormat, TimeUnit.Day)) : string.Empty,
				duration.Hours > 0 ? string.Format("{0:0}{1} ", span.Hours, GetDisplayFormatName(span, displayFormat, TimeUnit.Hour)) : string.Empty,
				duration.Minutes > 0 ? string.Format("{0:0}{1} ", span.Minutes, GetDisplayFormatName(span, displayFormat, TimeUnit.Minute)) : string.Empty,
				duration.Seconds > 0 ? string.Format("{0:0}{1} ", span.Seconds, GetDisplayFormatName(span, displayFormat, TimeUnit.Second)) : string.Empty,
				fractions != string.Empty ? string.Format("{0}{1} ", fractions, GetDisplayFormatName(span, displayFormat, TimeUnit.Millisecond)) : string.Empty);

			formatted = CleanEnd(formatted);

			// Nothing was written, as for a zero span, so "0" plus the seconds label is used. This
			// gives "0 seconds" in Full, "0 sec" in Short, "0s" in Minimal and "0" for None.
			if (string.IsNullOrEmpty(formatted))
			{
				formatted = "0" + GetDisplayFormatName(TimeSpan.Zero, displayFormat, TimeUnit.Second);
				formatted = CleanEnd(formatted);
			}

			return formatted;
		}

		/// <summary>
		/// Clean formatted string from unneccesary commas and whitespaces.
		/// </summary>
		/// <param name="formatted"></param>
		/// <returns></returns>
		private static string CleanEnd(string formatted)
		{
			// Only one trailing separator is removed. The bare-comma case serves the zero
			// fallback, whose label ends in a comma with no space; built parts end in ", " or, in
			// Minimal, a single space.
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
		/// FormatDatefriendly parts.
		/// </summary>
		private enum TimeUnit
		{
			Day,
			Hour,
			Minute,
			Second,
			Millisecond
		}

		/// <summary>
		/// Timespan Display Format
		/// </summary>
		public enum DisplayFormat
		{
            /// <summary>
            /// Full
            /// </summary>
            Full,
            /// <summary>
            /// Short
            /// </summary>
            Short,
            /// <summary>
            /// Minimal
            /// </summary>
            Minimal,
            /// <summary>
            /// None
            /// </summary>
            None
		}

		/// <summary>
		/// Writes the workin part of timespan.
		/// </summary>
		/// <param name="span"></param>
		/// <param name="displayFormat"></param>
		/// <param name="timeUnit"></param>
		/// <returns></returns>
		private static string GetDisplayFormatName(TimeSpan span, DisplayFormat displayFormat, TimeUnit timeUnit)
		{
			// Full and Short labels start with a space and end with a comma, and Minimal labels
			// are bare letters. None falls through to the empty string at the end. The singular is
			// chosen when the span's component is exactly 1; Short uses the full word for days and
			// a fixed "min", "sec" and "ms".
			if (timeUnit == TimeUnit.Day)
			{
				if (displayFormat == DisplayFormat.Full || displayFormat == DisplayFormat.Short)
				{
					return string.Format(" day{0},", (span.Days == 1) ? string.Empty : "s");
				}
				else if (displayFormat == DisplayFormat.Minimal)
				{
					return "d";
				}
			}
			else if (timeUnit == TimeUnit.Hour)
			{
				if (displayFormat == DisplayFormat.Full)
				{
					return string.Format(" hour{0},", (span.Hours == 1) ? string.Empty : "s");
				}
				else if (displayFormat == DisplayFormat.Short)
				{
					return string.Format(" hr{0},", (span.Hours == 1) ? string.Empty : "s");
				}
				else if (displayFormat == DisplayFormat.Minimal)
				{
					return "h";
				}
			}
			else if (timeUnit == TimeUnit.Minute)
			{
				if (displayFormat == DisplayFormat.Full)
				{
					return string.Format(" minute{0},", (span.Minutes == 1) ? string.Empty : "s");
				}
				else if (displayFormat == DisplayFormat.Short)
				{
					return " min,";
				}
				else if (displayFormat == DisplayFormat.Minimal)
				{
					return "m";
				}
			}
			else if (timeUnit == TimeUnit.Second)
			{
				if (displayFormat == DisplayFormat.Full)
				{
					return string.Format(" second{0},", (span.Seconds == 1) ? string.Empty : "s");
				}
				else if (displayFormat == DisplayFormat.Short)
				{
					return " sec,";
				}
				else if (displayFormat == DisplayFormat.Minimal)
				{
					return "s";
				}
			}
			else if (timeUnit == TimeUnit.Millisecond)
			{
				if (displayFormat == DisplayFormat.Full)
				{
					return string.Format(" millisecond{0},", (span.Milliseconds == 1) ? string.Empty : "s");
				}
				else if (displayFormat == DisplayFormat.Short)
				{
					return " ms,";
				}
				else if (displayFormat == DisplayFormat.Minimal)
				{
					return "ms";
				}
			}

			return string.Empty;
		}
	}
}
