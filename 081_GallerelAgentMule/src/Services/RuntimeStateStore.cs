using System.Collections.Concurrent;

namespace Gallerel.Agent.Mule.Services;

/// <summary>
/// What one collection of a Mule 4.x organization's environment found: its servers, application
/// resources, applications (with their Anypoint ids) and flows.
/// </summary>
public class Mule4RuntimeState
{
    public List<InternalResource> Servers { get; set; } = [];

    public List<InternalResource> ResourceApplications { get; set; } = [];

    public List<InternalApplication> Applications { get; set; } = [];

    public List<InternalResource> Flows { get; set; } = [];
}

/// <summary>
/// The latest runtime state per Mule 4.x organization, source (RuntimeStateSource) and
/// environment, written by the collectors and read by the actions to map resource and
/// application names to the ids Anypoint addresses them by. Names compare ignoring case.
/// </summary>
public class RuntimeStateStore
{
    private readonly ConcurrentDictionary<(string Mule, string Source, string Environment), Mule4RuntimeState> _states = new();

    public void UpdateMule4State(string muleName, string source, string environment, Mule4RuntimeState state)
    {
        _states[(muleName ?? string.Empty, source, environment ?? string.Empty)] = state;
    }

    /// <summary>
    /// Forgets the organizations that are no longer configured.
    /// </summary>
    public void RemoveStaleEntries(IEnumerable<string> activeMuleNames)
    {
        var active = new HashSet<string>(activeMuleNames.Where(n => n is not null), StringComparer.OrdinalIgnoreCase);
        foreach (var key in _states.Keys.Where(k => !active.Contains(k.Mule)).ToList())
        {
            _states.TryRemove(key, out _);
        }
    }

    /// <summary>
    /// The hybrid application id of the named application; 0 when none was found.
    /// </summary>
    public int GetApplicationId(string muleName, string applicationName)
    {
        return Applications(muleName).FirstOrDefault(a => a.MuleApplicationId != 0 && Common.Compare(a.Name, applicationName, true))?.MuleApplicationId ?? 0;
    }

    /// <summary>
    /// The CloudHub id of the named application; null when none was found.
    /// </summary>
    public string? GetCloudhub2ApplicationId(string muleName, string applicationName)
    {
        return Applications(muleName).FirstOrDefault(a => !string.IsNullOrEmpty(a.CloudHub2Id) && Common.Compare(a.Name, applicationName, true))?.CloudHub2Id;
    }

    /// <summary>
    /// The organization a server resource ("mule/environment/server") was found in.
    /// </summary>
    public string? FindMule4NameByServer(string resourceName)
    {
        return _states.FirstOrDefault(s => s.Value.Servers.Any(r => Common.Compare(r.Name, resourceName, true))).Key.Mule;
    }

    /// <summary>
    /// The organization an application was found in.
    /// </summary>
    public string? FindMule4NameByApplication(string applicationName)
    {
        return _states.FirstOrDefault(s => s.Value.Applications.Any(a => Common.Compare(a.Name, applicationName, true))).Key.Mule;
    }

    /// <summary>
    /// The id of a resource (server or flow) of the organization by its resource name; 0 when none.
    /// </summary>
    public int GetResourceId(string muleName, string resourceName)
    {
        return States(muleName).SelectMany(s => s.Servers.Concat(s.Flows)).FirstOrDefault(r => Common.Compare(r.Name, resourceName, true))?.MuleResourceId ?? 0;
    }

    private IEnumerable<InternalApplication> Applications(string muleName) => States(muleName).SelectMany(s => s.Applications);

    private IEnumerable<Mule4RuntimeState> States(string muleName) =>
        _states.Where(s => Common.Compare(s.Key.Mule, muleName, true)).Select(s => s.Value);
}
