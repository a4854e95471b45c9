namespace Gallerel.Libraries.Common.Generic;

using System;
using System.Threading;

/// <summary>
/// A GUID that sorts by creation order the way SQL Server orders uniqueidentifier (bytes 10-15
/// first, then 8-9), so inserts keyed on it append to the index instead of splitting pages.
/// </summary>
public readonly struct SequentialGuid
{
    private static long lastValue;

    private readonly Guid value;

    private SequentialGuid(Guid value)
    {
        this.value = value;
    }

    /// <summary>
    /// Random bytes 0-7; bytes 10-15 hold the UTC milliseconds and bytes 8-9 a counter within the
    /// millisecond, both big-endian. The 64-bit value only grows, even if the clock goes back.
    /// </summary>
    public static SequentialGuid NewSequentialGuid()
    {
        var now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond << 16;
        long last, next;

        do
        {
            last = Interlocked.Read(ref lastValue);
            next = Math.Max(now, last + 1);
        }
        while (Interlocked.CompareExchange(ref lastValue, next, last) != last);

        var bytes = Guid.NewGuid().ToByteArray();

        for (var i = 0; i < 6; i++)
        {
            bytes[10 + i] = (byte)(next >> (56 - 8 * i));
        }

        bytes[8] = (byte)(next >> 8);
        bytes[9] = (byte)next;

        return new SequentialGuid(new Guid(bytes));
    }

    public static implicit operator Guid(SequentialGuid sequentialGuid) => sequentialGuid.value;

    public override string ToString() => this.value.ToString();

    public Guid Value => value;
}
