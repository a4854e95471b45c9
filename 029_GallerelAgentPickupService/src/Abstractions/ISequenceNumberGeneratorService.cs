/*
 * Contract returning a long sequence number on each GetNext call.
 */
namespace Gallerel.Agent.PickupService.Abstractions;

public interface ISequenceNumberGeneratorService
{
    long GetNext();
}
