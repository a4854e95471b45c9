namespace Gallerel.Agent.PickupService.Sources.EventHubSource.Extensions;

/// <summary>
/// Extension for Event Hub source services.
/// </summary>
public static class EventHubExtensions
{
    /// <summary>
    /// Registers the Event Hub source services.
    /// </summary>
    /// <param name="builder">The web application builder.</param>
    public static void ConfigureEventhubSourceServices(this WebApplicationBuilder builder)
    {
    }
}
