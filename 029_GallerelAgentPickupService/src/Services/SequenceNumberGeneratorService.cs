/*
 * Produces increasing sequence numbers from one in-memory counter that starts at zero for each
 * instance. The first call returns 1, and numbering restarts whenever a new instance is created.
 */
using System.Threading;
using Gallerel.Agent.PickupService.Abstractions;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// Service for generating unique sequence numbers for bulk messages.
/// Uses thread-safe Interlocked.Increment for generation.
/// </summary>
public class SequenceNumberGeneratorService : ISequenceNumberGeneratorService
{
    private long _counter;
    private readonly ILogger<SequenceNumberGeneratorService> _logger;

    public SequenceNumberGeneratorService(ILogger<SequenceNumberGeneratorService> logger)
    {
        _logger = logger;
        _logger.LogDebug("SequenceNumberGeneratorService initialized");
    }

    public long GetNext()
    {
        // Interlocked.Increment performs the read, add and write atomically, so concurrent callers
        // each get a distinct value; past long.MaxValue it wraps to long.MinValue.
        var sequenceNumber = Interlocked.Increment(ref _counter);
        _logger.LogDebug("Generated sequence number: {SequenceNumber}", sequenceNumber);
        return sequenceNumber;
    }
}
