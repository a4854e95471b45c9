namespace Gallerel.Agent.Azure.Settings;

using System.Collections.Generic;
using System.Text.Json.Serialization;

using global::Gallerel.Libraries.Agent;
using global::Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Settings model for connection strings. When <c>protect()</c> runs, 
/// connection strings will be encrypted in the <c>ConnectionStrings</c> section of the settings file.
/// </summary>
[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
	/// <summary>
	/// Derived from ConnectionStrings on every read and kept out of JSON, so it is never written as
	/// its own key.
	/// </summary>
	[JsonIgnore]
	public string DefaultConnection
	{
		get
		{
			// A missing key gives an empty string instead of an exception; keys match
			// case-sensitively under the default Dictionary comparer.
			if (!this.ConnectionStrings.TryGetValue("DefaultConnection", out var defaultConnection))
			{
				return string.Empty;
			}

			return defaultConnection;
		}
	}

	[Protect]
	public Dictionary<string, string> ConnectionStrings { get; set; } = [];
}
