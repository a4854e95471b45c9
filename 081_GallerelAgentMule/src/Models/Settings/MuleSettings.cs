using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Mule.Models.Settings;

/// <summary>
/// A monitored Mule source as Settings:Monitoring holds it.
/// </summary>
public class MuleObjectBase
{
    public bool Enabled { get; set; }

    public string? Name { get; set; }

    /// <summary>
    /// The agent application of a Mule 3.x runtime ("http://host:8084/gallerel/api/").
    /// </summary>
    public string? Address { get; set; }
}

/// <summary>
/// A Mule 3.x runtime, read through the agent application at its Address.
/// </summary>
public class MuleObject : MuleObjectBase
{
}

/// <summary>
/// A Mule 4.x Anypoint organization: sign-in (user and password, or a connected app's client id
/// and secret), an optional proxy, CloudHub 1.0 or 2.0, and the environments to read.
/// </summary>
public class Mule4Object : MuleObjectBase
{
    public string? UserName { get; set; }

    [Protect]
    public string? Password { get; set; }

    public bool UseConnectedAppsAuth { get; set; }

    public bool UseCloudHub2 { get; set; }

    public bool UseProxy { get; set; }

    public string? ProxyUri { get; set; }

    public int ProxyPort { get; set; }

    public string? ProxyUsername { get; set; }

    [Protect]
    public string? ProxyPassword { get; set; }

    public List<AnypointEnvironment> Environments { get; set; } = [];

    public string? OrganizationId { get; set; }

    public bool IsEUPanel { get; set; }
}

/// <summary>
/// One Anypoint environment of an organization.
/// </summary>
public class AnypointEnvironment
{
    public bool Enabled { get; set; }

    public string? Environment { get; set; }

    public string? EnvironmentId { get; set; }
}

/// <summary>
/// A resource a collector found, with the id Anypoint knows it by (server or flow id).
/// </summary>
public class InternalResource
{
    public int MuleResourceId { get; set; }

    public string? Name { get; set; }
}

/// <summary>
/// An application a collector found: the hybrid application id, or the CloudHub id the
/// start and stop calls address.
/// </summary>
public class InternalApplication
{
    public int MuleApplicationId { get; set; }

    public string? CloudHub2Id { get; set; }

    public string? Name { get; set; }
}
