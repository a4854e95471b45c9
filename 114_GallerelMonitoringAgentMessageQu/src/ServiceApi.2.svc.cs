/*
 * Builds, caches and returns the plugin's remote configuration as a sorted JSON document with its
 * schema, passes settings export and import to the generic base helpers, and detects Service Bus
 * namespaces newly added to the settings. GetCollectionConfiguration reads the settings file,
 * brings the model up to date through Core.RefreshToLatestVersion, sorts every list so the output
 * order is stable, then serialises it and stores the result under one shared cache key. A static
 * wait-and-retry policy is also declared; it retries on ApiResponseException after 1, 3 and 6
 * seconds.
 */
using log4net;
using Newtonsoft.Json;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.MessageQueue;

/// <summary>
///     Implements the <see cref="Gallerel.Libraries.Service.MonitoringAgentServiceApiBase" />
///     Implements the <see cref="Gallerel.Libraries.Contracts.ServiceContracts.IBaseContract" />
/// </summary>
/// <seealso cref="Gallerel.Libraries.Service.MonitoringAgentServiceApiBase" />
/// <seealso cref="Gallerel.Libraries.Contracts.ServiceContracts.IBaseContract" />
public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract

{
    private static readonly ILog _log =
        LogManager.GetLogger("Gallerel Monitoring Agent - Message Queue Actions");

    private static readonly object lockObj = new();

    /// <summary>
    ///     The configuration cache key
    /// </summary>
    private static readonly string _configurationCacheKey = "configurationCacheKey";

    /// <summary>
    ///     Gets the configuration of the plugin..
    /// </summary>
    /// <returns></returns>
    private Collection GetCollectionConfiguration()
    {
        var cache = new Cache();

        // A null result means nothing is cached under the key, which triggers a full rebuild from
        // the settings file. A cached object of another type would make this cast throw.
        var configuration = (RemoteConfiguration)cache.Get(_configurationCacheKey);

        if (configuration == null)
        {
            configuration = new RemoteConfiguration();

            // The model is updated to the latest settings version before sorting, so the sorting
            // and serialisation below act on the current shape.
            var model = Core.RefreshToLatestVersion(
                ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>()
            );

            // Sort lists

            // ActiveMQs
            if (model.ActiveMQs != null && model.ActiveMQs.Count > 1)
            {
                // Sorting is skipped for zero or one entries because the order cannot change.
                model.ActiveMQs.Sort((a, b) => a.Name.CompareTo(b.Name));
            }

            // Within each ActiveMQ entry, the queue and filter lists are sorted too. The
            // null-conditional calls leave lists that are null untouched.
            foreach (var activeMq in model.ActiveMQs)
            {
                // SpecificQueues 
                activeMq.SpecificQueues?.Sort((a, b) => a.Name.CompareTo(b.Name));

                // ExcludeFilters 
                activeMq.ExcludeFilters?.Sort((a, b) => a.Filter.CompareTo(b.Filter));
            }

            // MSMQs
            if (model.MSMQs != null && model.MSMQs.Count > 1)
            {
                model.MSMQs.Sort((a, b) => a.Name.CompareTo(b.Name));
            }

            foreach (var msmq in model.MSMQs)
            {
                // SpecificQueues 
                msmq.SpecificQueues?.Sort((a, b) => a.Name.CompareTo(b.Name));

                // ExcludeFilters 
                msmq.ExcludeFilters?.Sort((a, b) => a.Filter.CompareTo(b.Filter));
            }

            // ServiceBuses
            if (model.ServiceBuses is { Count: > 1 })
            {
                model.ServiceBuses.Sort((a, b) => a.Name.CompareTo(b.Name));
            }

            // Service Bus queues and topics are ordered by ServiceBusName rather than Name.
            // Resource groups are ordered by Name, and both exclude-filter lists by Filter.
            foreach (var serviceBus in model.ServiceBuses)
            {
                // SpecificQueues
                serviceBus.SpecificQueues?.Sort((a, b) => a.ServiceBusName.CompareTo(b.ServiceBusName));

                // SpecificTopics
                serviceBus.SpecificTopics?.Sort((a, b) => a.ServiceBusName.CompareTo(b.ServiceBusName));

                // QueueExcludeFilter 
                serviceBus.QueueExcludeFilter?.Sort((a, b) => a.Filter.CompareTo(b.Filter));

                // TopicExcludeFilter 
                serviceBus.TopicExcludeFilter?.Sort((a, b) => a.Filter.CompareTo(b.Filter));

                // ResourceGroups 
                serviceBus.ResourceGroups?.Sort((a, b) => a.Name.CompareTo(b.Name));
            }


            // The settings are serialised without indentation, using the PartialSecrets converter
            // setting for protected strings. The schema is attached beside them, so clients
            // receive the data and the schema together.
            configuration.Settings =
                SettingsToJson(model, Formatting.None,
                    ProtectedStringConverterSettings.PartialSecrets);
            configuration.Schema = RemoteConfigJsonHelper.GetSchema();

            // The cache keeps the rebuilt object for _settings.DefaultCacheTime. Calls made in
            // that time return it without reading the file again.
            cache.Add(_configurationCacheKey, configuration, cachePriority: CachePriority.Default,
                _settings.DefaultCacheTime);
        }


        // OK
        return CreateCollection_SingleOk(configuration);
    }

    public override ApiCollection ExportConfiguration()
    {
        // This passes through to the generic base implementation, typed to this plugin's
        // SettingsModel. The import below does the same.
        return ExportConfiguration<SettingsModel>();
    }

    public override ApiCollection ImportConfiguration(string settings)
    {
        return ImportConfiguration<SettingsModel>(settings);
    }

    /// <summary>
    ///     Checks whether newly added ServiceBus namespaces have been found.
    /// </summary>
    public bool ServiceBusConfigurationChanged(SettingsModel settingsModel)
    {
        // Only additions count. Except returns the namespaces in settingsModel that
        // ServiceBusOptionComparer cannot match in the current _settings. For example, current {A,
        // B} and incoming {A, C} give [C] and the method returns true. Incoming {A} gives an empty
        // list and false, even though B was removed.
        var change = false;

        // Check if it is a new namespace added to Configuration
        var newNamespaces = settingsModel.ServiceBuses.Except(_settings.ServiceBuses, new ServiceBusOptionComparer()).ToList();
        if (newNamespaces is { Count: > 0 })
        {
            change = true;
        }


        return change;
    }

    /// <summary>
    ///     Polly Policy - WaitAndRetry
    /// </summary>
    protected static readonly Policy
        policy_136 = Policy.Handle<ApiResponseException>().WaitAndRetry(new List<TimeSpan>
        {
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(3),
            TimeSpan.FromSeconds(6)
        });
}
