namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Declares the default action level for automatic LogStatus code synchronization.
/// </summary>
public enum LogStatusCodeAutoSyncAction
{
    /// <summary>
    /// Ignore automatic changes for unknown and non-reserved codes.
    /// </summary>
    Ignore,

    /// <summary>
    /// Insert new codes and update existing non-reserved codes.
    /// </summary>
    Upsert,

    /// <summary>
    /// Insert only codes that are missing in database.
    /// </summary>
    CreateMissingOnly,

    /// <summary>
    /// Preserve existing non-reserved values and do not update those rows.
    /// </summary>
    KeepExisting
}
