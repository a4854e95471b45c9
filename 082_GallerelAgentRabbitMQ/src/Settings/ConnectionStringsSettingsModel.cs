/*
 * Binds the ConnectionStrings settings section, given order 10 and flagged as a root object, to a
 * dictionary of connection strings keyed by name.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.RabbitMQ.Settings;

[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    public Dictionary<string, string> ConnectionStrings { get; set; } = new();
}
