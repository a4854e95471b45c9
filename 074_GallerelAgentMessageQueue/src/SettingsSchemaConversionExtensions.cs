/*
 * Converts an old SettingsModelVersion31 object into a SettingsRoot, and repairs values in a
 * SettingsRoot that is already loaded. The top-level ConvertToNewSchema checks both versions,
 * copies the polling interval, environment and debug flag, and hands each of the four old broker
 * lists to its own ConvertToNewSchema overload. Each overload rebuilds the matching list under
 * Settings.Monitoring, and the new version string is stamped at the end. Secrets stored as
 * JsonElement values go through ConvertLegacyProtectedString, which clears any value it cannot
 * decrypt and logs a warning. EnsureDeliveryCounts and
 * SeedAnypointMqSpecificQueueTimeSpansFromBroker run on their own against a SettingsRoot, and
 * their bool result tells whether anything changed.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.Extensions;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue;

/// <summary>
/// Holds no state of its own. Every member is static and changes only the SettingsRoot passed in,
/// so two conversions never share data.
/// </summary>
public static class SettingsSchemaConversionExtensions
{
    /// <summary>
    /// Converts the specified older SettingsModel to a new SettingsRoot format.
    /// The version of the new settings is set to 4.0.1.
    /// </summary>
    public static bool ConvertToNewSchema(
        this SettingsModelVersion31 oldSettingsModel,
        SettingsRoot settingsRoot,
        Newtonsoft.Json.Linq.JObject jObject,
        ILogger? logger = null)
    {
        // Both versions are checked before anything is written. When either one is outside its
        // accepted set, the method returns false and settingsRoot is left exactly as it came in.
        if (!SettingsSchemaConversionVersions.AcceptedOldSettingsVersions.Contains(oldSettingsModel.Version) ||
            !SettingsSchemaConversionVersions.AcceptedMigrationVersions.Contains(settingsRoot.Version)
            )
        {
            // A false result means no field was touched, including Version, so the caller can tell
            // a skipped migration from a completed one.
            return false;
        }

        // A zero or negative polling interval is treated as unset, and the existing
        // Monitoring.IntervalInSeconds is kept.
        if (oldSettingsModel.PollingInterval > 0)
        {
            // Clamps the interval to at least 60 seconds. For example, an old value of 30 becomes
            // 60, and an old value of 120 stays 120.
            settingsRoot.Settings.Monitoring.IntervalInSeconds = Math.Max(60, oldSettingsModel.PollingInterval);
        }

        // Copy the environment value
        settingsRoot.Environment = oldSettingsModel.Environment ?? string.Empty;
        // The debug flag is moved into the Serilog override structure, not into a flat field. See
        // MigrateDebugFlag for how missing levels are built.
        MigrateDebugFlag(oldSettingsModel, settingsRoot);

        // Each list converter replaces its target list only when the old list has items. A null
        // old list is skipped by the null-conditional call, and an empty one returns without
        // change, so the root keeps whatever list it already had.
        oldSettingsModel.ActiveMQs?.ConvertToNewSchema(settingsRoot, logger);
        oldSettingsModel.AnypointMQs?.ConvertToNewSchema(settingsRoot, logger);
        oldSettingsModel.ServiceBuses?.ConvertToNewSchema(settingsRoot, logger);
        // The MSMQ overload takes no logger because its connection string is copied as plain text
        // and is not decrypted.
        oldSettingsModel.MSMQs?.ConvertToNewSchema(settingsRoot);

        // Should be the last thing constructing the object to the newest object
        settingsRoot.Version = "4.0.1";

        // Reaching this line means every broker list was converted and Version now holds 4.0.1.
        return true;
    }

    /// <summary>
    /// Migrates the legacy <c>Debug</c> boolean onto the new configurable per-namespace LogLevel
    /// structure for VERY old SettingsModel. Sets the Serilog "Gallerel" override and preserves
    /// every other level the default sets.
    /// </summary>
    private static void MigrateDebugFlag(SettingsModelVersion31 oldSettingsModel, SettingsRoot settingsRoot)
    {
        // Any value other than true, including the default false, maps to "Error". So a legacy
        // file without debug enabled ends up logging only errors for the Gallerel namespace.
        string level = oldSettingsModel.Debug ? "Debug" : "Error";

        // The ??= steps build only the levels that are missing: SerilogSettingsModel, LogLevel,
        // MinimumLevel and the Override dictionary. Any overrides already stored for other
        // namespaces survive the migration.
        settingsRoot.Serilog ??= new Libraries.Agent.Settings.SerilogSettingsModel { LogLevel = new Libraries.Agent.Settings.LogLevel() };
        settingsRoot.Serilog.LogLevel ??= new Libraries.Agent.Settings.LogLevel();
        settingsRoot.Serilog.LogLevel.MinimumLevel ??= new Libraries.Agent.Settings.MinimumLevel();
        settingsRoot.Serilog.LogLevel.MinimumLevel.Override ??= [];
        // Only the Gallerel key is written, and it replaces any value already set for it.
        settingsRoot.Serilog.LogLevel.MinimumLevel.Override["Gallerel"] = level;
    }

    /// <summary>
    /// Converts the specified older ActiveMQ configurations to a new list of ActiveMqBroker.
    /// </summary>
    public static void ConvertToNewSchema(
        this List<ActiveMQOptionVersion31> activeMQs,
        SettingsRoot settingsRoot,
        ILogger? logger = null)
    {
        // A null or empty input leaves Monitoring.ActiveMqs unchanged. It is not cleared.
        if (activeMQs is not null && activeMQs.Count > 0)
        {
            // Only None and Fixed have counterparts in the new enum. Every other old evaluation
            // type falls back to ActiveMqEvaluationType.None, so such a threshold setting does not
            // carry over.
            static ActiveMqEvaluationType MapActiveMqEvaluationType(EvaluationType oldType) => oldType switch
            {
                EvaluationType.None => ActiveMqEvaluationType.None,
                EvaluationType.Fixed => ActiveMqEvaluationType.Fixed,
                _ => ActiveMqEvaluationType.None
            };

            // The whole ActiveMqs list is replaced, not merged. Each broker and each specific
            // queue gets a fresh Guid, so converting the same old file twice yields different
            // BrokerId and ConfigurationId values. Null strings become empty strings, and every
            // migrated exclude filter is turned on through Enabled = true. ConnectionString and
            // Password are decrypted here, and either one comes back empty if decryption fails.
            settingsRoot.Settings.Monitoring.ActiveMqs = activeMQs
                .Select(old => new ActiveMqBroker
                {
                    BrokerId = Guid.NewGuid(),
                    Name = old.Name ?? string.Empty,
                    Description = old.Description ?? string.Empty,
                    Enabled = old.Enabled,
                    ConnectionString = old.ConnectionString.ConvertLegacyProtectedString("ConnectionString", old.Name, logger),
                    UseAuthentication = old.UseAuthentication,
                    User = old.User ?? string.Empty,
                    Password = old.Password.ConvertLegacyProtectedString("Password", old.Name, logger),
                    WarningLimit = old.WarningLimit,
                    ErrorLimit = old.ErrorLimit,
                    WarningTimeSpan = old.WarningTimeSpan,
                    ErrorTimeSpan = old.ErrorTimeSpan,
                    EvaluationType = MapActiveMqEvaluationType(old.EvaluationType),
                    ExcludeFilters = old.ExcludeFilters?.Select(f => new ExcludeFilter { Filter = f.Filter, Enabled = true }).ToList() ?? new List<ExcludeFilter>(),
                    ExcludedQueues = old.ExcludedQueues?.Select(q => new ExcludeName { Name = q.Name }).ToList() ?? new List<ExcludeName>(),
                    SpecificQueues = old.SpecificQueues?.Select(sq => new ActiveMqSpecificQueue
                    {
                        ConfigurationId = Guid.NewGuid(),
                        Name = sq.Name ?? string.Empty,
                        Description = sq.Description ?? string.Empty,
                        EvaluationType = MapActiveMqEvaluationType(sq.EvaluationType),
                        WarningLimit = sq.WarningLimit,
                        ErrorLimit = sq.ErrorLimit,
                        WarningTimeSpan = sq.WarningTimeSpan,
                        ErrorTimeSpan = sq.ErrorTimeSpan
                    }).ToList() ?? new List<ActiveMqSpecificQueue>()
                }).ToList();
        }
    }

    /// <summary>
    /// Converts the specified older Anypoint MQ configurations to a new list of AnypointMqBroker.
    /// </summary>
    public static void ConvertToNewSchema(
        this List<AnypointMQConfigurationVersion31> anypointMQs,
        SettingsRoot settingsRoot,
        ILogger? logger = null)
    {
        // A null or empty input leaves Monitoring.AnypointMqs as it was.
        if (anypointMQs is not null && anypointMQs.Count > 0)
        {
            // Replaces the whole AnypointMqs list. Unlike ActiveMQ, EvaluationType is copied as it
            // is, without a mapping step. A specific queue's Journal stays null when the old one
            // was null, rather than being created empty. Only Password is decrypted, and it is
            // cleared with a warning when decryption fails. Each broker and each specific queue
            // gets a new Guid.
            settingsRoot.Settings.Monitoring.AnypointMqs = anypointMQs
                .Select(old => new AnypointMqBroker
                {
                    BrokerId = Guid.NewGuid(),
                    Name = old.Name ?? string.Empty,
                    Description = old.Description ?? string.Empty,
                    Enabled = old.Enabled,
                    IsEuPanel = old.IsEuPanel,
                    Environment = old.Environment ?? string.Empty,
                    EnvironmentId = old.EnvironmentId ?? string.Empty,
                    OrganizationId = old.OrganizationId ?? string.Empty,
                    RegionId = old.RegionId ?? string.Empty,
                    UseConnectedAppsAuth = old.UseConnectedAppsAuth,
                    Username = old.Username ?? string.Empty,
                    Password = old.Password.ConvertLegacyProtectedString("Password", old.Name, logger),
                    WarningLimit = old.WarningLimit,
                    ErrorLimit = old.ErrorLimit,
                    WarningTimeSpan = old.WarningTimeSpan,
                    ErrorTimeSpan = old.ErrorTimeSpan,
                    EvaluationType = old.EvaluationType,
                    WarningQuota = old.WarningQuota,
                    ErrorQuota = old.ErrorQuota,
                    ExcludeFilters = old.ExcludeFilters?.Select(f => new ExcludeFilter { Filter = f.Filter, Enabled = true }).ToList() ?? new List<ExcludeFilter>(),
                    ExcludedQueues = old.ExcludedQueues?.Select(q => new ExcludeName { Name = q.Name }).ToList() ?? new List<ExcludeName>(),
                    SpecificQueues = old.SpecificQueues?.Select(sq => new AnypointMqSpecificQueue
                    {
                        ConfigurationId = Guid.NewGuid(),
                        Name = sq.Name ?? string.Empty,
                        Description = sq.Description ?? string.Empty,
                        EvaluationType = sq.EvaluationType,
                        WarningLimit = sq.WarningLimit,
                        ErrorLimit = sq.ErrorLimit,
                        WarningTimeSpan = sq.WarningTimeSpan,
                        ErrorTimeSpan = sq.ErrorTimeSpan,
                        WarningQuota = sq.WarningQuota,
                        ErrorQuota = sq.ErrorQuota,
                        Journal = sq.Journal == null ? null : new AnypointMqQueueThreshold
                        {
                            EvaluationType = sq.Journal.EvaluationType,
                            WarningLimit = sq.Journal.WarningLimit,
                            ErrorLimit = sq.Journal.ErrorLimit,
                            WarningQuota = sq.Journal.WarningQuota,
                            ErrorQuota = sq.Journal.ErrorQuota
                        }
                    }).ToList() ?? new List<AnypointMqSpecificQueue>()
                }).ToList();
        }
    }

    /// <summary>
    /// Converts the specified older ServiceBus configurations to a new list of ServiceBusOption.
    /// </summary>
    public static void ConvertToNewSchema(
        this List<ServiceBusOptionVersion31> serviceBuses,
        SettingsRoot settingsRoot,
        ILogger? logger = null)
    {
        // A null or empty input leaves Monitoring.ServiceBuses as it was.
        if (serviceBuses is not null && serviceBuses.Count > 0)
        {
            // Replaces the whole ServiceBuses list, and each broker gets a new ConfigurationId.
            // ClientSecret and every SAS key connection string are decrypted. A failed SAS key is
            // logged under its NamespaceName rather than the broker name. Every queue, topic and
            // subscription delivery count written here is fixed at 1, because the old model has no
            // such fields. Missing TopicDefault and TopicSubscriptionDefault blocks get built-in
            // thresholds: Fixed, limits 100 and 500, time spans of one and two days, and quotas 75
            // and 90.
            settingsRoot.Settings.Monitoring.ServiceBuses = serviceBuses
                .Select(old => new ServiceBusOption
                {
                    ConfigurationId = Guid.NewGuid(),
                    Name = old.Name ?? string.Empty,
                    Description = old.Description ?? string.Empty,
                    Enabled = old.Enabled,
                    EnabledQueueMonitoring = old.EnabledQueueMonitoring,
                    EnabledTopicMonitoring = old.EnabledTopicMonitoring,
                    TenantId = old.TenantId ?? string.Empty,
                    SubscriptionId = old.SubscriptionId ?? string.Empty,
                    ClientId = old.ClientId ?? string.Empty,
                    ClientSecret = old.ClientSecret.ConvertLegacyProtectedString("ClientSecret", old.Name, logger),
                    UseSASKeys = old.UseSASKeys,
                    SASKeys = old.SASKeys?.Select(sk => new SASKeyInfo
                    {
                        NamespaceName = sk.NamespaceName ?? string.Empty,
                        ConnectionString = sk.ConnectionString.ConvertLegacyProtectedString("ConnectionString", sk.NamespaceName, logger)
                    }).ToList() ?? new List<SASKeyInfo>(),
                    WarningLimit = old.WarningLimit,
                    ErrorLimit = old.ErrorLimit,
                    WarningTimeSpan = old.WarningTimeSpan,
                    ErrorTimeSpan = old.ErrorTimeSpan,
                    EvaluationType = old.EvaluationType,
                    WarningQuota = old.WarningQuota,
                    ErrorQuota = old.ErrorQuota,
                    ResourceGroups = old.ResourceGroups?.Select(rg => new ResourceGroupSettings
                    {
                        Enabled = rg.Enabled,
                        Name = rg.Name ?? string.Empty,
                        Description = rg.Description ?? string.Empty
                    }).ToList() ?? new List<ResourceGroupSettings>(),
                    ExcludedQueues = old.ExcludedQueues?.Select(q => new ExcludeName { Name = q.Name }).ToList() ?? new List<ExcludeName>(),
                    ExcludedTopics = old.ExcludedTopics?.Select(t => new ExcludeName { Name = t.Name }).ToList() ?? new List<ExcludeName>(),
                    QueueExcludeFilter = old.QueueExcludeFilter?.Select(f => new ExcludeFilter { Filter = f.Filter, Enabled = true }).ToList() ?? new List<ExcludeFilter>(),
                    TopicExcludeFilter = old.TopicExcludeFilter?.Select(f => new ExcludeFilter { Filter = f.Filter, Enabled = true }).ToList() ?? new List<ExcludeFilter>(),
                    SpecificQueues = old.SpecificQueues?.Select(sq => new SpecificQueue
                    {
                        QueueName = sq.QueueName ?? sq.Name ?? string.Empty,
                        Description = sq.Description ?? string.Empty,
                        ServiceBusName = sq.ServiceBusName ?? string.Empty,
                        DeleteMessageOnResubmit = sq.DeleteMessageOnResubmit,
                        EvaluationType = sq.EvaluationType,
                        WarningLimit = sq.WarningLimit,
                        ErrorLimit = sq.ErrorLimit,
                        WarningTimeSpan = sq.WarningTimeSpan,
                        ErrorTimeSpan = sq.ErrorTimeSpan,
                        WarningQuota = sq.WarningQuota,
                        ErrorQuota = sq.ErrorQuota,
                        WarningDeliveryCount = 1,
                        ErrorDeliveryCount = 1,
                    }).ToList() ?? new List<SpecificQueue>(),
                    SpecificTopics = old.SpecificTopics?.Select(st => new SpecificTopic
                    {
                        TopicName = st.TopicName ?? string.Empty,
                        Description = st.Description ?? string.Empty,
                        ServiceBusName = st.ServiceBusName ?? string.Empty,
                        EvaluationType = st.EvaluationType,
                        WarningLimit = st.WarningLimit,
                        ErrorLimit = st.ErrorLimit,
                        WarningTimeSpan = st.WarningTimeSpan,
                        ErrorTimeSpan = st.ErrorTimeSpan,
                        WarningQuota = st.WarningQuota,
                        ErrorQuota = st.ErrorQuota,
                        TopicSettings = st.TopicSettings == null ? new QuotaTimeLimit() : new QuotaTimeLimit
                        {
                            EvaluationType = st.TopicSettings.EvaluationType,
                            WarningLimit = st.TopicSettings.WarningLimit,
                            ErrorLimit = st.TopicSettings.ErrorLimit,
                            WarningTimeSpan = st.TopicSettings.WarningTimeSpan,
                            ErrorTimeSpan = st.TopicSettings.ErrorTimeSpan,
                            WarningQuota = st.TopicSettings.WarningQuota,
                            ErrorQuota = st.TopicSettings.ErrorQuota
                        },
                        SpecificTopicSubscriptions = st.SpecificTopicSubscriptions?.Select(sub => new SpecificTopicSubscription
                        {
                            SubscriptionName = sub.SubscriptionName ?? string.Empty,
                            TopicName = sub.TopicName ?? string.Empty,
                            Description = sub.Description ?? string.Empty,
                            ServiceBusName = sub.ServiceBusName ?? string.Empty,
                            DeleteMessageOnResubmit = sub.DeleteMessageOnResubmit,
                            EvaluationType = sub.EvaluationType,
                            WarningLimit = sub.WarningLimit,
                            ErrorLimit = sub.ErrorLimit,
                            WarningTimeSpan = sub.WarningTimeSpan,
                            ErrorTimeSpan = sub.ErrorTimeSpan,
                            WarningQuota = sub.WarningQuota,
                            ErrorQuota = sub.ErrorQuota,
                            WarningDeliveryCount = 1,
                            ErrorDeliveryCount = 1
                        }).ToList() ?? new List<SpecificTopicSubscription>()
                    }).ToList() ?? new List<SpecificTopic>(),
                    TopicDefault = old.TopicDefault == null ? new QuotaTimeLimit
                    {
                        EvaluationType = EvaluationType.Fixed,
                        WarningLimit = 100,
                        ErrorLimit = 500,
                        WarningTimeSpan = TimeSpan.Parse("1.00:00:00"),
                        ErrorTimeSpan = TimeSpan.Parse("2.00:00:00"),
                        WarningQuota = 75,
                        ErrorQuota = 90
                    } : new QuotaTimeLimit
                    {
                        EvaluationType = old.TopicDefault.EvaluationType,
                        WarningLimit = old.TopicDefault.WarningLimit,
                        ErrorLimit = old.TopicDefault.ErrorLimit,
                        WarningTimeSpan = old.TopicDefault.WarningTimeSpan,
                        ErrorTimeSpan = old.TopicDefault.ErrorTimeSpan,
                        WarningQuota = old.TopicDefault.WarningQuota,
                        ErrorQuota = old.TopicDefault.ErrorQuota
                    },
                    TopicSubscriptionDefault = old.TopicSubscriptionDefault == null ? new QuotaTimeDeliveryLimit
                    {
                        EvaluationType = EvaluationType.Fixed,
                        WarningLimit = 100,
                        ErrorLimit = 500,
                        WarningTimeSpan = TimeSpan.Parse("1.00:00:00"),
                        ErrorTimeSpan = TimeSpan.Parse("2.00:00:00"),
                        WarningQuota = 75,
                        ErrorQuota = 90,
                        WarningDeliveryCount = 1,
                        ErrorDeliveryCount = 1
                    } : new QuotaTimeDeliveryLimit
                    {
                        EvaluationType = old.TopicSubscriptionDefault.EvaluationType,
                        WarningLimit = old.TopicSubscriptionDefault.WarningLimit,
                        ErrorLimit = old.TopicSubscriptionDefault.ErrorLimit,
                        WarningTimeSpan = old.TopicSubscriptionDefault.WarningTimeSpan,
                        ErrorTimeSpan = old.TopicSubscriptionDefault.ErrorTimeSpan,
                        WarningQuota = old.TopicSubscriptionDefault.WarningQuota,
                        ErrorQuota = old.TopicSubscriptionDefault.ErrorQuota,
                        WarningDeliveryCount = 1,
                        ErrorDeliveryCount = 1
                    }
                }).ToList();
        }
    }

    /// <summary>
    /// Converts the specified older MSMQ configurations to a new list of MsmqComputer.
    /// </summary>
    public static void ConvertToNewSchema(
        this List<MsmqOptionVersion31> msmqsV31,
        SettingsRoot settingsRoot)
    {
        // Uses an early return instead of a wrapping if. A null or empty input still leaves
        // Monitoring.Msmqs unchanged.
        if (msmqsV31 is null || msmqsV31.Count == 0)
            return;
		// Converts by underlying numeric value, so each old EvaluationType member becomes the
		// MsmqEvaluationType member with the same number. No name matching or fallback is applied.
		static MsmqEvaluationType MapMsmqEvaluationType(EvaluationType oldType) =>
			(MsmqEvaluationType)oldType;
		// Replaces the whole Msmqs list, and each computer and specific queue gets a new Guid.
		// ConnectionString is copied as plain text, with null becoming empty. A null Journal, at
		// computer or queue level, becomes a default MsmqJournalThreshold rather than staying
		// null, so later code can read journal thresholds without a null check.
		settingsRoot.Settings.Monitoring.Msmqs = msmqsV31
            .Select(old => new MsmqComputer
            {
                ComputerId = Guid.NewGuid(),
                Name = old.Name ?? string.Empty,
                Description = old.Description ?? string.Empty,
                Enabled = old.Enabled,
                ConnectionString = old.ConnectionString ?? string.Empty,
                ListPublicQueues = old.ListPublicQueues,
                ListPrivateQueues = old.ListPrivateQueues,
                ListSystemQueues = old.ListSystemQueues,
                EvaluationType = MapMsmqEvaluationType(old.EvaluationType),
                WarningLimit = old.WarningLimit,
                ErrorLimit = old.ErrorLimit,
                WarningQuota = old.WarningQuota,
                ErrorQuota = old.ErrorQuota,
                WarningTimeSpan = old.WarningTimeSpan,
                ErrorTimeSpan = old.ErrorTimeSpan,
                Journal = old.Journal == null ? new MsmqJournalThreshold() : new MsmqJournalThreshold
                {
                    EvaluationType = MapMsmqEvaluationType(old.Journal.EvaluationType),
                    WarningLimit = old.Journal.WarningLimit,
                    ErrorLimit = old.Journal.ErrorLimit,
                    WarningQuota = old.Journal.WarningQuota,
                    ErrorQuota = old.Journal.ErrorQuota
                },
                SpecificQueues = old.SpecificQueues?.Select(sq => new MsmqSpecificQueue
                {
                    ConfigurationId = Guid.NewGuid(),
                    Name = sq.Name ?? string.Empty,
                    Description = sq.Description ?? string.Empty,
                    EvaluationType = MapMsmqEvaluationType(sq.EvaluationType),
                    WarningLimit = sq.WarningLimit,
                    ErrorLimit = sq.ErrorLimit,
                    WarningQuota = sq.WarningQuota,
                    ErrorQuota = sq.ErrorQuota,
                    WarningTimeSpan = sq.WarningTimeSpan,
                    ErrorTimeSpan = sq.ErrorTimeSpan,
                    Journal = sq.Journal == null ? new MsmqJournalThreshold() : new MsmqJournalThreshold
                    {
                        EvaluationType = MapMsmqEvaluationType(sq.Journal.EvaluationType),
                        WarningLimit = sq.Journal.WarningLimit,
                        ErrorLimit = sq.Journal.ErrorLimit,
                        WarningQuota = sq.Journal.WarningQuota,
                        ErrorQuota = sq.Journal.ErrorQuota
                    }
                }).ToList() ?? new List<MsmqSpecificQueue>(),
                ExcludeFilters = old.ExcludeFilters?.Select(f => new ExcludeFilter { Filter = f.Filter, Enabled = true }).ToList() ?? new List<ExcludeFilter>(),
                ExcludedQueues = old.ExcludedQueues?.Select(q => new ExcludeName { Name = q.Name }).ToList() ?? new List<ExcludeName>()
            }).ToList();
    }

    /// <summary>
    /// Ensures that the delivery-count fields on every Service Bus broker and its child
    /// queues/subscriptions have a valid minimum value of 1. Settings with a version lower
    /// than 4.0.1 are left untouched. Returns true when any value was changed.
    /// </summary>
    public static bool EnsureDeliveryCounts(this SettingsRoot settingsRoot)
    {
        // Becomes true as soon as any single count is raised. The loops still run to the end, so
        // every broker is repaired in one call.
        bool changed = false;


        // A root still on an older version, such as one still reporting 3.1, returns false without
        // inspecting anything. The delivery-count checks apply only to the 4.0.1 schema or later.
        if (settingsRoot.Version.IsLowerThan("4.0.1"))
        {
            return false;
        }

        // A missing Settings, Monitoring or ServiceBuses list ends the method with false.
        if (settingsRoot.Settings?.Monitoring?.ServiceBuses is not null)
        {
            foreach (var broker in settingsRoot.Settings.Monitoring.ServiceBuses)
            {
                // Counts of zero or below are raised to 1. Positive values are left alone. For
                // example, 0 or -3 become 1, and 5 stays 5.
                if (broker.WarningDeliveryCount <= 0)
                {
                    broker.WarningDeliveryCount = 1;
                    changed = true;
                }

                if (broker.ErrorDeliveryCount <= 0)
                {
                    broker.ErrorDeliveryCount = 1;
                    changed = true;
                }

                // TopicSubscriptionDefault and the per-topic subscriptions are checked only inside
                // this branch. A broker with no TopicSubscriptionDefault leaves its specific topic
                // subscriptions as they are.
                if (broker.TopicSubscriptionDefault is not null)
                {
                    if (broker.TopicSubscriptionDefault.WarningDeliveryCount <= 0)
                    {
                        broker.TopicSubscriptionDefault.WarningDeliveryCount = 1;
                        changed = true;
                    }

                    if (broker.TopicSubscriptionDefault.ErrorDeliveryCount <= 0)
                    {
                        broker.TopicSubscriptionDefault.ErrorDeliveryCount = 1;
                        changed = true;
                    }

                    // Specific topics and their subscriptions
                    if (broker.SpecificTopics is not null)
                    {
                        foreach (var topic in broker.SpecificTopics)
                        {
                            // Topics with a null subscription list are skipped. Topic-level counts
                            // are not examined, only the subscriptions' counts.
                            if (topic.SpecificTopicSubscriptions is not null)
                            {
                                foreach (var sub in topic.SpecificTopicSubscriptions)
                                {
                                    if (sub.WarningDeliveryCount <= 0)
                                    {
                                        sub.WarningDeliveryCount = 1;
                                        changed = true;
                                    }

                                    if (sub.ErrorDeliveryCount <= 0)
                                    {
                                        sub.ErrorDeliveryCount = 1;
                                        changed = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Specific queues
                if (broker.SpecificQueues is not null)
                {
                    // Specific queues are checked whether or not TopicSubscriptionDefault exists,
                    // using the same rule of raising values at or below zero to 1.
                    foreach (var queue in broker.SpecificQueues)
                    {
                        if (queue.WarningDeliveryCount <= 0)
                        {
                            queue.WarningDeliveryCount = 1;
                            changed = true;
                        }

                        if (queue.ErrorDeliveryCount <= 0)
                        {
                            queue.ErrorDeliveryCount = 1;
                            changed = true;
                        }
                    }
                }
            }
        }

        // The caller can use a true result to decide whether the changed settings need to be saved
        // again.
        return changed;
    }

    /// <summary>
    /// Seeds an unset <see cref="AnypointMqSpecificQueue.WarningTimeSpan"/> /
    /// <see cref="AnypointMqSpecificQueue.ErrorTimeSpan"/> from its parent broker.
    /// Only a <see cref="TimeSpan.Zero"/> timespan is filled, so a per-queue override
    /// is never overwritten by the broker value. Returns true when any value was changed.
    /// </summary>
    public static bool SeedAnypointMqSpecificQueueTimeSpansFromBroker(this SettingsRoot settingsRoot)
    {
        // Any missing level in the Settings, Monitoring or AnypointMqs chain ends the method with
        // false.
        var brokers = settingsRoot.Settings?.Monitoring?.AnypointMqs;
        if (brokers is null) return false;

        bool changed = false;

        // Each queue is filled only from its own parent broker, never from another broker in the
        // list.
        foreach (var broker in brokers)
        {
            // SpecificQueues is read directly. The ConvertToNewSchema overload above always fills
            // it with a list.
            foreach (var queue in broker.SpecificQueues)
            {
                // For example, a broker warning span of 1 hour fills a queue whose span is zero,
                // while a queue set to 30 minutes stays at 30 minutes. When the broker span is
                // also zero, nothing is written and changed stays false for this field.
                if (queue.WarningTimeSpan == TimeSpan.Zero && broker.WarningTimeSpan != TimeSpan.Zero)
                {
                    queue.WarningTimeSpan = broker.WarningTimeSpan;
                    changed = true;
                }

                // The error span follows the same rule as the warning span but is checked on its
                // own, so one call can fill just one of the two fields.
                if (queue.ErrorTimeSpan == TimeSpan.Zero && broker.ErrorTimeSpan != TimeSpan.Zero)
                {
                    queue.ErrorTimeSpan = broker.ErrorTimeSpan;
                    changed = true;
                }
            }
        }

        // True only when at least one queue received a span from its broker.
        return changed;
    }

    /// <summary>
    /// Decrypts a legacy protected string. When the payload was protected by another account or
    /// machine, or is corrupt, it cannot be decrypted; such a value is dropped and warned about
    /// rather than failing the whole settings load, so the operator can re-enter just the affected credential.
    /// </summary>
    private static string ConvertLegacyProtectedString(
        this JsonElement protectedValue,
        string settingName,
        string? configurationName,
        ILogger? logger)
    {
        // Only the Protected part of the normalized JsonElement is passed on to decryption. The
        // configuration name is not involved until logging.
        string protectedString = CommonHelper.NormalizeProtectedString(protectedValue).Protected;
        // A null result is the failure signal checked next.
        string? decrypted = UpdateSettingsSchema.DecryptOldString(protectedString);

        if (decrypted is null)
        {
            // The message names the setting and the configuration through structured placeholders.
            // A null configuration name is logged as an empty string. No logger means the failure
            // passes silently.
            logger?.LogWarning(
                "Could not decrypt {SettingName} for configuration '{ConfigurationName}' while importing the legacy settings file. The value was protected by another user or on another machine, or it is corrupt. It has been cleared and must be entered again.",
                settingName, configurationName ?? string.Empty);
            // An empty string is returned on failure, so the new model never holds a null secret
            // and conversion carries on with the next field.
            return string.Empty;
        }

        // The decrypted plain text is returned as it is. The caller stores it directly in the new
        // settings object.
        return decrypted;
    }
}
