namespace Aspire.Hosting;

/// <summary>
/// How a Gallerel agent added with <c>WithAgent</c> is wired into the environment and registered in the config database.
/// </summary>
public sealed class GallerelAgentOptions
{
    /// <summary>Monitoring agent (registered with its service URL) or log agent (registered by its log agent value id).</summary>
    public GallerelAgentKind Kind { get; set; } = GallerelAgentKind.Monitoring;

    /// <summary>The registration name; the agent resource's name when null.</summary>
    public string? Name { get; set; }

    /// <summary>Description written on a new monitoring agent row.</summary>
    public string? Description { get; set; }

    /// <summary>The agent's pinned identity, passed to it as <c>UniqueId</c>; null leaves it to the config database.</summary>
    public Guid? UniqueId { get; set; }

    /// <summary>Turns on the agent's own registration (<c>Registration__Enabled</c>); needs <see cref="UniqueId"/>.</summary>
    public bool SelfRegister { get; set; }

    /// <summary>The [dbo].[LogAgentSources] value id of a log agent; required for <see cref="GallerelAgentKind.Log"/>.</summary>
    public long? LogAgentValueId { get; set; }

    /// <summary>The endpoint the monitoring service calls the agent on; the first http(s) endpoint when it matches none.</summary>
    public string EndpointName { get; set; } = "http";

    /// <summary>Path appended to the agent's base URL in its registration.</summary>
    public string PathSuffix { get; set; } = string.Empty;

    /// <summary>Polling interval written on the monitoring agent row.</summary>
    public int PollingInterval { get; set; } = 60;

    /// <summary>Authentication key written on the monitoring agent row.</summary>
    public string AuthenticationKey { get; set; } = GallerelAgentDefaults.AuthenticationKey;

    /// <summary>Asks the monitoring service to pick the agent up at once after its registration.</summary>
    public bool RegisterImmediateSync { get; set; } = true;

    /// <summary>Passes the service-discovery and identity provider settings to the agent's environment.</summary>
    public bool InjectDiscoveryEnvironment { get; set; } = true;

    /// <summary>The environment variable a log agent reads the LogAPI base URL from.</summary>
    public string LogApiBaseUrlEnvironmentKey { get; set; } = "LogAPI__LogApiBaseUrl";
}
