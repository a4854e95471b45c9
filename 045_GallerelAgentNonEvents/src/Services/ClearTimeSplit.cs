namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
///     Where a reindexing event's timestamp stands against the job's clear time.
/// </summary>
internal enum ClearTimeSplit
{
    /// <summary>
    ///     No placement.
    /// </summary>
    None,

    /// <summary>
    ///     Timestamped before the job's clear time.
    /// </summary>
    WhollyBefore,

    /// <summary>
    ///     Timestamped across the job's clear time.
    /// </summary>
    Straddling,
}
