/*
 * Holds settings for an expected event: an endpoint ID, an order value, its message type names,
 * and warning and error time spans.
 */
namespace Gallerel.Agent.NonEvents.Models.Settings;

public class ExpectedEvent
{
    public ExpectedEvent()
    {
        // Defaults are 15 minutes for the warning span and 30 for the error span; property setters
        // can replace either.
        WarningTimeSpan = new TimeSpan(0, 15, 0);
        ErrorTimeSpan = new TimeSpan(0, 30, 0);
    }

    public string EndPointId { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
    public int Order { get; set; }

    public List<ExpectedMessageType> MessageTypes { get; set; } = new();

    public TimeSpan WarningTimeSpan { get; set; }
}

public class ExpectedMessageType
{
    public string Name { get; set; }
}
