namespace Gallerel.Agent.IBM.Services;

/// <summary>
/// Default sequence number generator using in-memory counter.
/// Thread-safe implementation for unique sequence numbers within agent instance.
/// </summary>
/// <remarks>
/// Uses Interlocked.Increment for thread safety.
/// Counter resets on agent restart - sequence numbers are session-based.
/// </remarks>
public class SequenceNumberGeneratorService : Gallerel.Agent.IBM.Abstractions.ISequenceNumberGeneratorService
{
    /// <summary>
    /// Starts at zero so the first Interlocked.Increment returns 1; numbering restarts at 1
    /// whenever a new instance is created.
    /// </summary>
    private long _counter = 0;
    private readonly Microsoft.Extensions.Logging.ILogger<SequenceNumberGeneratorService> _logger;

    public SequenceNumberGeneratorService(Microsoft.Extensions.Logging.ILogger<SequenceNumberGeneratorService> logger)
    {
        _logger = logger;
        _logger.LogDebug("SequenceNumberGeneratorService initialized");
    }

    /// <summary>
    /// Generates the next unique sequence number using atomic increment.
    /// Thread-safe.
    /// </summary>
    /// <returns>Next sequential number starting from 1.</returns>
    public long GetNext()
    {
        // Increment is atomic, so concurrent callers never receive the same value; a long does not
        // wrap in practice, though past long.MaxValue it would go negative.
        var sequenceNumber = System.Threading.Interlocked.Increment(ref _counter);
        _logger.LogDebug("Generated sequence number: {SequenceNumber}", sequenceNumber);
        return sequenceNumber;
    }
}
