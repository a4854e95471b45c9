using System.ComponentModel.DataAnnotations;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Settings;

/// <summary>
/// Section for "ConnectionStrings".
/// </summary>
/// <remarks>
/// Maps to the configuration section
/// <code>ConnectionStrings</code>
/// in the agent's <c>appsettings.json</c>.
/// </remarks>
[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
	/// <summary>
	/// Gets or sets the name-to-connection-string dictionary. Values are protected and encrypted
	/// at rest (see <see cref="ProtectAttribute"/>).
	/// </summary>
	/// <remarks>
	/// Section: <c>ConnectionStrings</c>.
	/// </remarks>
	[Protect]
	public Dictionary<string, string> ConnectionStrings { get; set; } = [];
}
