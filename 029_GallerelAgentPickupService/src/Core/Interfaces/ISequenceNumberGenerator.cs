namespace Gallerel.Agent.PickupService.Core.Interfaces;

/// <summary>
/// Source of sequence numbers.
/// </summary>
public interface ISequenceNumberGenerator
{
    /// <summary>
    /// Each call advances the sequence and returns the new 64-bit value.
    /// </summary>
    long GetNext();
}
