/*
 * Serves the Azure action routes that look up or change one resource, and returns each answer as
 * an API collection. Each public action first calls ActionArguments, which checks the API key,
 * URL-decodes the arguments and splits the application name to find the subscription in the
 * running settings. Details returns its own views for subscriptions and queues; for every other
 * category it asks ReadResource, which picks a manager by category, and renders the result with an
 * embedded HTML template through View. SaveMonitoredResourceGroups changes the subscription
 * through SaveSubscription, which reads the settings file, edits it and hands it to ApplySettings.
 * Exceptions from Azure or parsing pass through Failed, which logs them and answers 404 or 500.
 */
using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Agent.Azure.Models.ViewModels;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Managers.AppServices.Certificates;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The action routes of IAzureContract and IActionsWebJobsContract: what they share, and the
    /// details of a resource of any category. An application name is "subscription display
    /// name/resource group/parent resource", as the Source names them.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// Checks the API key and the arguments of an action and finds the subscription its
        /// application name starts with. Null when the action may go on.
        /// </summary>
        private ApiCollection ActionArguments(ref string resourceName, ref string categoryName, ref string applicationName,
            out SubscriptionSettings subscription, out string resourceGroup, out string parent)
        {
            // Every out parameter must be set before the first return, including the early
            // unauthorized return.
            subscription = null;
            resourceGroup = parent = null;

            // Authentication is checked before the arguments are looked at, so a caller without a
            // valid key learns nothing about them.
            if (!IsAuthenticated())
                return Response_Unauthorized();

            // The arguments are decoded in place through ref, so the calling action goes on with
            // the decoded values. categoryName is not required here; Details treats an empty or
            // unknown category as one that has no details.
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);

            if (string.IsNullOrWhiteSpace(resourceName))
                return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.");

            if (string.IsNullOrWhiteSpace(applicationName))
                return Response_BadRequest("-1", "Argument for 'applicationName' is missing.", "The name of the application must be provided.");

            // For example, "Prod/rg-web/site1" gives subscriptionName "Prod", resourceGroup
            // "rg-web" and parent "site1". For "Prod" alone, the group and the parent are empty
            // strings. Any segment after the third is ignored.
            SplitApplicationName(applicationName, out resourceGroup, out parent, out var subscriptionName);
            subscription = ActionHelper.GetSubscriptionFromExtendedSettingsByDisplayName(_settings, subscriptionName);

            if (subscription == null)
                return Response_BadRequest("1", "Input data incorrect", $"The application '{applicationName}' does not match any of the Azure subscriptions in the settings");

            // Null means the checks passed; callers return any non-null response as it is.
            return null;
        }

        /// <summary>
        /// An answer of one item shown with the named template of Templates/.
        /// </summary>
        private ApiCollection View(object data, string template)
        {
            var collection = CreateCollection_SingleOk(data);
            // The template travels inside the collection, so the client renders the data with it.
            collection.Template = GetTemplate(template);
            return Response_Ok(collection);
        }

        /// <summary>
        /// The outcome of an action that changes something, shown with the Execute (or, when it
        /// failed in Azure, the Exception) template.
        /// </summary>
        private ApiCollection Executed(string title, string message, bool succeeded = true) =>
            View(new Error { Title = title, Message = message }, succeeded ? "Execute" : "Exception");

        /// <summary>
        /// A failed action: 404 when Azure does not know the resource, else 500, each with what failed.
        /// </summary>
        private ApiCollection Failed(string what, Exception ex)
        {
            // The message is logged before the status is chosen, so 404 and 500 failures are both
            // logged.
            var message = $"Failed to {what}.\r\n{ex.Message}";
            _sourceManager.LogError(message, ex);

            // Only an ApiResponseException that carries a response judged not-found becomes 404.
            // Any other exception, including a JSON parse error, becomes 500.
            if (ex is ApiResponseException apiException && apiException.Response != null && IsNotFoundException(apiException))
                return Response_NotFound("404", "Not found", message);

            return Response_InternalServerError("500", "Exception", message);
        }

        /// <summary>
        /// A member of the action's JSON data, by name in any case; data that is not a JSON
        /// object is the value itself.
        /// </summary>
        private static string DataField(string data, string name)
        {
            // Data that is blank or does not start with "{" is returned unchanged, so "myqueue"
            // yields "myqueue". Text that starts with "{" but is not valid JSON throws from
            // JObject.Parse.
            if (string.IsNullOrWhiteSpace(data) || !data.TrimStart().StartsWith("{"))
                return data;

            // For example, {"Name":"x"} with name "name" yields "x". A missing member, or one that
            // is an object or array rather than a value, yields null.
            return (string)(JObject.Parse(data).GetValue(name, StringComparison.OrdinalIgnoreCase) as JValue);
        }

        /// <summary>
        /// The {eventName} of the route that matched the request.
        /// </summary>
        private static string EventName() =>
            System.ServiceModel.Web.WebOperationContext.Current?.IncomingRequest.UriTemplateMatch?.BoundVariables["eventName"];

        /// <summary>
        /// For example, "Details" loads the resource "Gallerel.Agent.Azure.Templates.Details.html"
        /// from the assembly that holds ServiceApi.
        /// </summary>
        private static Template GetTemplate(string name) =>
            EmbeddedResources.GetTemplate($"Gallerel.Agent.Azure.Templates.{name}.html", Assembly.GetAssembly(typeof(ServiceApi)));

        /// <summary>
        /// Changes the named subscription in the settings file, writes it and runs on what it holds.
        /// </summary>
        private void SaveSubscription(SubscriptionSettings subscription, Action<SubscriptionSettings> change)
        {
            // The file is read anew so the change lands on the persisted model; the subscription
            // passed in supplies only its display name for the lookup.
            var settingsModel = ReadFromSettingsFileJson<SettingsModel>();
            var saved = ActionHelper.GetSubscriptionFromSettingsModelByDisplayName(settingsModel, subscription.DisplayName)
                ?? throw new Exception($"The subscription '{subscription.DisplayName}' is not in the settings file");

            // Missing sections are added before the callback runs, so the callback can use lists
            // such as ResourceGroups directly.
            saved.AddMissingSections();
            change(saved);
            // ApplySettings copies the model onto the running settings, writes the file and
            // removes the cached configuration and source, so later reads see the change.
            ApplySettings(settingsModel);
        }

        /// <summary>
        /// Presents one resource of the given category as a view; the category strings are compared
        /// exactly, including case.
        /// </summary>
        public ApiCollection Details(string resourceName, string categoryName, string applicationName)
        {
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out var resourceGroup, out var parent);
            if (response != null)
                return response;

            try
            {
                // Subscriptions and queues do not go through ReadResource. The queue lookup
                // receives the whole application name rather than its split parts.
                if (categoryName == "Azure Subscription")
                    return View(GetSubscriptionDetails(subscription), "SubscriptionDetails");

                if (categoryName == "Storage - Queue")
                    return View(GetQueueDetails(resourceName, applicationName, 1), "QueueDetails");

                // known separates a category this code cannot show (400) from a supported category
                // whose resource Azure did not return (404).
                var resource = ReadResource(categoryName, subscription, resourceGroup, parent, resourceName, out var known);

                if (!known)
                    return Response_BadRequest("1", "Input data incorrect", $"The category '{categoryName}' has no details");

                if (resource == null)
                    return Response_NotFound("404", "Not found", $"The {categoryName} '{resourceName}' was not found in '{applicationName}'");

                return View(ResourceDetailsViewModel.From(resource, categoryName, subscription.DisplayName, resourceGroup), "Details");
            }
            catch (Exception ex)
            {
                // Any exception thrown by a manager or a view model is answered through Failed.
                return Failed($"present details for the {categoryName} '{resourceName}'", ex);
            }
        }

        /// <summary>
        /// Reads one resource from Azure through the manager of its kind; app registrations and
        /// key vaults (read through Microsoft Graph and the Key Vault client) as the work item last
        /// found them.
        /// </summary>
        private object ReadResource(string categoryName, SubscriptionSettings subscription, string resourceGroup, string parent, string name, out bool known)
        {
            var connection = subscription.AzureAPIConnection;
            var id = subscription.SubscriptionId;
            // known stays true for every listed category; only the default case sets it false.
            known = true;

            switch (categoryName)
            {
                // Each case builds a new manager for a single call. Child resources such as web
                // jobs, functions, event hubs and API Management parts are looked up under the
                // parent named by the third segment of the application name.
                case "Resource Group":
                    return new SubscriptionsManager(connection).GetResourceGroup(id, name);
                case "Web Site - Web App":
                case "Web Site - Function App":
                    return new WebSitesManager(connection, id, resourceGroup).Get(name);
                case "Web Job - Triggered":
                    return new WebSitesManager(connection, id, resourceGroup).GetTriggeredWebJob(parent, name);
                case "Web Job - Continuous":
                    return new WebSitesManager(connection, id, resourceGroup).GetContinuousWebJob(parent, name);
                case "Function":
                    return new WebSitesManager(connection, id, resourceGroup).GetFunction(parent, name);
                case "Storage Account":
                    return new StorageManager(connection, id, null).GetStorageAccount(resourceGroup, name);
                case "Event Hub":
                    return new EventHubManager(connection, id, resourceGroup).GetEventHub(parent, name);
                case "Event Hub - Namespace":
                    return new EventHubManager(connection, id, resourceGroup).GetEventHubNamespace(name);
                case "Event Grid Topic":
                    return new EventGridManager(connection, id, resourceGroup).GetTopic(name);
                case "Event Grid Topic Subscription":
                    // Event Grid subscriptions and Data Factory pipelines are listed under their
                    // parent, and the first whose name Strings.Compare matches is taken; no match
                    // returns null, which becomes a 404.
                    return new EventGridManager(connection, id, resourceGroup).GetEventSubscriptions(parent).FirstOrDefault(s => Strings.Compare(s.Name, name, true));
                case "Application Insights":
                    return new ApplicationInsightsManager(connection, id).GetComponent(resourceGroup, name);
                case "API Management Service":
                    return new ApiManagementServicesManager(connection, id).GetApiManagementService(resourceGroup, name);
                case "API Management Service - API":
                    // The API is looked up by a name the helper derives from the resource name,
                    // not by the resource name itself.
                    return new ApiManagementServicesManager(connection, id).GetApi(resourceGroup, parent, APIManagementServiceHelper.GetApiNameFromResourceName(name));
                case "API Management Service - Logger":
                    return new ApiManagementServicesManager(connection, id).GetApiManagementServiceLogger(resourceGroup, parent, name);
                case "API Management Service - Certificate":
                    return new ApiManagementServicesManager(connection, id).GetCertificateByServiceName(resourceGroup, parent, name);
                case "Certificate":
                    return new CertificateManager(connection, id).GetCertificate(resourceGroup, name);
                case "Data Factory":
                    return new DataFactoryManager(connection, id).GetFactory(resourceGroup, name);
                case "Data Factory Pipeline":
                    return new DataFactoryManager(connection, id).GetPipelinesByDataFactory(resourceGroup, parent).FirstOrDefault(p => Strings.Compare(p.Name, name, true));
                case "Container App":
                    return new ContainerAppManager(connection, id).GetContainerApp(resourceGroup, name);
                case "Container App - Environment":
                    return new EnvironmentManager(connection, id).GetEnvironment(resourceGroup, name);
                case "App Registration":
                case "Key Vault":
                    // These two categories are not read from Azure here; they come from what the
                    // source manager last collected.
                    return _sourceManager.GetCollected(categoryName, name);
                default:
                    // An unlisted category returns null with known false.
                    known = false;
                    return null;
            }
        }

        /// <summary>
        /// The subscription as Azure has it, with its resource groups: those in Azure marked when
        /// monitored, and those the settings name that Azure does not have.
        /// </summary>
        private ResourceGroupViewModel GetSubscriptionDetails(SubscriptionSettings subscription)
        {
            var manager = new SubscriptionsManager(subscription.AzureAPIConnection);
            var azureSubscription = manager.GetSubscription(subscription.SubscriptionId);
            var groups = manager.GetResourceGroups(subscription.SubscriptionId);

            // Name is the display name that Azure returns; DisplayName and SubscriptionName are
            // the display name from the settings.
            var view = new ResourceGroupViewModel
            {
                Name = azureSubscription.DisplayName,
                DisplayName = subscription.DisplayName,
                SubscriptionName = subscription.DisplayName,
                SubscriptionId = subscription.SubscriptionId,
                TenantId = subscription.TenantId,
                State = azureSubscription.State,
                AuthorizationSource = azureSubscription.AuthorizationSource,
                CategoryName = "Azure Subscription",
                LinkToAzurePortal = "https://portal.azure.com/#resource/subscriptions/" + subscription.SubscriptionId,
                SubscriptionPolicies = azureSubscription.SubscriptionPolicies == null ? null : new SubscriptionPoliciesViewModel
                {
                    LocationPlacementId = azureSubscription.SubscriptionPolicies.LocationPlacementId,
                    QuotaId = azureSubscription.SubscriptionPolicies.QuotaId,
                    SpendingLimit = azureSubscription.SubscriptionPolicies.SpendingLimit
                }
            };

            // Azure's groups come first, each marked monitored only if an enabled settings entry
            // matches it; settings entries with no Azure group follow, marked missing. For
            // example, Azure groups "web" and "data" with settings "web" (enabled) and "old"
            // (disabled) list "data" (not monitored), "old" (missing, not monitored) and "web"
            // (monitored).
            view.ResourceGroups = groups
                .Select(g => new MonitoredResourceGroup
                {
                    Name = g.Name,
                    Location = g.Location,
                    IsMonitored = subscription.ResourceGroups.Any(r => r.Enabled && Strings.Compare(r.Name, g.Name, true))
                })
                .Concat(subscription.ResourceGroups
                    .Where(r => !groups.Any(g => Strings.Compare(r.Name, g.Name, true)))
                    .Select(r => new MonitoredResourceGroup { Name = r.Name, IsMissing = true, IsMonitored = r.Enabled }))
                .OrderBy(g => g.Name)
                .ToList();

            return view;
        }

        /// <summary>
        /// Monitors the resource groups named in the data ({"ResourceGroupNames": [...]}) and no
        /// other of the subscription's.
        /// </summary>
        public ApiCollection SaveMonitoredResourceGroups(string resourceName, string categoryName, string applicationName, string data)
        {
            // Only the subscription is needed; the resource group and parent parts of the
            // application name are discarded.
            var response = ActionArguments(ref resourceName, ref categoryName, ref applicationName, out var subscription, out _, out _);
            if (response != null)
                return response;

            try
            {
                // Blank data is read as "{}", and a missing or non-array ResourceGroupNames gives
                // an empty list. Blank names are dropped, so ["web", " ", ""] yields ["web"].
                // Invalid JSON throws and is answered with 500 through Failed.
                var names = (JObject.Parse(string.IsNullOrWhiteSpace(data) ? "{}" : data)["ResourceGroupNames"] as JArray)?
                    .Select(n => (string)n).Where(n => !string.IsNullOrWhiteSpace(n)).ToList() ?? new List<string>();

                // The request is refused before anything is written, so the settings file is never
                // left without a selected group.
                if (names.Count == 0)
                    return Response_BadRequest("400", "Bad Settings", "There must be at least one resource group selected to monitor");

                SaveSubscription(subscription, saved =>
                {
                    // Groups that are not named stay in the settings with Enabled false rather
                    // than being removed.
                    foreach (var group in saved.ResourceGroups)
                        group.Enabled = names.Any(n => Strings.Compare(n, group.Name, true));

                    // Named groups that the settings do not have yet are appended with only their
                    // name set.
                    saved.ResourceGroups.AddRange(names
                        .Where(n => !saved.ResourceGroups.Any(g => Strings.Compare(n, g.Name, true)))
                        .Select(n => new ResourceGroupSettings { Name = n }));
                });

                // The message lists the names as sent, including any that Azure may not have.
                return Executed("Success", $"The subscription '{subscription.DisplayName}' now monitors the resource groups {string.Join(", ", names)}");
            }
            catch (Exception ex)
            {
                // The subscription is not null here, because ActionArguments returned null only
                // after finding it.
                return Failed($"save the monitored resource groups of '{subscription.DisplayName}'", ex);
            }
        }
    }
}
