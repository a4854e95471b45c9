/*
 * Base for specific topic entries. Exists and ApplicationName are skipped by Newtonsoft through
 * its JsonIgnore.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.Settings;

public class SpecificEntity : QuotaTimeLimit
{
    public string Description { get; set; }

    public string ServiceBusName { get; set; }

    [JsonIgnore] public bool Exists { get; set; }

    [JsonIgnore] public string ApplicationName { get; set; }
}
