using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Service for validating and updating agent settings (schedule names, configuration IDs).
/// </summary>
public interface ISettingsValidationService
{
	/// <summary>
	/// Validates the agent settings and returns a list of validation errors.
	/// </summary>
	/// <param name="settings">Agent settings to validate.</param>
	/// <returns>List of validation errors (empty list if valid).</returns>
	List<ErrorDto> Validate(SettingsRoot settings);

	/// <summary>
	/// Generates missing schedule names for all locations across all transport types.
	/// </summary>
	/// <param name="agentSettings">Agent settings to update schedule names in.</param>
	void GenerateScheduleNames(SettingsRoot agentSettings);

	/// <summary>
	/// Fixes duplicate configuration IDs for all locations.
	/// </summary>
	/// <param name="agentSettings">Agent settings to update configuration IDs in.</param>
	void FixDuplicateConfigurationIds(SettingsRoot agentSettings);
}
