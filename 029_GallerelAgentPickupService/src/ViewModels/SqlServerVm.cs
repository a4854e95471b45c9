namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for the SQL Server log source, including connection and row-limit settings.
/// </summary>
public class SqlServerVm : LogSourceConfigVm
{
    /// <summary>
    /// Gets or sets the database connection string.
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of rows to process.
    /// </summary>
    public int MaxRowsLimit { get; set; }
}
