using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Service for validating NonEvents settings according to pattern-specific rules.
/// Each pattern type has different field requirements and validation rules.
/// </summary>
public interface ISettingsValidationService
{
    /// <summary>
    /// Validates a SettingsRoot and populates ErrorCollection with any validation failures.
    /// Also checks dependencies (LogView existence, Web API reachability).
    /// </summary>
    /// <param name="settings">The settings to validate</param>
    /// <returns>List of validation errors (empty if validation passes)</returns>
    List<ErrorDto> Validate(SettingsRoot settings);

    /// <summary>
    /// Advisory-only non-error recognition of Partial Interval settings
    /// collections. An advisory is a warning that does not prevent activation.
    /// </summary>
    /// <param name="settings">The settings to recognize.</param>
    /// <returns>Advisory error DTOs (empty when nothing is recognized).</returns>
    List<ErrorDto> GetAdvisories(SettingsRoot settings);

    /// <summary>
    /// Generates the PartialIntervalName of the collections that
    /// <see cref="GetAdvisories"/> reports, so downstream consumers see a
    /// stable source name.
    /// </summary>
    /// <param name="settings">The settings to update.</param>
    void GeneratePartialIntervalNames(SettingsRoot settings);

    /// <summary>
    /// Detects identical non-zero ConfigurationIds inside and across
    /// collections and regenerates the duplicated copies with fresh
    /// identifiers.
    /// </summary>
    /// <param name="settings">The settings to repair.</param>
    /// <returns>True when identifiers were regenerated; otherwise false.</returns>
    bool FixDuplicateConfigurationIds(SettingsRoot settings);

    List<ErrorDto> ValidateNonEventView(NonEventView view, int intervalInSeconds);

    List<ErrorDto> ValidateMonthlyInterval(NonEventView view, MonthlyInterval monthlyInterval);
}
