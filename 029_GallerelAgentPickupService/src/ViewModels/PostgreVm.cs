namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for the PostgreSQL log source by extending the shared SQL-based settings.
/// </summary>
public class PostgreVm : SqlServerVm
{
}
