namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Controls how the service should apply CSV changes to the database during startup auto-sync.
/// </summary>
public enum LogStatusCodeAutoSyncAction
{
    /// <summary>
    /// No changes to database. Only logs what would change.
    /// </summary>
    Ignore = 0,

    /// <summary>
    /// Insert missing rows and update existing rows.
    /// </summary>
    Upsert = 1,

    /// <summary>
    /// Insert missing rows, but do not update existing rows.
    /// </summary>
    CreateMissingOnly = 2,

    /// <summary>
    /// The explicit value keeps this action's number fixed even if the members are reordered or new
    /// ones are added.
    /// </summary>
    KeepExisting = 3
}
