using System;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    static class DateTimeExtensions
    {
        /// <summary>
        /// Formats a date as an ISO 8601 UTC string. Unspecified dates are treated as UTC.
        /// </summary>
        public static string ToIsoUtc(this DateTime dt)
        {
            // Without this, ToUniversalTime would treat an Unspecified value as local time and
            // shift it by the machine's offset.
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

            // Ensure we send UTC
            var utc = dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();

            // "o" = ISO 8601 + full precision (includes 'Z' for UTC)
            return utc.ToString("o");
        }

        /// <summary>
        /// Unlike the DateTime overload, "o" on a DateTimeOffset writes the offset as "+00:00"
        /// rather than "Z".
        /// </summary>
        public static string ToIsoUtc(this DateTimeOffset dto)
        {
            return dto.ToUniversalTime().ToString("o");
        }

        /// <summary>
        /// Formats a date as a readable UTC string. Unspecified dates are treated as UTC.
        /// </summary>
        public static string ToReadableUtc(this DateTime dt)
        {
            if (dt.Kind == DateTimeKind.Unspecified)
                dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);

            // Ensure we send UTC
            var utc = dt.Kind == DateTimeKind.Utc ? dt : dt.ToUniversalTime();

            // Fractional seconds are dropped and hours are 24-hour, so 13:05:09.750 UTC becomes
            // "13:05:09". The ':' is the current culture's time separator.
            return utc.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string ToReadableUtc(this DateTimeOffset dto)
        {
            return dto.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

    }
}
