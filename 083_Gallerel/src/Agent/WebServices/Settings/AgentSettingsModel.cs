namespace Gallerel.Agent.WebServices.Settings;

/// <summary>
/// The "Settings" section of appsettings.json.
/// </summary>
public class AgentSettingsModel
{
    public Monitoring Monitoring { get; set; } = new();
}

public class Monitoring
{
    /// <summary>
    /// Seconds between collector runs; a web service's own PollingInterval can only lengthen it.
    /// </summary>
    public int IntervalInSeconds { get; set; } = 60;

    public List<Application> Applications { get; set; } = [];

    public List<WebServiceConfiguration> WebServices { get; set; } = [];
}

/// <summary>
/// Groups web services; ApplicationId is what a web service points at.
/// </summary>
public class Application
{
    public int ApplicationId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }
}

public class ConnectionStringsSettingsModel
{
    public Dictionary<string, string>? ConnectionStrings { get; set; }
}
