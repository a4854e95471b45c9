namespace Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;

/// <summary>
/// Provides constant values used throughout the file logging source handling.
/// </summary>
/// <remarks>
/// These constants define commonly used prefixes and configuration keys to ensure consistency in file and configuration handling.
/// </remarks>
public static class Constants
{
    /// <summary>
    /// The prefix used for backout files.
    /// </summary>
    internal static readonly string PrefixForBackoutFile = "Failed_";

    /// <summary>
    /// The configuration key for batching settings.
    /// </summary>
    internal static readonly string BATCHINGCONFIGURATION = "BatchingConfiguration";
}
