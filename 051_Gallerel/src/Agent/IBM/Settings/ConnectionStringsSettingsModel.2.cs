using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.IBM.Settings;

/// <summary>
/// Represents a collection of connection strings used to configure database connections and other resource access within the application.
/// </summary>
/// <remarks>ConnectionStringsSettingsModel holds connection strings as key-value pairs, where each key identifies a specific connection. This class
/// is typically used to centralize and manage connection string values for easier configuration and maintenance. Property settings are protected using your Windows account.</remarks>
[SettingsSection("ConnectionStrings", RootObject = true, Order = 10)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    /// Gets or sets the collection of connection strings used to configure database and resource connections.
    /// </summary>
    /// <remarks>Connection strings are typically defined in the application's configuration file and
    /// are accessed at runtime using their registered keys. This property enables centralized management and retrieval
    /// of connection strings for data access operations.  All connection strings set to this value are protected using the current user's Windows account.</remarks>
    public Dictionary<string, string> ConnectionStrings { get; set; } = [];
}
