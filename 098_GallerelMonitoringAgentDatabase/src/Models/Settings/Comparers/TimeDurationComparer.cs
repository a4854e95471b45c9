/*
 * Decides whether two duration settings are equal from the warning and error durations and both
 * time spans, and hashes them from the two durations.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Compares the durations and time spans a job setting inherits from TimeDuration.
    /// </summary>
    public class TimeDurationComparer : IEqualityComparer<TimeDuration>
    {
        public bool Equals(TimeDuration x, TimeDuration y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The durations are compared with ==, the time spans with Compare.
            return x.DurationWarning == y.DurationWarning && x.DurationError == y.DurationError
                && x.WarningTimeSpan.Compare(y.WarningTimeSpan) && x.ErrorTimeSpan.Compare(y.ErrorTimeSpan);
        }

        public int GetHashCode(TimeDuration obj)
        {
            // Multiplying the warning spreads it before the XOR: (1, 2) gives 16777619 ^ 2 =
            // 16777617, while (2, 1) gives 33555238 ^ 1 = 33555239. A large warning overflows and
            // wraps in the default unchecked context.
            return obj is null ? 0 : (obj.DurationWarning * 16777619) ^ obj.DurationError;
        }
    }
}
