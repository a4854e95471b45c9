namespace Gallerel.Service.LoggingServiceCore.Controllers;

/// <summary>
/// Represents maintenance mode for LoggingService.
/// </summary>
public class MaintenanceModeInformation
{
    /// <summary>
    /// Indicates if LoggingService is currently in MaintenanceMode.
    /// </summary>
    public bool IsInMaintenance { get; set; }
}
