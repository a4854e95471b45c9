/*
 * Carries a server name, database name and processing host, each defaulting to empty.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class DatabaseConnection
{
    public string Server { get; set; } = string.Empty;

    public string Database { get; set; } = string.Empty;

    public string ProcessingHost { get; set; } = string.Empty;
}
