namespace Gallerel.Agent.Mule.Settings.OldSettingsModelSchemaBeforeDevKit;

using System.Text.Json;

using Gallerel.Agent.Mule.Models.Settings;

/// <summary>
/// Legacy settings model for version 18 (before DevKit refactoring).
/// Used only for migration purposes.
/// </summary>
public class SettingsModel18
{
    /// <summary>
    /// Gets or sets the environment.
    /// </summary>
    public string? Environment { get; set; }
    
    /// <summary>
    /// Gets or sets whether debug mode is enabled.
    /// </summary>
    public bool Debug { get; set; }
    
    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public string? Version { get; set; }
    
    /// <summary>
    /// Gets or sets the culture info.
    /// </summary>
    public string? CultureInfo { get; set; }
    
    /// <summary>
    /// Gets or sets the list of Mule 3 servers.
    /// </summary>
    public List<MuleObject18> Mules { get; set; }
    
    /// <summary>
    /// Gets or sets the list of Mule 4 servers.
    /// </summary>
    public List<Mule4Object18> Mules4 { get; set; }
    
    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsModel18"/> class.
    /// </summary>
    public SettingsModel18()
    {
        // Both lists start empty so that a legacy file missing either server list still reads as
        // zero servers rather than null, and migration can loop over them without checks.
        Mules = new List<MuleObject18>();
        // Mules4 is typed as Mule4Object18, which derives from MuleObjectBase rather than
        // MuleObjectBase18, so its entries carry the base members of that class, not the Updating,
        // PollingInterval and ApplicationIdOffset members marked JsonIgnore here.
        Mules4 = new List<Mule4Object18>();
    }
}

/// <summary>
/// Legacy Mule 3 server object for version 18.
/// </summary>
public class MuleObject18 : MuleObjectBase18
{
}

/// <summary>
/// Base class for legacy Mule server objects (version 18).
/// </summary>
public class MuleObjectBase18
{
    /// <summary>
    /// Gets or sets whether this server is enabled.
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Gets or sets the server name.
    /// </summary>
    public string? Name { get; set; }
    
    /// <summary>
    /// Gets or sets the server address.
    /// </summary>
    public string? Address { get; set; }
    
    /// <summary>
    /// Gets or sets whether the server is currently being updated.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool Updating { get; set; }
    
    /// <summary>
    /// Gets or sets the polling interval in seconds.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int PollingInterval { get; set; }
    
    /// <summary>
    /// Gets or sets the application ID offset for unique ID generation.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public int ApplicationIdOffset { get; set; }
}

/// <summary>
/// Legacy Mule 4 server object for version 18.
/// </summary>
public class Mule4Object18 : MuleObjectBase
{
    /// <summary>
    /// Gets or sets the username for authentication.
    /// </summary>
    public string? UserName { get; set; }
    
    /// <summary>
    /// Gets or sets the encrypted password.
    /// </summary>
    public JsonElement Password { get; set; }
    
    /// <summary>
    /// Gets or sets whether to use connected apps authentication.
    /// </summary>
    public bool UseConnectedAppsAuth { get; set; }
    
    /// <summary>
    /// Gets or sets whether to use a proxy.
    /// </summary>
    public bool UseProxy { get; set; }
    
    /// <summary>
    /// Gets or sets the proxy URI.
    /// </summary>
    public string? ProxyUri { get; set; }
    
    /// <summary>
    /// Gets or sets the proxy port.
    /// </summary>
    public int ProxyPort { get; set; }
    
    /// <summary>
    /// Gets or sets the proxy username.
    /// </summary>
    public string? ProxyUsername { get; set; }
    
    /// <summary>
    /// Gets or sets the encrypted proxy password.
    /// </summary>
    public JsonElement ProxyPassword { get; set; }
    
    /// <summary>
    /// Gets or sets the list of environments.
    /// </summary>
    public List<AnypointEnvironment18> Environments { get; set; } = new List<AnypointEnvironment18>();
    
    /// <summary>
    /// Gets or sets the Organization Id.
    /// </summary>
    public string? OrganizationId { get; set; }
    
    /// <summary>
    /// Gets or sets whether this is a EU panel account.
    /// </summary>
    public bool IsEUPanel { get; set; }
}

/// <summary>
/// Legacy Anypoint environment object for version 18.
/// </summary>
public class AnypointEnvironment18
{
    /// <summary>
    /// Gets or sets whether this environment is enabled.
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Gets or sets the environment name.
    /// </summary>
    public string? Environment { get; set; }
    
    /// <summary>
    /// Gets or sets the environment ID.
    /// </summary>
    public string? EnvironmentId { get; set; }
}

/// <summary>
/// Legacy protected string wrapper for version 18.
/// </summary>
public class ProtectedString
{
    /// <summary>
    /// Gets or sets the protected string value.
    /// </summary>
    public string Protected { get; set; } = string.Empty;
}
