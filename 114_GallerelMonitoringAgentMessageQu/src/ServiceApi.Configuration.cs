/*
 * Serves the configuration side of the Service Bus monitoring agent: finding the one Service Bus
 * option that matches an application name or a subscription and resource group, returning the
 * source, the action list and the configuration, saving a new configuration, and building resource
 * group detail items. Public endpoints check authentication first and return an unauthorized
 * response before doing any work. A save decrypts and deserializes the posted JSON, upgrades it to
 * the latest model version, copies topic names down into specific subscriptions, validates it, and
 * then persists it; it may also make the Service Bus queue worker run at once. The lookup helpers
 * return null on success with the match in an out parameter, or an error collection with the out
 * parameter set to null. Azure lookups are cached through the LazyCache instance, and resource
 * group calls are run through policy_136.
 */
using LazyCache;
using Newtonsoft.Json;
using log4net;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Mustache;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.MessageQueue.Helpers;
using Gallerel.Libraries.Models.Generic;
using Gallerel.MonitoringAgent.MessageQueue.Models;
using Gallerel.MonitoringAgent.MessageQueue.Managers;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.WorkerItems;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase, Base.Contracts.IMessageQueueContract
    {
        /// <summary>
        /// Derives the subscription, resource group and namespace names from the application name
        /// before any check, so callers get those out values even when an error collection is
        /// returned.
        /// </summary>
        private Collection_Json.ApiCollection TryLocateServiceBusOptions(string applicationName, out string subscriptionName, out string resourceGroup, out string namespaceName, out ServiceBusOption sbOption)
        {
            ServiceBusHelper.GetNamesFromApplication(applicationName, out subscriptionName, out resourceGroup, out namespaceName);

            // If the subscription is not found, the filter below skips the tenant and subscription
            // test and matches on resource group and namespace names alone.
            var subscription = ServiceBusHelper.GetCachedSubscriptionByName(subscriptionName);

            // The names are copied to locals because C# does not allow out parameters to be used
            // inside the lambdas below.
            string nmSpace = namespaceName;
            string rg = resourceGroup;

            // Check if more than one
            // For example, if QA and TEST both use the same Azure Subscription
            var sbOptions = _sourceManager.ServiceBusOptions
                .Where(sbo => (subscription == null
                              || (Strings.Compare(sbo.TenantId, subscription.TenantId)
                                  && Strings.Compare(sbo.SubscriptionId, subscription.SubscriptionId)))
                              && sbo.ResourceGroups.Any(r => Strings.Compare(r.Name, rg)
                                  && r.Namespaces.Any(n => Strings.Compare(n.Name, nmSpace)))).ToList();

            // Two options that both match count as an error, not as a choice. For example, with no
            // subscription found, two options each holding a resource group and namespace of the
            // same names would both match.
            if (sbOptions.Count() > 1)
            {
                sbOption = null;
                return Response_InternalServerError("500", "Not unique", "Multiple configurations with the same name were found. Please ensure each configuration name is unique.");
            }

            if (!sbOptions.Any())
            {
                sbOption = null;
                return Response_InternalServerError("500", "Not found", "Could not find a matching Service Bus configuration for the application name '" + applicationName + "'.");
            }

            // Exactly one element remains at this point, so Single cannot throw.
            sbOption = sbOptions.Single();

            return null;
        }

        /// <summary>
        /// Unlike the lookup above, this one searches the supplied settings model, fails if the
        /// subscription cannot be found, and matches on tenant, subscription id and resource group
        /// only, with no namespace check.
        /// </summary>
        private ApiCollection TryLocateServiceBusOptionsFromSettingModel(SettingsModel settingsModel, string subscriptionName,
            string resourceGroup,
            out ServiceBusOption sbOption)
        {
            // Validate the returned value and try again if empty.
            var policy = Policy<Subscription>.HandleResult(sub => sub == null)
                .WaitAndRetry(new[]
                {
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(5),
                    TimeSpan.FromSeconds(15),
                    TimeSpan.FromSeconds(30)
                });

            var subscription = policy.Execute(() => ServiceBusHelper.GetCachedSubscriptionByName(subscriptionName));

            if (subscription == null)
            {
                sbOption = null;
                return Response_InternalServerError("500", "Not found", "Could not find the Azure subscription '" + subscriptionName + "'.");
            }

            var iresourceGroup = resourceGroup;

            var sbOptions = settingsModel.ServiceBuses
                .Where(sbo => Strings.Compare(sbo.TenantId, subscription.TenantId)
                              && Strings.Compare(sbo.SubscriptionId, subscription.SubscriptionId)
                              && sbo.ResourceGroups.Any(rg => Strings.Compare(rg.Name, iresourceGroup))).ToList();

            if (sbOptions.Count() > 1)
            {
                sbOption = null;
                return Response_InternalServerError("500", "Not unique", "Multiple configurations with the same name were found. Please ensure each configuration name is unique.. Please review the diagnostics files for additional information or contact the System Administrator");
            }
            if (sbOptions.Count() == 0)
            {
                sbOption = null;
                return Response_InternalServerError("500", "Not found", "Could not find a matching Service Bus configuration for the application name.");
            }

            sbOption = sbOptions.Single();

            return null;
        }

        /// <summary>
        /// The settings are cast to ExtendedServiceSettings, so passing any other IServiceSettings
        /// type throws here.
        /// </summary>
        public ServiceApi(string version, ref ApiConnection apiConnection, string currentUser, ref IServiceSettings settings, SourceManager sourceManager) :
            base(version, ref apiConnection, currentUser, ref settings, typeof(ServiceApi))
        {
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            _cache = new CachingService();
        }

        public override Collection_Json.ApiCollection Information()
        {
            return base.Information();
        }

        public override Gallerel.Libraries.Contracts.DataContracts.Source Source()
        {
            if (!IsAuthenticated())
            {
                return Source_Unauthorized();
            }

            try
            {
                // The source is kept under the "api/Source" key for DefaultCacheTime seconds.
                // Failures are logged and rethrown rather than turned into an error response.
                var data = _cache.GetOrAdd("api/Source", () => { return _sourceManager.GetSource(); }, DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

                return Source_Ok_WithEtag(data);
            }
            catch (Exception ex)
            {
                LogError("Unable to retrieve the source information.", ex);
                throw;
            }
        }

        #region Configuration

        internal static SettingsModel ReadFromSettingsFileFromDisk()
        {
            return ReadFromSettingsFileJson<SettingsModel>();
        }

        #region Actions

        /// <summary>
        /// Each action returned for the filter becomes the data of one item. The default empty
        /// filter is passed through unchanged.
        /// </summary>
        public override Collection_Json.ApiCollection Actions(string filter = "")
        {
            if (!IsAuthenticated())
            {
                return Response_Unauthorized();
            }

            var templateproducer = new Collection_Json.Collection
            {
                Version = _version,
                Items = new List<Collection_Json.Item>()
            };

            foreach (var action in GetActions(filter))
            {
                var item = new Collection_Json.Item
                {
                    Data = action
                };

                templateproducer.Items.Add(item);
            }
            return Response_Ok_WithEtag(templateproducer);
        }
        #endregion

        #region Configuration

        public override Collection_Json.ApiCollection Configuration()
        {
            try
            {
                // The authentication check sits inside the try, so an exception it throws is
                // logged and returned as an exception response.
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                const string msg = "An error occurred while retrieving the configuration.";
                LogError(msg, ex);
                return Response_Exception(ex, $"{msg} Please review the diagnostic files for more information.");
            }
        }

        public override Collection_Json.ApiCollection SaveConfiguration(string settings)
        {
            try
            {
                if (!IsAuthenticated())
                {
                    return Response_Unauthorized();
                }

                // The Decrypt converter settings decrypt protected strings while the JSON is
                // deserialized.
                var remoteSettingsModel = JsonToSettings<RemoteConfigurationSettingsModel>(settings, ProtectedStringConverterSettings.Decrypt);

                // The upgrade runs before defaults are filled in and before validation, so both
                // work on the latest model shape.
                var settingsModel = Core.RefreshToLatestVersion(remoteSettingsModel);

                // Copying topic names into specific subscriptions before validation means
                // validation sees the filled values.
                SetSpecificSubscriptionsDefaultDetails(settingsModel);

                // An invalid configuration returns 400 with the error list and leaves the
                // in-memory settings and the settings file unchanged.
                if (!settingsModel.IsValidConfiguration(out var errors))
                {
                    return Response_BadRequest(
                        "400",
                        "Configuration Error",
                        "The configuration contains errors and could not be saved. Please correct the configuration and try again.",
                        errors);
                }

                // The debug and environment values are applied only after validation has passed.
                _settings.EnableDebugOutput = settingsModel.Debug;
                _settings.Environment = settingsModel.Environment;

                SaveSettingsAndClearCache(settingsModel);

                return Response_Ok(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                const string msg = "An error occurred while saving the monitoring configuration.";
                // The client gets a fixed message with no exception detail. The details go only to
                // the log.
                _log.Error(msg, ex);
                return Response_InternalServerError("500", "Save Error", $"{msg} Please review the diagnostic files for more information.");
            }
        }

        /// <summary>
        /// Sets the specific topic subscription service bus name and topic name.
        /// </summary>
        private static void SetSpecificSubscriptionsDefaultDetails(SettingsModel settingsModel)
        {
            // Pairs every specific subscription with its parent topic and copies the topic's
            // service bus and topic names into it. Service buses without specific topics and
            // topics without specific subscriptions are skipped. ToList is needed because ForEach
            // is a List method.
            settingsModel
                .ServiceBuses
                .Where(sbo => sbo.SpecificTopics != null)
                .SelectMany(sbo => sbo.SpecificTopics)
                .Where(specifcSboTopic => specifcSboTopic.SpecificTopicSubscriptions != null)
                .SelectMany(specifcSboTopic => specifcSboTopic.SpecificTopicSubscriptions, (specifcSboTopic, specificSubscription) => (specifcSboTopic, specificSubscription))
                .ToList()
                .ForEach(pair =>
                {
                    pair.specificSubscription.ServiceBusName = pair.specifcSboTopic.ServiceBusName;
                    pair.specificSubscription.TopicName = pair.specifcSboTopic.TopicName;
                });
        }

        private void SaveSettingsAndClearCache(SettingsModel settingsModel, bool force = false)
        {
            // The change check runs before the in-memory settings are updated and before the file
            // is written. Passing force true skips the check and always triggers the worker.
            bool serviceBusConfigurationChanged = force || ServiceBusConfigurationChanged(settingsModel);

            // A local variable of type IServiceSettings is needed because a ref argument must
            // match the parameter type exactly, and the field is typed ExtendedServiceSettings.
            IServiceSettings serviceSettings = _settings;
            UpdateServiceSettingsFromModel(ref serviceSettings, settingsModel);

            WriteToSettingsFileJson(settingsModel);

            if (serviceBusConfigurationChanged)
            {
                // Only a worker item whose exact type is ServiceBusQueueWorkerItem is matched, and
                // only the first one. If there is none, nothing runs.
                var workItem = _sourceManager.WorkItemController.GetWorkItems().FirstOrDefault(wi => wi.GetType() == typeof(ServiceBusQueueWorkerItem));

                workItem?.RunNow();
            }

            // The configuration entry is removed through a new Cache instance, not through _cache.
            new Cache().Remove(_configurationCacheKey);
        }
        #endregion

        #endregion Configuration

        private ApiCollection GetSubscriptionDetails(
            ServiceBusOption sbOption,
            Subscription subscription,
            string resourceName)
        {
            try
            {
                // Resource groups are cached per subscription id for five minutes from the current
                // UTC time, so repeated detail requests within that window do not call Azure
                // again.
                var resourceGroupsFromAzure =
                    _cache.GetOrAdd(
                        $"ResourceGroup_GetAll_{subscription.SubscriptionId}",
                        () => { return policy_136.Execute(() => { return ServiceBusHelper.GetSubscriptionsManager(sbOption).GetResourceGroups(subscription.SubscriptionId); }); },
                        DateTimeOffset.UtcNow.AddMinutes(5));

                var collection = new Collection_Json.Collection
                {
                    Items = new List<Collection_Json.Item>
                    {
                        new Collection_Json.Item
                        {
                            // Query the resourceGroups that are configured....
                            Data = CreateMonitoredResourceGroupsDetails(sbOption, subscription, resourceGroupsFromAzure)
                            }
                        },
                    Template = GetTemplates(new List<string>
                    {
                        "_CommonScripts", "SubscriptionDetails",
                    })
                };

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                // The Azure exception message is appended to the text returned to the client,
                // together with the resource name.
                var errorMessage = $"Failed to list Azure Subscription and its Resource Groups in: '{resourceName}'.\r\n" + ex.Message;

                LogError(errorMessage, ex);

                return Response_InternalServerError("500", "Exception", errorMessage);
            }
        }

        /// <summary>
        /// Adds one detail item to the collection and replaces its template. The collection must
        /// already have a non-null Items list.
        /// </summary>
        private void PopulateResourceGroupCollection(
            Collection_Json.Collection collection,
            Subscription subscription,
            ServiceBusOption sbOption,
            string resourceName,
            RemoteConfigurationSettingsModel settingsModel)
        {
            var sm = ServiceBusHelper.GetSubscriptionsManager(sbOption);

            // No expiry is passed, so the entry is kept under the cache's default policy. The key
            // combines the subscription id and the resource name.
            var resourceGroup = _cache.GetOrAdd($"GetResourceGroup-{subscription.SubscriptionId}_{resourceName}", () => { return policy_136.Execute(() => { return sm.GetResourceGroup(subscription.SubscriptionId, resourceName); }); });

            // Takes the description of the first resource group, across all configured service
            // buses, that matches the name. It is null when none match.
            var resourceDescription =
                settingsModel.ServiceBuses
                    .SelectMany(sb => sb.ResourceGroups)
                    .FirstOrDefault(rg => Strings.Compare(rg.Name, resourceName, true))
                    ?.Description;

            // Each timestamp is sent twice: once in the "u" universal sortable pattern and once in
            // the default ToString form.
            collection.Items.Add(new Collection_Json.Item
            {
                Data = new
                {
                    name = resourceName,
                    azurePortalLink = ServiceBusHelper.LinkToAzurePortalResourceGroup(sbOption.SubscriptionId, resourceName),
                    tenantId = sbOption.TenantId,
                    location = ServiceBusHelper.GetLocationDisplayName(sbOption, resourceGroup.Location),
                    createdTimeShort = resourceGroup?.CreatedTime.ToString("u"),
                    createdTime = resourceGroup?.CreatedTime.ToString(),
                    modifiedTimeShort = resourceGroup?.ChangedTime.ToString("u"),
                    modifiedTime = resourceGroup?.ChangedTime.ToString(),

                    tags = NewServiceBusHelper.GetTags2(resourceGroup?.Tags),

                    // Jump back up and get other properties...
                    subscriptionName = subscription.DisplayName,
                    subscriptionId = sbOption.SubscriptionId,

                    description = resourceDescription
                }
            });

            // Setting the template here replaces any template the collection already had.
            collection.Template = GetTemplates(new List<string>
            {
                TemplateFileProducer.CommonScripts, TemplateFileProducer.ResourceGroupDetails,
            });
        }
    }
}
