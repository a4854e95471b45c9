/*
 * Migrates a legacy settings model into the current SettingsRoot in place. ConvertToNewSchema
 * fills in any missing containers, keeps an existing environment, raises the monitoring interval
 * to a floor, replaces the broker list and then sets the version. Each legacy broker and its
 * nested quota, limit, per-item and filter entries go through an overloaded private ToNewSchema
 * that copies fields across. These overloads turn null strings into empty ones and null objects
 * into default instances. Broker passwords are decrypted through the legacy protection helpers
 * before being stored.
 */
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.RabbitMQ.Settings;

/// <summary>
/// Converts the legacy settings model (schema 1.7) to the modern schema (2.0.1).
/// </summary>
public static class SettingsSchemaConversionExtensions
{
    /// <summary>
    /// The result is written into settingsRoot rather than returned, so callers observe the
    /// migration through the object they passed.
    /// </summary>
    public static void ConvertToNewSchema(this SettingsModelVersion17? oldSettingsModel, SettingsRoot settingsRoot)
    {
        // A null legacy model leaves settingsRoot untouched, including its version.
        if (oldSettingsModel is null)
        {
            return;
        }

        // Map settings.
        settingsRoot.Settings ??= new AgentSettingsModel();
        // Creating these containers first lets the assignments below dereference them without null
        // checks.
        settingsRoot.Settings.Monitoring ??= new Monitoring();

        // An environment already set on the new model wins. Only an empty or null one is replaced
        // by the legacy value, or by an empty string if that is also null.
        if (string.IsNullOrEmpty(settingsRoot.Environment))
        {
            settingsRoot.Environment = oldSettingsModel.Environment ?? string.Empty;
        }

        // This reads the new model's own interval, not a legacy value, and applies a floor of 60.
        // For example, 30 or 0 becomes 60, while 90 stays 90.
        settingsRoot.Settings.Monitoring.IntervalInSeconds = settingsRoot.Settings.Monitoring.IntervalInSeconds <= 60
            ? 60
            : settingsRoot.Settings.Monitoring.IntervalInSeconds;

        // The broker list is replaced, not merged. A null legacy list gives an empty list, and
        // each null entry becomes a default RabbitMqBrokerSettings.
        settingsRoot.Settings.Monitoring.Brokers = oldSettingsModel.Brokers?
            .Select(ToNewSchema)
            .ToList() ?? [];

        // Update schema version.
        settingsRoot.Version = "2.0.1";
    }

    /// <summary>
    /// A null entry yields a default-constructed broker rather than being dropped, so the output
    /// list keeps the legacy count.
    /// </summary>
    private static RabbitMqBrokerSettings ToNewSchema(this QueueManagerVersion17? oldBroker)
    {
        if (oldBroker is null)
        {
            return new RabbitMqBrokerSettings();
        }

        // The password is normalized, its Protected part is passed to the legacy decryptor, and a
        // null result is stored as an empty string. Absent nested threshold objects fall back to
        // default instances.
        return new RabbitMqBrokerSettings
        {
            Name = oldBroker.Name ?? string.Empty,
            Enabled = oldBroker.Enabled,
            Description = oldBroker.Description,
            ApiUri = oldBroker.APIUri ?? string.Empty,
            Username = oldBroker.Username ?? string.Empty,
            Password = UpdateSettingsSchema.DecryptOldString(WebRequesterService.NormalizeProtectedString(oldBroker.Password).Protected) ?? string.Empty,
            Timeout = oldBroker.Timeout,

            QueueQuota = oldBroker.QueueQuota?.ToNewSchema() ?? new QuotaTimeLimit(),
            FreeDisk = oldBroker.FreeDisk?.ToNewSchema() ?? new Limit(),
            FreeMemory = oldBroker.FreeMemory?.ToNewSchema() ?? new QuotaLimit(),

            SpecificQueues = oldBroker.SpecificQueues?
                .Select(ToNewSchema)
                .ToList() ?? [],

            SpecificFreeDisk = oldBroker.SpecificFreeDisk?
                .Select(ToNewSchema)
                .ToList() ?? [],

            SpecificFreeMemory = oldBroker.SpecificFreeMemory?
                .Select(ToNewSchema)
                .ToList() ?? [],

            ExcludeFilters = oldBroker.ExcludeFilters?
                .Select(ToNewSchema)
                .ToList() ?? []
        };
    }

