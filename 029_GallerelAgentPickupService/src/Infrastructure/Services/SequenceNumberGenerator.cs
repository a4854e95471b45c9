/*
 * Returns increasing long sequence numbers starting at 1, using one atomic increment per call.
 */
using Gallerel.Agent.PickupService.Core.Interfaces;

namespace Gallerel.Agent.PickupService.Infrastructure.Services;

public class SequenceNumberGenerator : ISequenceNumberGenerator
{
    private long _counter;

    public long GetNext()
    {
        return Interlocked.Increment(ref _counter);
    }
}
