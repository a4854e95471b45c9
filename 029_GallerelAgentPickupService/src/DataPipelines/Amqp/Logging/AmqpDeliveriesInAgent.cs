/*
 * Tracks how many messages are in flight with one shared counter. Take increments the counter and
 * returns a Delivery, and that Delivery's Done decrements it at most once, so Count equals the
 * deliveries taken but not yet finished. The counter is only touched through Interlocked and
 * Volatile, so the receive and reporting threads need no lock.
 */
using System.Threading;

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;

/// <summary>
/// Counts deliveries that are in the Agent pipeline — received off
/// the wire, not yet written by the writer. Covers every slot the
/// receiver holds: waiting in the channel and mid-write.
/// </summary>
/// <remarks>
/// Written by the receive loop thread, read by the stats reporter thread.
/// </remarks>
public sealed class AmqpDeliveriesInAgent
{
    private int _count;

    public int Count => Volatile.Read(ref _count);

    /// <summary>Registers a message entering the pipeline.</summary>
    public Delivery Take()
    {
        Interlocked.Increment(ref _count);
        return new Delivery(this);
    }

    /// <summary>
    /// Handle for one message. Call <see cref="Done"/> once the message has
    /// left the pipeline, whether or not the write succeeded.
    /// </summary>
    public sealed class Delivery
    {
        private AmqpDeliveriesInAgent? _owner;

        internal Delivery(AmqpDeliveriesInAgent owner) => _owner = owner;

        /// <summary>Idempotent — a second call is a no-op.</summary>
        public void Done()
        {
            // Swapping the owner to null lets only the first Done call see it, so repeated or
            // concurrent calls decrement at most once.
            var o = Interlocked.Exchange(ref _owner, null);
            if (o is not null) Interlocked.Decrement(ref o._count);
        }
    }
}