    /// <summary>
    /// Copies the quota, time-span and limit fields one to one; null input gives default
    /// thresholds.
    /// </summary>
    private static QuotaTimeLimit ToNewSchema(this QuotaTimeLimitVersion17? old)
    {
        if (old is null)
        {
            return new QuotaTimeLimit();
        }

        return new QuotaTimeLimit
        {
            WarningQuota = old.WarningQuota,
            ErrorQuota = old.ErrorQuota,
            WarningTimeSpan = old.WarningTimeSpan,
            ErrorTimeSpan = old.ErrorTimeSpan,
            EvaluationType = old.EvaluationType,
            WarningLimit = old.WarningLimit,
            ErrorLimit = old.ErrorLimit
        };
    }

    /// <summary>
    /// Only the evaluation type and the two limits carry over.
    /// </summary>
    private static Limit ToNewSchema(this LimitVersion17? old)
    {
        if (old is null)
        {
            return new Limit();
        }

        return new Limit
        {
            EvaluationType = old.EvaluationType,
            WarningLimit = old.WarningLimit,
            ErrorLimit = old.ErrorLimit
        };
    }

    /// <summary>
    /// Same as the time-limited quota overload, minus the time spans.
    /// </summary>
    private static QuotaLimit ToNewSchema(this QuotaLimitVersion17? old)
    {
        if (old is null)
        {
            return new QuotaLimit();
        }

        return new QuotaLimit
        {
            WarningQuota = old.WarningQuota,
            ErrorQuota = old.ErrorQuota,
            EvaluationType = old.EvaluationType,
            WarningLimit = old.WarningLimit,
            ErrorLimit = old.ErrorLimit
        };
    }

    /// <summary>
    /// A blank or whitespace virtual host name becomes "/". For example, " " maps to "/", while
    /// "orders" stays "orders".
    /// </summary>
    private static SpecificQueue ToNewSchema(this SpecificQueueVersion17? old)
    {
        if (old is null)
        {
            return new SpecificQueue();
        }

        return new SpecificQueue
        {
            VirtualHostConfigName = old.VirtualHostConfigName,
            VirtualHostName = string.IsNullOrWhiteSpace(old.VirtualHostName) ? "/" : old.VirtualHostName,
            Name = old.Name ?? string.Empty,
            Description = old.Description,
            WarningQuota = old.WarningQuota,
            ErrorQuota = old.ErrorQuota,
            WarningTimeSpan = old.WarningTimeSpan,
            ErrorTimeSpan = old.ErrorTimeSpan,
            EvaluationType = old.EvaluationType,
            WarningLimit = old.WarningLimit,
            ErrorLimit = old.ErrorLimit
        };
    }

    /// <summary>
    /// Null names become empty strings; other fields copy unchanged.
    /// </summary>
    private static SpecificFreeDisk ToNewSchema(this SpecificFreeDiskVersion17? old)
    {
        if (old is null)
        {
            return new SpecificFreeDisk();
        }

        return new SpecificFreeDisk
        {
            Name = old.Name ?? string.Empty,
            Description = old.Description,
            EvaluationType = old.EvaluationType,
            WarningLimit = old.WarningLimit,
            ErrorLimit = old.ErrorLimit
        };
    }

    /// <summary>
    /// Mirrors the free-disk mapping, adding the two quota fields.
    /// </summary>
    private static SpecificFreeMemory ToNewSchema(this SpecificFreeMemoryVersion17? old)
    {
        if (old is null)
        {
            return new SpecificFreeMemory();
        }

        return new SpecificFreeMemory
        {
            Name = old.Name ?? string.Empty,
            Description = old.Description,
            WarningQuota = old.WarningQuota,
            ErrorQuota = old.ErrorQuota,
            EvaluationType = old.EvaluationType,
            WarningLimit = old.WarningLimit,
            ErrorLimit = old.ErrorLimit
        };
    }

    /// <summary>
    /// Null filter text becomes an empty string; the Enabled flag copies unchanged.
    /// </summary>
    private static ExcludeFilter ToNewSchema(this ExcludeFilterVersion17? old)
    {
        if (old is null)
        {
            return new ExcludeFilter();
        }

        return new ExcludeFilter { Filter = old.Filter ?? string.Empty, Enabled = old.Enabled };
    }
}
