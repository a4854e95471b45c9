#region

using System.Diagnostics.CodeAnalysis;

#endregion

namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
///     Constants class that holds constant values used throughout the Gallerel.Agent.PickupService application.
///     Consider using options/settings object instead of hard-coded constants for anything else than static technical
///     constants.
/// </summary>
public static class Constants
{
    #region CACHE-Keys

    /// <summary>
    ///     Holds cache keys and their cache duration in seconds.
    /// </summary>
    public static class CacheKeys
    {
        /// <summary>
        /// A 5-second cache lifetime: the LogApiIsAlive result is reused for up to 5 seconds.
        /// </summary>
        public static readonly (string key, int CacheDurationInSeconds) LogApiIsAlive = new("LogApiIsAlive", 5);
    }

    #endregion

    internal static readonly string PostfixForBackoutFile = "FailedLogEvent";

    /// <summary>
    /// Lowercase letters only, which keeps it usable as a container name.
    /// </summary>
    internal static readonly string INPROCESS = "inprocesslogevents";

    internal static readonly string BATCHINGCONFIGURATION = "BatchingConfiguration";


    // https://learn.microsoft.com/en-us/rest/api/storageservices/blob-names
    internal static readonly string ACCESSCHECKGALLERELPICKUPSERVICEPREFIX = "accessCheckGallerelPickupService";
}
