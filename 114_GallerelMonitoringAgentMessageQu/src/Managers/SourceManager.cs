/*
 * Builds a Source that reports the applications, categories and resources, each with a health
 * status, of every enabled ActiveMQ, MSMQ, Azure Service Bus and AnypointMQ configuration found in
 * the JSON settings file. GetSource first waits until UpdateServiceBusQueueWorkerInformation has
 * supplied the Azure subscriptions and namespaces, because the constructor starts with the
 * updating flag set. It then calls the family methods in a fixed order and passes one application
 * id counter through all of them. Each family method adds its categories, one application per
 * configuration, a status resource, the discovered queue resources and a Failure resource for each
 * configured specific queue that was not found. The Service Bus path also publishes the enabled
 * options for the ServiceBusOptions property and caches resource group lookups for 15 minutes
 * under a retry policy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using LazyCache;
using Newtonsoft.Json;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems;
using Gallerel.MonitoringAgent.AnypointMQ.Helpers;
using Gallerel.MonitoringAgent.AnypointMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.AnypointMQ;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.MSMQ;
using Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using log4net;
using ActiveMQHelper = Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers.ActiveMQHelper;
using AnypointMQHelper = Gallerel.MonitoringAgent.MessageQueue.Helpers.AnypointMQ.AnypointMQHelper;
using MSMQHelper = Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers.MSMQHelper;
using ServiceBusHelper = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers.ServiceBusHelper;
using MessageQueueCategories = Gallerel.MonitoringAgent.MessageQueue.Base.Models.MessageQueueCategories;

namespace Gallerel.MonitoringAgent.MessageQueue.Managers;

/// <summary>
///     The manager class for the monitoring MQ services.
/// </summary>
public class SourceManager
{
    /// <summary>
    ///     The policy_136
    /// </summary>
    public static readonly Polly.Policy policy_136 = Polly.RetrySyntax
       .WaitAndRetry(
           PolicyExt.HandleExcept<Exception>(ex => ex is UnauthorizedAccessException ||
                                                   (ex is ApiResponseException apiResponseException &&
                                                    IsNotFoundException(apiResponseException))),
           new List<TimeSpan> {
               TimeSpan.FromSeconds(1),
               TimeSpan.FromSeconds(3),
               TimeSpan.FromSeconds(6)
           });

    /// <summary>
    /// Shared by all instances; most progress messages go through LogDebug and are written only in
    /// debug mode, while errors and warnings are always logged.
    /// </summary>
    private static readonly ILog _log =
        LogManager.GetLogger("Gallerel Monitoring Agent - Message Queue Source Manager");

    /// <summary>
    /// Created per instance in the constructor. It holds only resource group lookups, keyed by
    /// subscription id and group name with a 15 minute absolute expiry, and a key is removed
    /// whenever its lookup fails.
    /// </summary>
    internal readonly LazyCache.IAppCache _cache;
    /// <summary>
    /// The constructor casts the incoming settings to ExtendedServiceSettings, so passing any other
    /// implementation throws InvalidCastException at construction.
    /// </summary>
    private readonly IServiceSettings _settings;

    /// <summary>
    /// Stays null until a GetSource call reaches the Service Bus family. Until then the
    /// ServiceBusOptions getter keeps waiting, and if no Service Bus configuration is enabled it
    /// stays null.
    /// </summary>
    private List<ServiceBusOption> _serviceBusOptions;
    /// <summary>
    /// True from construction until UpdateServiceBusQueueWorkerInformation clears it; nothing in
    /// this class sets it back to true. GetSource waits while it is set.
    /// </summary>
    private bool _updatingResourcesFromWorkItem;
    /// <summary>
    /// Rejects a second GetSource call while one is running. It is set inside the try block and
    /// cleared in the finally block.
    /// </summary>
    private bool _gettingSource;

    /// <summary>
    ///     Constructor that initializes the member variables.
    /// </summary>
    /// <param name="settings">Instance of ServiceSettings.</param>
    /// <param name="workItemController">Instance of WorkItemController</param>
    public SourceManager(ref IServiceSettings settings, ref WorkItemController workItemController)
    {
        WorkItemController = workItemController;
        _settings = (ExtendedServiceSettings)settings;
        // Starting in the updating state makes GetSource wait for the first worker update rather
        // than run without subscription and namespace data.
        _updatingResourcesFromWorkItem = true;
        _cache = new LazyCache.CachingService();
    }

    /// <summary>
    ///     Gets or sets instance of the WorkItemController
    /// </summary>
    public WorkItemController WorkItemController { get; set; }

    /// <summary>
    ///     Gets if Updating Settings or Resources
    /// </summary>
    public bool Updating => _updatingResourcesFromWorkItem;

    /// <summary>
    /// Keyed by "{configuration name}/{resource group name}", the key format looked up when
    /// namespaces are read for a resource group.
    /// </summary>
    private Dictionary<string, List<Namespace>> Namespaces { get; set; }

    /// <summary>
    /// Matched against each Service Bus configuration by SubscriptionId; a configuration with no
    /// match is reported as a Failure.
    /// </summary>
    private List<Subscription> Subscriptions { get; set; }

    /// <summary>
    /// Used by the retry policy predicate. It is true only when the exception carries a response
    /// whose status is 404.
    /// </summary>
    private static bool IsNotFoundException(ApiResponseException ex)
    {
        // An ApiResponseException without a response is not treated as a 404.
        return ex.Response != null && ex.Response.StatusCode == HttpStatusCode.NotFound;
    }

    /// <summary>
    ///     Gets the Service Bus Configuration
    /// </summary>
    public List<ServiceBusOption> ServiceBusOptions
    {
        // Loops on the field with no pause between checks and returns as soon as a GetSource call
        // has stored the enabled Service Bus options.
        get
        {
            var watch = new Stopwatch();
            watch.Start();

            while (_serviceBusOptions == null)
            {
                if (_serviceBusOptions != null)
                {
                    break;
                }

                // After 120 seconds without options the getter throws a plain Exception, so
                // callers never receive null from it.
                if (watch.Elapsed.TotalSeconds > 120)
                {
                    throw new Exception("Timeout while waiting for the internal source, waited for more than 120 seconds");
                }
            }

            return _serviceBusOptions;
        }
    }

    /// <summary>
    ///     The method can be used to Update the Service Bus Resources
    /// </summary>
    /// <param name="subscriptions">The subscriptions.</param>
    /// <param name="namespacesPerResourceGroup">Name Spaces per Resource Group</param>
    internal void UpdateServiceBusQueueWorkerInformation(List<Subscription> subscriptions, Dictionary<string, List<Namespace>> namespacesPerResourceGroup)
    {
        // Either argument is stored as given, including null. The debug message uses
        // null-conditional counts, so a null list prints an empty count.
        Namespaces = namespacesPerResourceGroup;
        Subscriptions = subscriptions;
        // Clearing the flag releases any GetSource call waiting in its polling loop.
        _updatingResourcesFromWorkItem = false;
        LogDebug($"UpdateServiceBusQueueWorkerInformation: Updating Source From Worker. Subscriptions count: {Subscriptions?.Count}, Namespaces count: {Namespaces?.Count}");
    }

    /// <summary>
    ///     The method DebugLogs messages when debug mode is on
    /// </summary>
    /// <param name="msg">The string to log to file</param>
    private static void LogDebug(string msg)
    {
        // DebugFlag.DebugMode is checked on every call, so switching it takes effect for the next
        // message.
        if (DebugFlag.DebugMode)
        {
            _log.Debug(msg);
        }
    }

    /// <summary>
    ///     The method returns a dictionary of MQ Resources in use on the server.
    /// </summary>
    /// <returns>Dictionary UI object</returns>
    public Source GetSource()
    {
        // A concurrent call fails at once rather than waiting. This throw happens before the try
        // block, so it does not clear the flag of the call that is still running.
        if (_gettingSource)
        {
            throw new Exception("GetSource is already running, please wait until the previous call is finished, you may need to increase the timeout");
        }

        try
        {
            // Setting the flag inside the try block means the finally block always clears it,
            // whether the method returns normally or fails.
            _gettingSource = true;

            var watch = Stopwatch.StartNew();

            // Polls every 100 ms. If the worker has not delivered subscriptions and namespaces
            // within 60 seconds, the call fails and the exception is logged and rethrown below.
            while (Updating)
            {
                if (watch.Elapsed.TotalSeconds > 60)
                {
                    throw new Exception("Timeout while waiting for the internal source, waited for more than 60 seconds");
                }

                Thread.Sleep(100);
            }

            watch.Stop();

            // The settings are read from the JSON settings file on every call, not taken from the
            // _settings field.
            var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            LogDebug("Settings Model was successfully read");

            var source = new Source
            {
                Extensions = SourceExtensions.None,
                Categories = []
            };

            var sourceHelper = new Base.Helper.SourceHelper();
            // The counter starts at 0 and GetOrCreateApplicationID pre-increments it, so the first
            // new application gets id 1. For example, one ActiveMQ configuration and then one MSMQ
            // configuration with different names get ids 1 and 2.
            var applicationId = 0;

            // The family order ActiveMQ, MSMQ, Service Bus, AnypointMQ fixes how ids are numbered.
            // A family's categories are added only when at least one of its configurations is
            // enabled.
            if (settingsModel.ActiveMQs != null)
            {
                if (settingsModel.ActiveMQs.Any(amq => amq.Enabled))
                {
                    applicationId = UpdateSourceWithEnabledActiveMQsResources(settingsModel, source, applicationId);
                }
            }

            if (settingsModel.MSMQs != null)
            {
                if (settingsModel.MSMQs.Any(msmq => msmq.Enabled))
                {
                    applicationId = UpdateSourceWithEnabledMSMQsResources(settingsModel, source, applicationId);
                }
            }

            if (settingsModel.ServiceBuses != null)
            {
                if (settingsModel.ServiceBuses.Any(sb => sb.Enabled))
                {
                    // Only this family stores the options read by the ServiceBusOptions property,
                    // so that property is served only after GetSource has run with an enabled
                    // Service Bus configuration.
                    applicationId = UpdateSourceWithEnabledServiceBusResources(settingsModel, source, applicationId);
                }
            }

            if (settingsModel.AnypointMQs != null)
            {
                if (settingsModel.AnypointMQs.Any(amq => amq.Enabled))
                {
                    applicationId = UpdateSourceWithEnabledAnypointMQsResources(settingsModel, source, applicationId);
                }
            }

            LogDebug($"Number of Resources to return in GetSource: {source?.Resources?.Count}");

            return source;
        }
        catch (Exception ex)
        {
            // The bare throw rethrows the original exception with its stack trace after it has
            // been logged.
            _log.Error("GetSource failed", ex);
            throw;
        }
        finally
        {
            _gettingSource = false;
        }
    }

    /// <summary>
    ///     Updates the resources from the enabled AnypointMQs.
    /// </summary>
    /// <param name="settingsModel">The settings model.</param>
    /// <param name="source">The source.</param>
    /// <param name="applicationId">The application id.</param>
    /// <returns>Returns the new applicationID.</returns>
    private static int UpdateSourceWithEnabledAnypointMQsResources(SettingsModel settingsModel, Source source, int applicationId)
    {
        // Both categories are added once per GetSource call, not once per configuration.
        source.Categories.Add(AnypointMQCategoriesHelper.CreateAnypointMQCategory());
        source.Categories.Add(AnypointMQCategoriesHelper.CreateAnypointMQQueueCategory());

        foreach (var configuration in settingsModel.AnypointMQs.Where(qo => qo.Enabled))

        {
            // The application is named after the configuration, so configurations whose names
            // differ only in letter case share one application id.
            applicationId = GetOrCreateApplicationID(source, applicationId, configuration.Name,
                configuration.Description);

            // The configuration's status resource starts as OK and becomes Failure only when
            // enumeration or conversion below throws.
            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = MessageQueueCategories.AnypointMQ,
                Name = configuration.Name,
                StatusCode = ResourceStatusCode.OK
            };

            try
            {
                // A queue is dropped when any exclude filter matches its name. Regex.IsMatch with
                // default options is case-sensitive and matches anywhere in the name unless
                // anchored, so the filter "^temp" drops "tempQueue" but keeps "myTemp".
                var queues = AnypointMQHelper.EnumerateQueues(configuration).Where(x =>
                        !configuration.ExcludeFilters.Any(e => Regex.IsMatch(x.Name, e.Filter)))
                    .ToList();
                source.Resources.AddRange(AnypointMQHelper.ConvertQueuesToResources(configuration, queues,
                    applicationId));
            }
            catch (Exception ex)
            {
                // When the API call fails, no queue resources are added for this configuration, so
                // the specific-queue loop below adds every specific queue as a Failure.
                _log.Error("Could not connect to the AnypointMQ API", ex);
                resource.StatusCode = ResourceStatusCode.Failure;
                resource.LogText = "Could not connect to the AnypointMQ API, review the diagnostic log files for more information : '" + ex.Message + "'";
            }

            // The status resource is added after the queue resources. It carries the configuration
            // name and this application id, so a specific queue with the configuration's own name
            // counts as found.
            source.Resources.Add(resource);

            foreach (var specificQueue in configuration.SpecificQueues)
            {
                // The lookup scans only the resources of this configuration's application. Any
                // of them with the same name, ignoring case, counts as found.
                if (!source.Resources.Any(r => r.ApplicationId == applicationId && Strings.Compare(r.Name, specificQueue.Name, true)))
                {
                    source.Resources.Add(new Resource
                    {
                        ApplicationId = applicationId,
                        CategoryId = MessageQueueCategories.AnypointMQQueue,
                        Name = specificQueue.Name,
                        StatusCode = ResourceStatusCode.Failure,
                        LogText = "This specifically monitored queue was not found in the list of queues to monitor"
                    });
                }
            }
        }

        // Returns the last id assigned or reused, which the next family continues from.
        return applicationId;
    }

    /// <summary>
    ///     Updates the resources from the enabled Service Buses.
    /// </summary>
    /// <param name="settingsModel">The settings model.</param>
    /// <param name="source">The source.</param>
    /// <param name="applicationId">The application id.</param>
    /// <returns>Returns the new applicationID.</returns>
    private int UpdateSourceWithEnabledServiceBusResources(SettingsModel settingsModel, Source source, int applicationId)
    {
        // The Service Bus categories are added through the helper once per call, before any
        // configuration is processed.
        CategoriesSBHelper.AddCategories(source);

        // Maps "subscription/resource group/namespace" names to application ids for every
        // configuration in this call; CreateServiceBusResource writes it.
        var applications = new Dictionary<string, int>();
        string logMsg = null;

        // This is a deferred query, so ToList below and the foreach each run it over
        // settingsModel.ServiceBuses. Both runs yield the same option objects.
        var sbOptions = settingsModel.ServiceBuses.Where(sb => sb.Enabled);

        // The options are published before any configuration is evaluated, so a caller waiting on
        // ServiceBusOptions is released even if evaluation fails later.
        SetServiceBusOption(sbOptions.ToList());

        foreach (var sbOption in sbOptions)
        {
            logMsg = null;

            // Only the subscriptions delivered by the worker are considered; nothing is fetched
            // from Azure here.
            var subscription = Subscriptions.FirstOrDefault(t => t.SubscriptionId == sbOption.SubscriptionId);

            // Without a matching subscription, the application is named after the configuration,
            // its configuration resource is marked Failure, and none of its resource groups are
            // evaluated.
            if (subscription == null)
            {
                applicationId = GetOrCreateApplicationID(source, applicationId, sbOption.Name, $"Name: {sbOption.Name}\r\nDescription: {sbOption.Description}");
                var wi = CreateConfigurationResource(source, sbOption, applicationId);

                logMsg = $"Failed to match subscription for Service Bus configuration '{sbOption.Name}', Subscription Id='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'. ";

                _log.Error(logMsg);
                wi.LogText = "Resource not found. Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings";
                wi.StatusCode = ResourceStatusCode.Failure;

                continue;
            }

            // Once a subscription is found, the application takes the subscription display name,
            // so configurations that share a subscription display name, ignoring case, share an
            // application id.
            applicationId = GetOrCreateApplicationID(source, applicationId, subscription.DisplayName, $"Name: {sbOption.Name}\r\nDescription: {sbOption.Description}");

            // Clears the Exists flag on every specific queue of this configuration before
            // evaluation; this method does not set it again.
            sbOption.SpecificQueues.ForEach(sq => { sq.Exists = false; });

            // The configuration resource is added before any resource group resource, so it comes
            // first among this configuration's entries.
            var resource = CreateConfigurationResource(source, sbOption, applicationId);

            try
            {
                LogDebug("UpdateSourceWithEnabledServiceBusResources: Get subscription from Subscriptions list");

                // A disabled subscription marks the configuration Unknown, but its resource groups
                // are still evaluated and the specific queue and topic checks still run.
                if (subscription.State == "Disabled")
                {
                    resource.StatusCode = ResourceStatusCode.Unknown;
                    resource.LogText = "The Subscription is Disabled";
                }

                LogDebug($"UpdateSourceWithEnabledServiceBusResources: Subscriptions Count = {Subscriptions.Count}");

                var namespaces = new List<Namespace>();

                foreach (var resourceGroup in sbOption.ResourceGroups.Where(rg => rg.Enabled))
                {
                    // A new SubscriptionsManager is built for each enabled resource group from the
                    // configuration's API connection settings.
                    var sm = new SubscriptionsManager(sbOption.AzureAPIConnection);

                    // The resource group resource is added at once with status OK and the
                    // configuration's application id. Later steps only change its status and text.
                    var rgResource = CreateAndAddResourceGroupToSource(source, resource.ApplicationId, resourceGroup);

                    try
                    {
                        // The cached value is discarded, so the lookup only checks that the group
                        // can be reached. The factory runs only when the key is missing or has
                        // expired, and each run goes through policy_136, which can wait 1, 3 and 6
                        // seconds between attempts.
                        _cache.GetOrAdd($"GetResourceGroup-{sbOption.SubscriptionId}_{resourceGroup.Name}", () => policy_136.Execute(() => sm.GetResourceGroup(sbOption.SubscriptionId, resourceGroup.Name)), DateTimeOffset.UtcNow.AddMinutes(15));
                    }
                    catch (ServiceBusException sbe)
                    {
                        // Removing the key on any failure keeps a later call from reusing this
                        // entry, so the lookup is tried again next time.
                        _cache.Remove($"GetResourceGroup-{sbOption.SubscriptionId}_{resourceGroup.Name}");

                        if (sbe.Reason == ServiceBusFailureReason.MessagingEntityNotFound)
                        {
                            var errorMsg = $"The Resource Group: {resourceGroup.Name} does not exist anymore. It may recently have been removed from Azure. Hence; its namespaces were not evaluated at this point in time.";

                            _log.Warn(errorMsg, sbe);

                            // A missing group skips its namespace step entirely. The group
                            // resource has already been added and is marked as Failure.
                            rgResource.StatusCode = ResourceStatusCode.Failure;
                            rgResource.LogText = "The Resource Group does not exist anymore. It may recently have been removed from Azure.";
                            continue;
                        }

                        // Any other Service Bus error is only logged. The group stays OK and its
                        // namespaces are still read.
                        var logMsg2 = $"There is a problem to fetch information from Azure about the Resource Group {resourceGroup.Name}, Subscription: '{sbOption.SubscriptionId}'";

                        _log.Error(logMsg2, sbe);
                    }
                    catch (Exception ex)
                    {
                        // A general failure marks the group Failure, but there is no continue
                        // here, so the namespace step still runs and may overwrite that status
                        // with Warning.
                        _cache.Remove($"GetResourceGroup-{sbOption.SubscriptionId}_{resourceGroup.Name}");

                        _log.Error($"There is a problem fetching information about the Resource Group: '{resourceGroup.Name}' in Subscription: '{sbOption.Name}', Id. '{sbOption.SubscriptionId}'", ex);
                        rgResource.StatusCode = ResourceStatusCode.Failure;
                        rgResource.LogText = "There is a problem fetching information about the Resource Group. Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings";
                    }

                    try
                    {
                        // The returned manager is not kept. Any exception thrown while getting it
                        // goes to the catch below and marks the whole group Failure with code 500.
                        ServiceBusHelper.GetServiceBusManager(sbOption, resourceGroup.Name);

                        // TryGetValue overwrites this new list. On a miss the out value is null,
                        // so a key such as "Prod/rg-a" that the worker did not deliver leads to
                        // the no-namespaces branch below.
                        var namespacesPerResourceGroup = new List<Namespace>();

                        // If the worker passed null for the namespaces, this lookup throws
                        // NullReferenceException, which the catch below reports as a Failure with
                        // code 500.
                        if (Namespaces.TryGetValue($"{sbOption.Name}/{resourceGroup.Name}", out namespacesPerResourceGroup))
                        {
                            // The found namespaces are also assigned onto the resource group
                            // settings object taken from the settings model.
                            resourceGroup.Namespaces = namespacesPerResourceGroup;
                            namespaces.AddRange(namespacesPerResourceGroup);
                        }

                        if (namespacesPerResourceGroup != null)
                        {
                            foreach (var @namespace in namespacesPerResourceGroup)
                            {
                                // The applications dictionary is shared by every configuration in
                                // this call. An app name that repeats (same subscription, group
                                // and namespace) reuses its existing entry.
                                applicationId = CreateServiceBusResource(source, applicationId, applications, sbOption, subscription, resourceGroup, out var appName, @namespace, out var defaultResource);

                                try
                                {
                                    var stopwatchServiceBusResources = new Stopwatch();
                                    stopwatchServiceBusResources.Start();

                                    // The queue and topic resources of one namespace are fetched
                                    // in parallel and added before the namespace resource itself.
                                    source.Resources.AddRange(GetServiceBusResources(settingsModel, applicationId, sbOption, @namespace));

                                    LogDebug($"Get Service Bus Queues - Topics - Topics/Subscriptions for {@namespace.Name} took {stopwatchServiceBusResources.ElapsedMilliseconds} ms");
                                    stopwatchServiceBusResources.Stop();
                                }
                                catch (ApiResponseException ex)
                                {
                                    // The error is classified by substrings in the response body:
                                    // "AuthorizationFailed", then "NamespaceDisabled", otherwise a
                                    // generic Azure API message. A missing or blank body always
                                    // gives the generic message.
                                    if (ex.Response != null && !string.IsNullOrWhiteSpace(ex.Response.Body) && ex.Response.Body.Contains("AuthorizationFailed"))
                                    {
                                        defaultResource.LogText = $"The Client: '{sbOption.ClientId}' is not authorized to access the '{@namespace.Name}' Service Bus namespace. Please review the diagnostics files for additional information or contact the System Administrator";
                                        _log.Error($"Access denied on Service Bus '{sbOption.Name}', Subscription ID='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'", ex);
                                    }
                                    else if (ex.Response != null && !string.IsNullOrWhiteSpace(ex.Response.Body) && ex.Response.Body.Contains("NamespaceDisabled"))
                                    {
                                        var message = "The namespace is Disabled; the Service Bus is not operational. Please contact your Azure Administrator";
                                        defaultResource.LogText = message;
                                        _log.Error($"{message}. Service Bus '{sbOption.Name}', Subscription Id='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'", ex);
                                    }
                                    else
                                    {
                                        defaultResource.LogText = $"There is an issue with the Azure REST API for Azure Service Bus regarding configuration: '{sbOption.Name}'. Please review the diagnostics files for additional information or contact the System Administrator";
                                        _log.Error($"Fatal Monitoring Error for Service Bus '{sbOption.Name}', Subscription Id='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'", ex);
                                    }

                                    // A failing namespace becomes Failure, while its group becomes
                                    // Warning. This overwrites a Failure set by the general
                                    // resource group catch above.
                                    defaultResource.StatusCode = ResourceStatusCode.Failure;
                                    rgResource.StatusCode = ResourceStatusCode.Warning;
                                    rgResource.LogText = "One or more Service Bus namespaces in this Resource Group could not be evaluated successfully";
                                }
                                catch (Exception ex)
                                {
                                    // Any other error gives the namespace a connection failure
                                    // text and downgrades the group to Warning in the same way.
                                    _log.Error($"Fatal Monitoring Error for Service Bus '{sbOption.Name}', Subscription Id='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'", ex);

                                    defaultResource.StatusCode = ResourceStatusCode.Failure;
                                    defaultResource.LogText = "Can't connect to the Azure Service Bus for configuration: '" + sbOption.Name + "'";
                                    rgResource.StatusCode = ResourceStatusCode.Warning;
                                    rgResource.LogText = "One or more Service Bus namespaces in this Resource Group could not be evaluated successfully";
                                }

                                LogDebug($"Add service bus Resource. Name:{defaultResource.Name} EntityStatus: {defaultResource.StatusCode}");
                                // The namespace resource is added whether or not its queues and
                                // topics could be read, and after them in the list.
                                source.Resources.Add(defaultResource);
                            }
                        }
                        else
                        {
                            // An empty lookup downgrades only a group that is still OK. A group
                            // already marked Failure keeps its status, and += on a null LogText
                            // yields just the message.
                            if (rgResource.StatusCode == ResourceStatusCode.OK)
                            {
                                rgResource.StatusCode = ResourceStatusCode.Warning;
                                rgResource.LogText += "There are no service bus namespaces in this Resource Group";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // logMsg is reset for each configuration. If an earlier step of this
                        // configuration has already set it, that message is reused here and is not
                        // logged again.
                        if (logMsg == null)
                        {
                            logMsg = $"Fatal Monitoring Error for Service Bus configuration '{sbOption.Name}', Subscription Id='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'";
                            _log.Error(logMsg, ex);
                        }

                        // Error code 500 is set only on this path, which covers failures outside
                        // the per-namespace handling.
                        rgResource.ErrorCode = 500;
                        rgResource.LogText = logMsg;
                        rgResource.StatusCode = ResourceStatusCode.Failure;
                    }
                }

                if (resource.StatusCode != ResourceStatusCode.Failure)
                {
                    // A specific queue counts as found when any resource in the whole source, not
                    // only this configuration's, has its name ignoring case and belongs to an
                    // application whose name yields, through GetNamesFromApplication, a namespace
                    // equal to the configured ServiceBusName ignoring case.
                    foreach (var specificQueue in sbOption.SpecificQueues)
                    {
                        if (!source.Resources.Any(r => Strings.Compare(r.Name, specificQueue.QueueName, true) && IsSpecificNamespaceMatchesAppServiceBusName(r.ApplicationId, source.Applications, specificQueue.ServiceBusName)))
                        {
                            // A missing queue is added under the current applicationId, which is
                            // the last application created or reused for this configuration. With
                            // namespaces ns1 and then ns2, it lands under ns2's application.
                            source.Resources.Add(new Resource
                            {
                                ApplicationId = applicationId,
                                CategoryId = MessageQueueCategories.ServiceBusQueue,
                                Name = specificQueue.QueueName,
                                StatusCode = ResourceStatusCode.Failure,
                                LogText = "No match; it appears this Queue no longer exists. Please remove it from the Agent configuration or contact the System Administrator to review the configuration and access rights."
                            });
                        }
                    }

                    // Specific topics follow the same matching and placement rules as specific
                    // queues.
                    foreach (var specificTopic in sbOption.SpecificTopics)
                    {
                        if (!source.Resources.Any(r => Strings.Compare(r.Name, specificTopic.TopicName, true) && IsSpecificNamespaceMatchesAppServiceBusName(r.ApplicationId, source.Applications, specificTopic.ServiceBusName)))
                        {
                            source.Resources.Add(new Resource
                            {
                                ApplicationId = applicationId,
                                CategoryId = MessageQueueCategories.ServiceBusTopic,
                                Name = specificTopic.TopicName,
                                StatusCode = ResourceStatusCode.Failure,
                                LogText = "No match; it appears this Topic no longer exists. Please remove it from the Agent configuration or contact the System Administrator to review the configuration and access rights."
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error escaping the steps above marks only the configuration resource as
                // Failure. Resources already added for its groups and namespaces stay in the
                // source.
                logMsg = $"Fatal monitoring error occurred retrieving information about Service Bus configuration '{sbOption.Name}', Subscription Id='{sbOption.SubscriptionId}, TenantID='{sbOption.TenantId}'. Exception={ex.Message}";
                _log.Error(logMsg, ex);

                // The text opens a quote after Exception=, and one of the two branches below
                // closes it. For a timeout the text ends with "Exception='timeout'".
                resource.LogText = $"Fatal monitoring error occurred retrieving information about Service Bus configuration '{sbOption.Name}'. Exception='{ex.Message}";

                if (ex.InnerException != null && ex.InnerException.Message.Contains("Invalid client secret"))
                {
                    resource.LogText += $"Invalid client secret'";
                }
                else
                {
                    resource.LogText += $"'";
                }

                resource.StatusCode = ResourceStatusCode.Failure;
            }
        }

        // Returns the last id used, which the AnypointMQ family continues from.
        return applicationId;
    }

    /// <summary>
    ///     Updates the resources from the enabled MSMQs.
    /// </summary>
    /// <param name="settingsModel">The settings model.</param>
    /// <param name="source">The source.</param>
    /// <param name="applicationId">The application id.</param>
    /// <returns>Returns the new applicationID.</returns>
    private static int UpdateSourceWithEnabledMSMQsResources(SettingsModel settingsModel, Source source, int applicationId)
    {
        // All five MSMQ categories are added once per call when any MSMQ configuration is enabled.
        source.Categories.Add(CategoriesMSMQHelper.CreateMSMQCategory());
        source.Categories.Add(CategoriesMSMQHelper.CreateMSMQPrivateQueuesCategory());
        source.Categories.Add(CategoriesMSMQHelper.CreateMSMQJournalQueuesCategory());
        source.Categories.Add(CategoriesMSMQHelper.CreateMSMQPublicQueuesCategory());
        source.Categories.Add(CategoriesMSMQHelper.CreateMSMQSystemQueuesCategory());

        foreach (var configuration in settingsModel.MSMQs.Where(q => q.Enabled))
        {
            applicationId = GetOrCreateApplicationID(source, applicationId, configuration.Name, configuration.Description);

            // The service resource starts as Failure, so any exception in the try block leaves it
            // failed. It becomes OK only after every step has passed.
            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = MessageQueueCategories.MSMQ,
                Name = "MSMQ Service",
                StatusCode = ResourceStatusCode.Failure
            };

            resource.StatusCode = ResourceStatusCode.Failure;
            resource.LogText = "Failed to evaluate the MSMQ Service on Windows NamespaceName: '" + configuration.ConnectionString + "'";

            try
            {
                var queues = MSMQHelper.EnumerateQueues(configuration);

                // ToList fixes the resources once, so they are added, counted and filtered without
                // enumerating the queues again.
                var resources = MSMQHelper.CreateQueuesResources(configuration, queues, applicationId).ToList();

                source.Resources.AddRange(resources);

                foreach (var specificQueue in configuration.SpecificQueues)
                {
                    // As with the other families, only a name among this configuration's
                    // resources, ignoring case, counts as found. Missing queues are always given
                    // the private-queue category.
                    if (!source.Resources.Any(r => r.ApplicationId == applicationId && Strings.Compare(r.Name, specificQueue.Name, true)))
                    {
                        source.Resources.Add(new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = MessageQueueCategories.MSMQPrivateQueue,
                            Name = specificQueue.Name,
                            StatusCode = ResourceStatusCode.Failure,
                            LogText = "Can not find this specific queue. Please review the configuration and access rights",
                            Description = specificQueue.Description
                        });
                    }
                }

                // When private queues are listed and at least three resources came back, any
                // failed system-queue resource makes the whole service fail. The queue resources
                // already added stay in the source.
                if (configuration.ListPrivateQueues && resources.Count() >= 3)
                {
                    if (resources.Where(t => t.CategoryId == MessageQueueCategories.MSMQSystemQueue).Any(t => t.StatusCode == ResourceStatusCode.Failure))
                    {
                        throw new Exception("Private queues are not available as the MSMQ service is either not running, or the account running the Monitoring Agent does not have the sufficient rights to perform the evaluation of the MSMQ Service");
                    }
                }

                // The service check comes last, so a service that fails this check still leaves
                // the enumerated queue resources in the source.
                MSMQHelper.VerifyMSMQService(configuration.ConnectionString);

                // Reached only when enumeration, the system-queue check and the service check all
                // completed without throwing.
                resource.StatusCode = ResourceStatusCode.OK;
                resource.LogText = string.Empty;
            }
            catch (Exception ex)
            {
                // Logged at error level with the exception. The same text becomes the resource
                // text, replacing the one set before the try block.
                resource.LogText = "Can not connect with the MSMQ Service on Windows NamespaceName: '" + configuration.ConnectionString + "'. Please review the diagnostics files for additional information or contact the System Administrator";
                _log.Error(resource.LogText, ex);
            }

            // The service resource is added after its queue resources, whatever its final status.
            source.Resources.Add(resource);
        }

        return applicationId;
    }

    /// <summary>
    ///     Updates the resources from the enabled ActiveMQs.
    /// </summary>
    /// <param name="settingsModel">The settings model.</param>
    /// <param name="source">The source.</param>
    /// <param name="applicationId">The application id.</param>
    /// <returns>Returns the new applicationID.</returns>
    private static int UpdateSourceWithEnabledActiveMQsResources(SettingsModel settingsModel, Source source, int applicationId)
    {
        // Both ActiveMQ categories are added once per call.
        source.Categories.Add(Helpers.CategoriesMQHelper.CreateCategoryActiveMqBroker());
        source.Categories.Add(Helpers.CategoriesMQHelper.CreateCategoryActiveMqQueue());

        foreach (var configuration in settingsModel.ActiveMQs.Where(qo => qo.Enabled))
        {
            applicationId = GetOrCreateApplicationID(source, applicationId, configuration.Name, configuration.Description);

            // The broker resource starts as OK and turns Failure only if enumeration, conversion
            // or the specific-queue checks throw.
            var resource = new Resource
            {
                ApplicationId = applicationId,
                CategoryId = MessageQueueCategories.ActiveMqBroker,
                Name = configuration.Name,
                StatusCode = ResourceStatusCode.OK
            };

            try
            {
                var activeMQWatch = Stopwatch.StartNew();
                // Exclude filters here ignore case and unescaped pattern whitespace and have a 2
                // second match timeout. The filter "dlq" drops "ActiveMQ.DLQ", and a timeout
                // throws into the catch below and marks the whole broker as failed.
                var queues = ActiveMQHelper.EnumerateQueues(configuration).Where(x =>
                   !configuration.ExcludeFilters.Any(e => Regex.IsMatch(x.Name, e.Filter, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant, TimeSpan.FromSeconds(2)))).ToList();

                LogDebug($"ActiveMQ EnumerateQueues took {activeMQWatch.ElapsedMilliseconds} ms");

                source.Resources.AddRange(ActiveMQHelper.ConvertQueuesToResources(configuration, queues, applicationId));

                // These checks are inside the try block, so after a connection failure no
                // specific-queue resources are added for this broker.
                foreach (var specificQueue in configuration.SpecificQueues)
                {
                    if (!source.Resources.Any(r => r.ApplicationId == applicationId && Strings.Compare(r.Name, specificQueue.Name, true)))
                    {
                        source.Resources.Add(new Resource
                        {
                            ApplicationId = applicationId,
                            CategoryId = MessageQueueCategories.ActiveMqQueue,
                            Name = specificQueue.Name,
                            StatusCode = ResourceStatusCode.Failure,
                            LogText = "This specifically monitored queue was not found in the list of queues to monitor"
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // The log message names the configuration, while the resource text carries the
                // exception message.
                _log.Error("The system is unable to connect with the ActiveMQ server: " + configuration.Name, ex);
                resource.StatusCode = ResourceStatusCode.Failure;
                resource.LogText = "The system is unable to connect to the ActiveMQ server. Please review the Monitor Agent diagnostic log files for additional information: '" + ex.Message + "'";
            }

            source.Resources.Add(resource);
        }

        return applicationId;
    }

    /// <summary>
    ///     The method adds the ResourceGroup as a Resource and returns the Resource.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <param name="applicationId">The application id.</param>
    /// <param name="resourceGroupSettings">The resource group settings.</param>
    /// <returns>Returns Resource object.</returns>
    private static Resource CreateAndAddResourceGroupToSource(Source source, int applicationId, ResourceGroupSettings resourceGroupSettings)
    {
        // Added at once with status OK and the configuration's application id. The caller keeps
        // the returned resource and sets its status and text later.
        var resourceGroupResource = new Resource
        {
            CategoryId = MessageQueueCategories.ResourceGroup,
            Name = resourceGroupSettings.Name,
            ApplicationId = applicationId,
            StatusCode = ResourceStatusCode.OK,
            Description = resourceGroupSettings.Description
        };

        source.Resources.Add(resourceGroupResource);

        return resourceGroupResource;
    }

    /// <summary>
    ///     Gets ServiceBus resourced of enabled type Topics/Queues/Topic=>Subscription
    /// </summary>
    /// <param name="settingsModel">The settings model.</param>
    /// <param name="applicationId">The application id.</param>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespace">The namespace.</param>
    /// <returns>Returns a list of Resources</returns>
    private static List<Resource> GetServiceBusResources(SettingsModel settingsModel, int applicationId, ServiceBusOption sbOption, Namespace @namespace)
    {
        // Holds at most two tasks, one for queues and one for topics, each run on the thread pool.
        var tasks = new List<Task<List<Resource>>>();

        if (sbOption.EnabledQueueMonitoring)
        {
            // Get Queue resources
            tasks.Add(Task.Run(() => ServiceBusHelper.GetQueueResources(applicationId, sbOption, @namespace)));
        }

        if (sbOption.EnabledTopicMonitoring)
        {
            // Get Topic+Subscriptions
            tasks.Add(Task.Run(() => ServiceBusHelper.GetTopicResources(applicationId, sbOption, @namespace)));
        }

        // WhenAll keeps task order, so queues come before topics. GetAwaiter().GetResult() blocks
        // and rethrows the first failure unwrapped, which lets the caller catch
        // ApiResponseException directly. With both kinds of monitoring disabled, the result is an
        // empty list.
        return Task.WhenAll(tasks).GetAwaiter().GetResult().ToList().SelectMany(x => x).ToList();
    }

    /// <summary>
    ///     Check if Specific Queue/Topic Match ServiceBus Namespace
    /// </summary>
    /// <param name="applicationId">The application ID</param>
    /// <param name="applications">The Applications</param>
    /// <param name="namespaceName">The target namespace</param>
    private bool IsSpecificNamespaceMatchesAppServiceBusName(int applicationId, List<Application> applications, string namespaceName)
    {
        // An application id missing from the list returns false, so the resource never counts as a
        // match.
        var application = applications.FirstOrDefault(apps => apps.ApplicationId == applicationId);

        if (application != null)
        {
            // Only the namespace part taken from the application name is compared; the other two
            // parts are discarded.
            ServiceBusHelper.GetNamesFromApplication(application.Name, out _, out _, out var serviceBusNamespaceName);

            if (Strings.Compare(namespaceName, serviceBusNamespaceName, true))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     The method can be used to GetOrCreate an Application entity and returns an ID.
    /// </summary>
    /// <param name="source">Instance of Source.</param>
    /// <param name="id">The application id to start from.</param>
    /// <param name="name">The new application name.</param>
    /// <param name="description">Optional; the new application description.</param>
    /// <returns>The id of new Application (or if same name was found, previous Application id).</returns>
    private static int GetOrCreateApplicationID(Source source, int id, string name, string description)
    {
        // The name match ignores case. On a match the existing id is returned, nothing is added,
        // and the existing description is kept.
        var application = source.Applications.FirstOrDefault(a => Strings.Compare(a.Name, name, true));

        if (application != null)
        {
            return application.ApplicationId;
        }

        // A new application gets the next id. Called with id 3 and an unused name, it adds
        // application 4 and returns 4.
        source.Applications.Add(new Application
        {
            ApplicationId = ++id,
            Name = name,
            Description = description
        });

        return id;
    }

    /// <summary>
    ///     The method creates Service Bus resource and returns an ID for the Service Bus.
    /// </summary>
    /// <param name="source">Instance of Source.</param>
    /// <param name="applicationId">The application id.</param>
    /// <param name="applications">Application names with their ids (the new application is added).</param>
    /// <param name="sbOption">Instance of ServiceBusOption.</param>
    /// <param name="subscription">Instance of Subscription.</param>
    /// <param name="resourceGroup">Instance of ResourceGroupSettings.</param>
    /// <param name="appName">The App name (out).</param>
    /// <param name="namespace">Instance of Namespace.</param>
    /// <param name="defaultResource">Instance of the Resource (out).</param>
    /// <returns>Returns an applicationID.</returns>
    private static int CreateServiceBusResource(Source source, int applicationId, Dictionary<string, int> applications, ServiceBusOption sbOption, Subscription subscription, ResourceGroupSettings resourceGroup, out string appName, Namespace @namespace, out Resource defaultResource)
    {
        // The application name joins subscription display name, resource group and namespace with
        // slashes, for example "Prod/rg-a/ns1", so each namespace gets its own application.
        appName = subscription.DisplayName + "/" + resourceGroup.Name + "/" + @namespace.Name;
        applicationId = GetOrCreateApplicationID(source, applicationId, appName, $"Name: {sbOption.Name}\r\nDescription: {sbOption.Description}");
        // The indexer overwrites an existing entry, so a repeated name keeps the id last returned
        // for it.
        applications[@appName] = applicationId;

        // The namespace resource is not added here; the caller adds it after its queues and topics
        // have been fetched.
        defaultResource = new Resource
        {
            ApplicationId = applications[@appName],
            CategoryId = MessageQueueCategories.ServiceBus,
            Name = @namespace.Name,
            StatusCode = ResourceStatusCode.OK,
            Description = $"Configuration name: {sbOption.Name}\r\nDescription: {sbOption.Description}"
        };

        return applicationId;
    }

    /// <summary>
    ///     The method creates a Resource for the configuration and returns the Resource.
    /// </summary>
    /// <param name="source">Instance of Source.</param>
    /// <param name="sbOption">Instance of ServiceBusOption.</param>
    /// <param name="applicationId">The application id.</param>
    /// <returns>Returns Resource object.</returns>
    private static Resource CreateConfigurationResource(
        Source source,
        ServiceBusOption sbOption,
        int applicationId)
    {
        // The configuration resource is added to the source at once with status OK; the caller may
        // change its status through the returned resource.
        var configurationResource = new Resource
        {
            ApplicationId = applicationId,
            CategoryId = MessageQueueCategories.ServiceBusConfiguration,
            Name = sbOption.Name,
            StatusCode = ResourceStatusCode.OK
        };

        source.Resources.Add(configurationResource);

        return configurationResource;
    }

    /// <summary>
    ///     Sets the service bus option.
    /// </summary>
    /// <param name="serviceBusOptions">The service bus option.</param>
    private void SetServiceBusOption(List<ServiceBusOption> serviceBusOptions)
    {
        // Replaces the stored reference, which releases any caller waiting in the
        // ServiceBusOptions getter.
        _serviceBusOptions = serviceBusOptions;
    }
}
