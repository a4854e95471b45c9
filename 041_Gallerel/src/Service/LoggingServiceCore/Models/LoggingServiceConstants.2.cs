namespace Gallerel.Service.LoggingServiceCore.Models;

/// <summary>
/// Constants
/// </summary>
public static class LoggingServiceConstants
{
    /// <summary>
    /// File name for the compiled DACPAC.
    /// </summary>
    public const string GallerelLogDatabaseDacPacFileName = "Gallerel.LogDatabase.dacpac";
}
