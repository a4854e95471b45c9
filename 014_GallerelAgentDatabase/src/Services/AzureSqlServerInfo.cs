/*
 * Server, database and processing host of an Azure SQL connection, each defaulting to empty.
 */
namespace Gallerel.Agent.Database.Services;

public class AzureSqlServerInfo
{
    public string Server { get; set; } = string.Empty;

    public string Database { get; set; } = string.Empty;

    public string ProcessingHost { get; set; } = string.Empty;
}
