/*
 * Decides whether two partial-interval settings hold the same values, and folds those values into
 * a hash so such settings can be used as dictionary or set keys. Equals returns false at the first
 * field that differs. It checks the identity, the enabled flag, the display name, the type, the
 * floating time span, each of the seven weekday flags, and the start and end day and time. It then
 * checks the Warning and Error thresholds through MinMaxComparer. GetHashCode walks the same
 * fields in nearly the same order. Both methods hand the thresholds to MinMaxComparer, so a change
 * there changes this comparer too.
 */
using Gallerel.Libraries.Common.Generic;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class PartialIntervalComparer.
    /// </summary>
    public class PartialIntervalComparer : IEqualityComparer<PartialInterval>
    {
        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(PartialInterval x, PartialInterval y)
        {
            // The same reference, which includes both being null, counts as equal before any field
            // is read.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            // Past the reference check at most one side can be null, and a null is unequal to a
            // real object; this also keeps the field reads below off a null.
            if (x is null || y is null)
            {
                return false;
            }

            // Id takes part here, unlike in ConnectionBaseComparer, which skips it, so two
            // intervals with identical content but different Id are unequal.
            if (x.Id != y.Id)
            {
                return false;
            }

            if (x.Enabled != y.Enabled)
            {
                return false;
            }

            if (!x.DisplayName.Compare(y.DisplayName))
            {
                return false;
            }

            if (x.Type != y.Type)
            {
                return false;
            }

            if (!x.FloatingTimeSpan.Compare(y.FloatingTimeSpan))
            {
                return false;
            }

            // The seven weekday flags are compared one by one, so a single differing day, such as
            // Monday true against false, makes the intervals unequal.
            if (x.DaysOfWeek.Monday != y.DaysOfWeek.Monday)
            {
                return false;
            }

            if (x.DaysOfWeek.Tuesday != y.DaysOfWeek.Tuesday)
            {
                return false;
            }

            if (x.DaysOfWeek.Wednesday != y.DaysOfWeek.Wednesday)
            {
                return false;
            }

            if (x.DaysOfWeek.Thursday != y.DaysOfWeek.Thursday)
            {
                return false;
            }

            if (x.DaysOfWeek.Friday != y.DaysOfWeek.Friday)
            {
                return false;
            }

            if (x.DaysOfWeek.Saturday != y.DaysOfWeek.Saturday)
            {
                return false;
            }

            if (x.DaysOfWeek.Sunday != y.DaysOfWeek.Sunday)
            {
                return false;
            }

            // Start and End are each compared in two parts, day of week and time of day.
            if (x.Start.DayOfWeek != y.Start.DayOfWeek)
            {
                return false;
            }

            if (!x.Start.Time.Compare(y.Start.Time))
            {
                return false;
            }

            if (x.End.DayOfWeek != y.End.DayOfWeek)
            {
                return false;
            }

            if (!x.End.Time.Compare(y.End.Time))
            {
                return false;
            }

            // MinMaxComparer treats two null thresholds as equal and otherwise compares Min, Max
            // and LogText.
            var minMaxComparer = new MinMaxComparer();
            if (!minMaxComparer.Equals(x.Warning, y.Warning))
            {
                return false;
            }

            if (!minMaxComparer.Equals(x.Error, y.Error))
            {
                return false;
            }

            return true;
        }

        /// <summary>Returns a hash code for the specified object.</summary>
        /// <param name="obj">The <see cref="T:System.Object"></see> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        /// <exception cref="ArgumentNullException">
        /// The type of <paramref name="obj"/> is a reference type and
        /// <paramref name="obj"/> is null.
        /// </exception>
        public int GetHashCode(PartialInterval obj)
        {
            // A null object hashes to 0 instead of throwing.
            if (obj is not null)
            {
                // The multiplications overflow for most inputs; unchecked lets them wrap instead
                // of raising OverflowException.
                unchecked
                {
                    // With Enabled true, bool hashing gives 1, so the next step is 16777619 XOR
                    // the Id hash; reordering these lines changes every hash, though Equals is
                    // unaffected.
                    int hash = obj.Enabled.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Id.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DisplayName.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Type.GetHashCode();
                    hash = (hash * 16777619) ^ obj.FloatingTimeSpan.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Monday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Tuesday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Wednesday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Thursday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Friday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Saturday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DaysOfWeek.Sunday.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Start.DayOfWeek.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Start.Time.GetHashCode();
                    hash = (hash * 16777619) ^ obj.End.DayOfWeek.GetHashCode();
                    hash = (hash * 16777619) ^ obj.End.Time.GetHashCode();

                    // A null Warning or Error contributes MinMaxComparer's 0 rather than failing.
                    var minMaxComparer = new MinMaxComparer();
                    hash = (hash * 16777619) ^ minMaxComparer.GetHashCode(obj.Warning);
                    hash = (hash * 16777619) ^ minMaxComparer.GetHashCode(obj.Error);
                    return hash;
                }
            }

            return 0;
        }
    }
}
