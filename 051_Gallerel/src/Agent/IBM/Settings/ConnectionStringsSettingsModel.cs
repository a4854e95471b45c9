/*
 * Holds named connection strings from the root ConnectionStrings section in a dictionary that
 * starts empty when none are configured.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.IBM.Settings;

[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)] //Prefix "ConnectionStrings"
public class ConnectionStringsSettingsModel //Config.json: ConnectionStrings
{
    //Config.json: ConnectionStrings:X = "..."
    public Dictionary<string, string> ConnectionStrings { get; set; } = new();
}
