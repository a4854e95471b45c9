/*
 * Exposes queued duration statistics signals for a consumer to take in one batch.
 */
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

public interface IDurationSignalInbox
{
    IEnumerable<DurationStatisticsSignal> DrainPending();
}
