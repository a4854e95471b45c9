/*
 * Settings for one Anypoint MQ broker. It inherits the warning, error, quota and time thresholds
 * from QuotaTimeLimit and adds account, region and authentication details plus queue selection
 * lists.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

public class AnypointMqBroker : QuotaTimeLimit
{
    /// <summary>
    /// Each new instance gets a fresh random BrokerId and empty lists. A broker built in code is
    /// therefore enabled and has non-null collections, even though ExcludeFilters and
    /// ExcludedQueues are declared nullable.
    /// </summary>
    public AnypointMqBroker()
    {
        Enabled = true;
        BrokerId = Guid.NewGuid();
        ExcludeFilters = new List<ExcludeFilter>();
        ExcludedQueues = new List<ExcludeName>();
        SpecificQueues = new List<AnypointMqSpecificQueue>();
    }

    public Guid BrokerId { get; set; }
    public bool Enabled { get; set; } = true;
    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
    public string Environment { get; set; } = string.Empty;
    public string EnvironmentId { get; set; } = string.Empty;
    public string OrganizationId { get; set; } = string.Empty;
    public string RegionId { get; set; } = string.Empty;

    public string Username { get; set; } = string.Empty;

    [Protect]
    public string Password { get; set; } = string.Empty;

    public int? IntervalInSeconds { get; set; }

    public bool IsEuPanel { get; set; }

    public bool UseConnectedAppsAuth { get; set; }

    public List<ExcludeFilter>? ExcludeFilters { get; set; }
    public List<ExcludeName>? ExcludedQueues { get; set; }
    public List<AnypointMqSpecificQueue> SpecificQueues { get; set; }
}
