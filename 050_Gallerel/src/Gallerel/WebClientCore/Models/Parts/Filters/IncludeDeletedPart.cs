/*
 * Hands out numbered element ids for filter chips from a lazily created counter shared across the
 * process. Chips without an explicit Id still get distinct ids this way, such as IncludeDeleted1
 * and IncludeDeleted2. IncludeDeletedPart also carries the chip's state label, display name and
 * style switches.
 */
using System;
using System.Threading;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    public sealed class SingletonId
    {
        private static readonly Lazy<SingletonId> _lazy = new(() => new SingletonId());
        public static SingletonId Instance => _lazy.Value;

        private SingletonId() { }

        private long Counter = 0;

        public long GetNext()
        {
            // Once the counter is past 10000 it restarts, so the numbers run from 1 to 10001 and
            // then begin again at 1.
            long current, next;
            do
            {
                current = Interlocked.Read(ref Counter);
                next = current > 10000 ? 1 : current + 1;
            }
            while (Interlocked.CompareExchange(ref Counter, next, current) != current);

            return next;
        }
    }

    public class IncludeDeletedPart : Base.BaseFilterPart
    {
        private string InternalId;

        public string Id
        {
            get
            {
                // The id is drawn once, on first read, and then kept; assigning a blank value
                // makes the next read draw a new one.
                if (string.IsNullOrWhiteSpace(InternalId)) InternalId = $"IncludeDeleted{SingletonId.Instance.GetNext()}";

                return InternalId;
            }

            set
            {
                InternalId = value;
            }
        }

        public string StateLabel { get; set; } = "deleted";

        public string DisplayName { get; set; }

        public bool IsLight { get; set; }

        public bool IncludeDescription { get; set; } = true;
    }
}
