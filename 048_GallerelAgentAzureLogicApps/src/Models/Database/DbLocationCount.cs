/*
 * Pairs a location, which may be null, with an integer count.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbLocationCount
{
    public string? Location { get; set; }
    public int Count { get; set; }
}
