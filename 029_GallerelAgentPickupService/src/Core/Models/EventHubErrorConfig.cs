/*
 * Plain settings holder for a dead-letter connection string and hub name.
 */
namespace Gallerel.Agent.PickupService.Core.Models;

public class EventHubErrorConfig {
    public string DeadLetterConnectionString { get; set; }
    public string DeadLetterHubName { get; set; }
}
