/*
 * Copies a version 1.1 settings model into a SettingsRoot that is at version 1.0.0, then marks the
 * root as 1.0.1. The model-level method checks both versions, copies the two API rates and hands
 * the account list to the list-level method, which builds new BoomiAccount objects with their
 * process and certificate thresholds. The version is set last, so a caller can compare it
 * afterwards to tell a completed conversion from an early return.
 */
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Agent.Boomi.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Boomi;

/// <summary>
/// Provides methods for converting old settings model schema to new settings schema version 1.0.1.
/// </summary>
public static class SettingsSchemaConversionExtensions
{
    /// <summary>
    /// Mutates settingsRoot in place. When either guard fails, nothing is written, not even
    /// Version, so the root keeps whatever version it had.
    /// </summary>
    public static void ConvertToNewSchema(this SettingsModelVersion11 oldSettingsModel, SettingsRoot settingsRoot)
    {
        // Validate that we're converting from the expected version
        if (oldSettingsModel.Version != "1.1")
        {
            return;
        }

        // Both guards must pass. An old 1.1 model applied to a root already past 1.0.0 is ignored,
        // so a file that was already upgraded is not overwritten.
        if (settingsRoot.Version != "1.0.0")
        {
            return;
        }

        // Convert global settings
        if (oldSettingsModel.GlobalRateOfApiRequests > 0)
        {
            // Only positive rates are copied. A zero or negative old value leaves the current rate
            // in place. Zero is also what a missing JSON property gives, because the old model has
            // no initial value; for example, the global rate stays at 180 if Monitoring kept its
            // initializer.
            settingsRoot.Settings.Monitoring.GlobalRateOfApiRequests = oldSettingsModel.GlobalRateOfApiRequests;
        }

        if (oldSettingsModel.ExecutionRecordsRateOfApiRequests > 0)
        {
            settingsRoot.Settings.Monitoring.ExecutionRecordsRateOfApiRequests = oldSettingsModel.ExecutionRecordsRateOfApiRequests;
        }

        // Convert Boomi accounts
        oldSettingsModel.Boomies?.ConvertToNewSchema(settingsRoot);

        // Update version
        settingsRoot.Version = "1.0.1";
    }

    /// <summary>
    /// Replaces the whole Accounts list rather than merging into it; a null or empty old list
    /// leaves the existing accounts untouched. Null strings become empty strings and null nested
    /// lists become empty lists.
    /// </summary>
    public static void ConvertToNewSchema(this List<BoomiAccountVersion11> boomies, SettingsRoot settingsRoot)
    {
        if (boomies != null && boomies.Count > 0)
        {
            // Numbers and time spans are copied as they are. An old account without
            // MaxLookbackTime therefore gets 0 rather than the new default of 7, and missing time
            // spans become TimeSpan.Zero rather than 4 hours and 1 hour.
            settingsRoot.Settings.Monitoring.Accounts = [.. boomies.Select(old => new BoomiAccount
            {
                Enabled = old.Enabled,
                Name = old.Name ?? string.Empty,
                AccountId = old.AccountId ?? string.Empty,
                Username = old.Username ?? string.Empty,
                PasswordToken = old.PasswordToken ?? string.Empty,
                UseTokenAuthentication = old.UseTokenAuthentication,
                EnableThresholdEvaluation = old.EnableThresholdEvaluation,
                MaxLookbackTime = old.MaxLookbackTime,
                WarningTimeSpan = old.WarningTimeSpan,
                ErrorTimeSpan = old.ErrorTimeSpan,
                CertificateWarningDays = old.CertificateWarningDays,
                CertificateErrorDays = old.CertificateErrorDays,
                EnabledTrendErrorEvaluation = old.EnabledTrendErrorEvaluation,
                NumberOfRetries = old.NumberOfRetries,
                TotalTimeForRetrying = old.TotalTimeForRetrying,

                // Convert ProcessSpecific thresholds with IgnoreFailedExecutions = false
                ProcessSpecific = old.ProcessSpecific?
                    .Select(p => new ProcessThreshold
                    {
                        Name = p.Name ?? string.Empty,
                        AtomName = p.AtomName ?? string.Empty,
                        FolderFullPath = p.FolderFullPath ?? string.Empty,
                        WarningTimeSpan = p.WarningTimeSpan,
                        ErrorTimeSpan = p.ErrorTimeSpan,
                        EnableThresholdEvaluation = p.EnableThresholdEvaluation,
                        EnableClearDateTime = p.EnableClearDateTime,
                        ClearDateTime = p.ClearDateTime,
                        EnabledTrendErrorEvaluation = p.EnabledTrendErrorEvaluation,
                        NumberOfRetries = p.NumberOfRetries,
                        TotalTimeForRetrying = p.TotalTimeForRetrying,

                        // Set the new attributes with default values
                        IgnoreFailedExecutions = false
                    })
                    .ToList() ?? [],

                // Convert CertificateSpecific thresholds
                CertificateSpecific = old.CertificateSpecific?
                    .Select(c => new CertificateThreshold
                    {
                        Name = c.Name ?? string.Empty,
                        EnvironmentName = c.EnvironmentName,
                        WarningDays = c.WarningDays,
                        ErrorDays = c.ErrorDays,
                        Description = c.Description,
                    })
                    .ToList() ?? [],
            })];
        }
    }
}
