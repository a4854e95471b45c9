using System.ComponentModel.DataAnnotations;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Settings;

/// <summary>
/// Indicator for light weight load of configuration when 'true',
/// and full load when 'false' or section is not present.
/// Quick lazy load will have resource benefits, but will not load 
/// Non Event Views or ACK/NACK Views and the views not existing will display as empty.
/// </summary>
/// <remarks>
/// Maps to the configuration section
/// <code>UseLazyLoading</code>
/// in the agent's <c>appsettings.json</c>.
/// </remarks>
[SettingsSection("UseLazyLoading", Order = 6, RootObject = true)]
public class UseLazyLoadingSettingsModel
{
	/// <summary>
	/// Gets or sets <see langword="true"/> when the agent should use a quick, lightweight load of
	/// configuration that defers Non Event Views and ACK/NACK Views (they will appear empty in the
	/// UI). <see langword="false"/> (or missing section) loads the full configuration.
	/// </summary>
	/// <remarks>
	/// Section: <c>UseLazyLoading</c> · Key: <c>UseLazyLoading</c>.
	/// </remarks>
	public bool UseLazyLoading { get; set; }
}
