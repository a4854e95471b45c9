using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    /// <summary>
    /// Turns a date-time query parameter value into text. The value is "now" or "today" followed
    /// by any number of offsets such as "-1d", "+2h", "-30m" or "+10s", for example "today-1d" or
    /// "now-15m".
    /// </summary>
    public static class DateTimeGenerator
    {
        private static readonly Regex Expression = new Regex(@"^\s*(now|today)((?:\s*[+-]\s*\d+\s*[dhms])*)\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex Offset = new Regex(@"([+-])\s*(\d+)\s*([dhms])", RegexOptions.IgnoreCase);

        /// <summary>
        /// The time is taken in UTC when isUtc is set, otherwise in the given time zone, which must
        /// then exist. Without a format the round-trip format "o" is used. An unknown value or
        /// time zone throws.
        /// </summary>
        public static string Parse(string value, bool isUtc, string format, string timeZoneId)
        {
            var match = Expression.Match(value ?? string.Empty);
            if (!match.Success)
            {
                throw new FormatException($"'{value}' is not a date-time expression such as 'now', 'now-15m' or 'today-1d'.");
            }

            var time = isUtc
                ? DateTime.UtcNow
                : TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(timeZoneId ?? string.Empty));

            if (match.Groups[1].Value.Equals("today", StringComparison.OrdinalIgnoreCase))
            {
                time = time.Date;
            }

            foreach (Match offset in Offset.Matches(match.Groups[2].Value))
            {
                var amount = int.Parse(offset.Groups[2].Value, CultureInfo.InvariantCulture) * (offset.Groups[1].Value == "-" ? -1 : 1);
                switch (char.ToLowerInvariant(offset.Groups[3].Value[0]))
                {
                    case 'd': time = time.AddDays(amount); break;
                    case 'h': time = time.AddHours(amount); break;
                    case 'm': time = time.AddMinutes(amount); break;
                    default: time = time.AddSeconds(amount); break;
                }
            }

            return time.ToString(string.IsNullOrWhiteSpace(format) ? "o" : format, CultureInfo.InvariantCulture);
        }
    }
}
