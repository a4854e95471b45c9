namespace Gallerel.Service.LoggingServiceCore.Models;

/// <summary>
/// Constants for Gallerel Logging Service.
/// </summary>
public static class LoggingServiceConstants
{
    /// <summary>
    /// Compiled DACPAC artifact file name used by Service startup.
    /// </summary>
    public const string GallerelLogDatabaseDacPacFileName = "Gallerel.LogDatabase.dacpac";
}
