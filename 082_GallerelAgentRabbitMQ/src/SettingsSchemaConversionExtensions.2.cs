using Gallerel.Agent.RabbitMQ.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.RabbitMQ;

public static class SettingsSchemaConversionExtensions
{
    /// <summary>
    /// Converts an old settings model (v&lt; 2.0) to the new schema (v2.x).
    /// Maps all broker descriptions to the Description field.
    /// </summary>
    /// <param name="oldModel">The old settings model to convert</param>
    /// <param name="settingsRoot">The root settings containing values to be updated.</param>
    /// <param name="logger">Optional logger for conversion messages</param>
    public static void ConvertToNewSchema(this SettingsModelVersion17 oldModel, SettingsRoot settingsRoot, ILogger? logger = null)
    {
        if (oldModel is null)
            throw new ArgumentNullException(nameof(oldModel));

        // Global Settings is lost here. AgentLogging -> standard for DiagnosticsLogs Minimum level now. 

        if (oldModel.Brokers != null)
        {
            // Upgrading from SettingsModelVersion17 - Now every SpecificFreeDisk is REQUIRED to have the EvaluationType?? Well, fix default anyway for Global setting for FreeDisk in SettingsModelVersion17...
            int minimumLevel = oldModel.Debug ? 1 : 2; // Important, level 0 is BLANK, 1 is Debug, 2 is Error

            // Brokers are replaced, not merged, so running the conversion twice cannot create
            // duplicates.
            settingsRoot.Settings!.Monitoring.Brokers.Clear();
            foreach (var oldBroker in oldModel.Brokers)
            {
                oldBroker.FreeDisk.WarningLimit = SetDefaultIfLowerThenMinimumlevel(oldBroker.FreeDisk.WarningLimit, minimumLevel);
                // Every migrated exclude filter is enabled. A legacy broker without this list
                // is skipped here.
                oldBroker.ExcludeFilters?.ForEach(ex => ex.Enabled = true);

                oldBroker.SpecificFreeDisk?.ForEach(f =>
                {
                    f.WarningLimit = SetDefaultIfLowerThenMinimumlevel(f.WarningLimit, minimumLevel);
                });

                var newBroker = new RabbitMqBrokerSettings
                {
                    Enabled = !oldBroker.IsDeleted,
                    Name = oldBroker.Name,
                    ApiUri = oldBroker.APIUri,
                    Username = oldBroker.Username,
                    Password = oldBroker.Password.DecryptOldString(), // Need to DECRYPT the old password now, it will be encrypted later when written to new settings file.
                    Timeout = oldBroker.Timeout,
                    IntervalInSeconds = oldBroker.IntervalInSeconds,

                    QueueQuota = oldBroker.QueueQuota,
                    FreeDisk = oldBroker.FreeDisk,
                    FreeMemory = oldBroker.FreeMemory,
                    SpecificQueues = oldBroker.SpecificQueues,
                    SpecificFreeDisk = oldBroker.SpecificFreeDisk,
                    SpecificFreeMemory = oldBroker.SpecificFreeMemory,
                    ExcludeFilters = oldBroker.ExcludeFilters,

                    ConfigurationId = Guid.NewGuid(),
                    Description = oldBroker.Description,
                };

                settingsRoot.Settings!.Monitoring.Brokers.Add(newBroker);
            }
        }
        else
            settingsRoot.Settings!.Monitoring.Brokers.Clear();

        // Always set, even with no brokers, so UpdateFrom201To900 then bumps it in the same run.
        settingsRoot.Version = UpdateSettingsSchema.FINAL_VERSION;
    }

    private static int SetDefaultIfLowerThenMinimumlevel(int value, int minimumLevel)
    {
        return value < minimumLevel ? minimumLevel : value;
    }
}
