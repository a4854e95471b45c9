/*
 * Holds a named Cosmos DB SQL query for one container, with a description, and is visible by
 * default.
 */
namespace Gallerel.Agent.Azure.Settings.CosmosDB;

public class CosmosDBQuery
{
    public bool Visible { get; set; } = true;
    public string DisplayName { get; set; } = string.Empty;
    public string ContainerName { get; set; } = string.Empty;
    public string Query { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
