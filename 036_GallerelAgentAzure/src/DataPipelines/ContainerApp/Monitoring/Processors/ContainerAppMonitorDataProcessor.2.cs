/*
 * Turns Container App and Container App Environment monitoring messages into status resources kept
 * in one shared Resources collection. ProcessAsync sorts each message into one of three paths: a
 * completion marker, a deletion batch, or a batch of apps and environments to evaluate. Apps are
 * graded by their running state and environments by how many apps they hold, and both become
 * Resource entries keyed by name, "subscription/group" application string and category id.
 * Deletions remove entries by the same key, and a deleted environment also removes the app entries
 * filed under its application string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Processors
{
    /// <summary>
    /// Processor for Container App monitoring data - evaluates running state and environment health
    /// </summary>
    public class ContainerAppMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        /// <summary>
        /// Every Resource built here is stamped with one of these ids, and every match used to
        /// update or remove entries includes it, so an app and an environment that share a name and
        /// group stay separate entries.
        /// </summary>
        private const int ContainerAppCategoryId = 29;
        private const int ContainerAppEnvironmentCategoryId = 30;

        private readonly ICategoryTypeService _categoryTypes;
        private readonly ILogger<ContainerAppMonitorDataProcessor> _logger;

        /// <summary>
        /// Lookups ignore case, so "stopped" also counts; a state found here makes the app an Error
        /// resource.
        /// </summary>
        private static readonly HashSet<string> NotRunningStates = new(StringComparer.OrdinalIgnoreCase)
        {
            "Stopped",
            "Suspended",
            "Failed",
            "Degraded",
        };

        /// <summary>
        /// A state found here makes the app an Info resource; any state in neither set, such as
        /// "Scaling", ends up as Warning.
        /// </summary>
        private static readonly HashSet<string> HealthyStates = new(StringComparer.OrdinalIgnoreCase)
        {
            "Running",
            "Ready",
            "ScaledToZero",       // Healthy - app has no pending requests, scaled to 0 instances
            "RunningAtMaxScale",  // Healthy - app reached its maximum scale
        };

        /// <inheritdoc />
        public bool InitialProsessingComplete { get; private set; }

        /// <inheritdoc />
        public SourceType HandledType => SourceType.MonitoringContainerApp;

        /// <inheritdoc />
        /// <summary>
        /// The processed resources
        /// </summary>
        public ResourceCollection Resources { get; } = [];

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerAppMonitorDataProcessor"/> class.
        /// </summary>
        /// <param name="categoryTypes">The category types.</param>
        /// <param name="logger">The logger.</param>
        public ContainerAppMonitorDataProcessor(
            ICategoryTypeService categoryTypes,
            ILogger<ContainerAppMonitorDataProcessor> logger)
        {
            this._categoryTypes = categoryTypes;
            this._logger = logger;
        }

        /// <inheritdoc />
        /// <summary>
        /// Processes the asynchronous.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="token">The token.</param>
        public Task ProcessAsync(MonitorUnionType message, System.Threading.CancellationToken token)
        {
            try
            {
                // A message can arrive without Container App data; that case is only logged, and
                // nothing in Resources changes.
                var containerAppData = message.ContainerAppMonitoringType;

                if (containerAppData is not null)
                {
                    // The completion marker only sets the flag; any apps or environments that come
                    // in the same message are not evaluated.
                    if (containerAppData.InitialCollectionComplete)
                    {
                        this.InitialProsessingComplete = true;
                    }
                    else if (containerAppData.ContainerApps.Any(containerApp => containerApp.Delete)
                        || containerAppData.Environments.Any(environment => environment.Delete))
                    {
                        // If even one item carries Delete, the whole message is treated as a
                        // deletion batch, and items without Delete in that message are neither
                        // added nor updated.
                        this.HandleResourceDeletion(containerAppData);
                    }
                    else
                    {
                        // Apps and environments are matched under different category ids, so the
                        // order of these two loops does not change the result.
                        foreach (var containerApp in containerAppData.ContainerApps)
                        {
                            var resource = this.EvaluateContainerApp(containerApp);
                            this.AddOrUpdate(resource);
                        }

                        foreach (var environment in containerAppData.Environments)
                        {
                            var resource = this.EvaluateContainerAppEnvironment(environment);
                            this.AddOrUpdate(resource);
                        }
                    }
                }
                else
                {
                    this._logger.LogWarning("Received message with null ContainerAppMonitoringType");
                }
            }
            catch (Exception ex)
            {
                // Catching everything keeps the caller's processing loop going, but entries
                // already updated earlier in this message stay, and the rest of the message is
                // dropped.
                this._logger.LogError(ex, "Error processing Azure Container App data - skipping and continuing.");
            }

            // All of the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        #region "Private helper methods"

        /// <summary>
        /// Evaluates a Container App's running state and creates a Resource with appropriate status.
        /// </summary>
        private Resource EvaluateContainerApp(Models.ContainerAppData containerApp)
        {
            var categoryId = ContainerAppCategoryId;
            // A null or blank state is in neither set, so it is graded Warning and gets the
            // fallback log text below.
            var isNotRunning = !string.IsNullOrWhiteSpace(containerApp.RunningState)
                               && NotRunningStates.Contains(containerApp.RunningState);
            var isHealthy = !string.IsNullOrWhiteSpace(containerApp.RunningState)
                            && HealthyStates.Contains(containerApp.RunningState);

            // Error takes priority over Info: "Failed" gives Error, "ScaledToZero" gives Info, and
            // "Scaling" or a null state gives Warning.
            var statusCode = isNotRunning
                ? ResourceStatusCodeDto.Error
                : isHealthy
                    ? ResourceStatusCodeDto.Info
                    : ResourceStatusCodeDto.Warning;

            // The Application string "SubscriptionDisplayName/ResourceGroup" is part of the match
            // key used by AddOrUpdate and RemoveResource. A null display name concatenates as
            // empty, giving for example "/rg-web", and RemoveResource builds the same string.
            var resource = new Resource
            {
                Name = containerApp.Name,
                Description = $"Container App in {containerApp.ResourceGroup}",
                CategoryId = categoryId,
                Application = containerApp.SubscriptionDisplayName + "/" + containerApp.ResourceGroup,
                ApplicationDescription = containerApp.SubscriptionDisplayName + "/" + containerApp.ResourceGroup,
                StatusCode = statusCode,
                LogText = !string.IsNullOrWhiteSpace(containerApp.RunningState)
                    ? containerApp.RunningState
                    : "The running status of this Container App could not be determined",
                ErrorCode = 0,
            };

            // Not-running apps log at Warning level, while transitional or unknown states log only
            // at Debug level, although the resource itself is still marked Warning.
            if (isNotRunning)
            {
                this._logger.LogWarning(
                    "Container App '{Name}' is not running (status: {State})",
                    containerApp.Name,
                    containerApp.RunningState ?? "null");
            }
            else if (!isHealthy)
            {
                this._logger.LogDebug(
                    "Container App '{Name}' is in a transitional or unknown running state '{State}' - reported as WARNING",
                    containerApp.Name,
                    containerApp.RunningState ?? "(none)");
            }

            return resource;
        }

        /// <summary>
        /// Evaluates a Container App Environment and creates a Resource with appropriate status.
        /// </summary>
        private Resource EvaluateContainerAppEnvironment(Models.ContainerAppEnvironmentData environment)
        {
            var categoryId = ContainerAppEnvironmentCategoryId;
            // Health depends only on the reported count, so a count of 3 gives Info with empty log
            // text, and 0 gives Warning.
            var hasApps = environment.ContainerAppCount > 0;

            var resource = new Resource
            {
                Name = environment.Name,
                Description = $"Container App Environment in {environment.ResourceGroup}",
                CategoryId = categoryId,
                Application = environment.SubscriptionDisplayName + "/" + environment.ResourceGroup,
                ApplicationDescription = environment.SubscriptionDisplayName + "/" + environment.ResourceGroup,
                StatusCode = hasApps ? ResourceStatusCodeDto.Info : ResourceStatusCodeDto.Warning,
                LogText = hasApps ? string.Empty : "There is no Container App in this Environment.",
                ErrorCode = 0,
            };

            if (!hasApps)
            {
                this._logger.LogWarning(
                    "Container App Environment '{Name}' has no Container Apps",
                    environment.Name);
            }

            return resource;
        }

        /// <summary>
        /// Handles deletion of resources based on data from the polling job.
        /// </summary>
        private void HandleResourceDeletion(Models.ContainerAppMonitoringUnionType containerAppData)
        {
            // App deletions are handled before environment deletions, and each one removes only
            // entries with the app category and a matching name and application.
            foreach (var containerAppToDelete in containerAppData.ContainerApps.Where(containerApp => containerApp.Delete))
            {
                this.RemoveResource(containerAppToDelete.Name, containerAppToDelete.SubscriptionDisplayName, containerAppToDelete.ResourceGroup, ContainerAppCategoryId);
            }

            foreach (var environmentToDelete in containerAppData.Environments.Where(environment => environment.Delete))
            {
                this.RemoveResource(environmentToDelete.Name, environmentToDelete.SubscriptionDisplayName, environmentToDelete.ResourceGroup, ContainerAppEnvironmentCategoryId);

                // Also remove any Container App resources whose Application matches this deleted environment
                var application = environmentToDelete.SubscriptionDisplayName + "/" + environmentToDelete.ResourceGroup;
                // Children are matched only by the Application string, so every Container App
                // entry under the same subscription and resource group is removed, whatever
                // environment it ran in. ToList collects the matches first, so the loop below does
                // not remove from Resources while the query is still reading it.
                var childResources = this.Resources
                    .Where(r => r.CategoryId == ContainerAppCategoryId
                                && string.Equals(r.Application, application, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                foreach (var child in childResources)
                {
                    this.Resources.Remove(child);
                    this._logger.LogDebug(
                        "Removed child Container App '{Name}' under deleted environment '{EnvironmentName}'",
                        child.Name,
                        environmentToDelete.Name);
                }
            }
        }

        /// <summary>
        /// Adds or updates a resource in the collection based on name and application.
        /// </summary>
        private void AddOrUpdate(Resource resource)
        {
            // Items are matched by name, application and category, with a case-sensitive comparison,
            // so an app and an environment with the same name in the same group are kept apart.
            this.Resources.AddOrReplace(
                resource,
                r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
        }

        /// <summary>
        /// Removes a deleted resource from the resources collection and logs the outcome.
        /// </summary>
        private void RemoveResource(
            string name,
            string subscriptionDisplayName,
            string resourceGroup,
            int categoryId)
        {
            // This must match the format used when the resource was built; for example, "Prod" and
            // "rg-api" give "Prod/rg-api", and a null subscription name gives "/rg-api".
            var application = subscriptionDisplayName + "/" + resourceGroup;

            // Unlike AddOrUpdate, removal compares the application case-insensitively, but still
            // compares the name case-sensitively.
            var removed = this.Resources.RemoveAll(
                r => r.Name == name
                     && r.CategoryId == categoryId
                     && string.Equals(r.Application, application, StringComparison.OrdinalIgnoreCase));

            // Nothing matches when the item was never evaluated, when it was already removed (for
            // example as the child of a deleted environment), or when its name differs in case.
            if (removed == 0)
            {
                this._logger.LogWarning(
                    "Resource '{Name}' (Application={Application}, ResourceGroup={ResourceGroup}, CategoryId={CategoryId}) not found for deletion",
                    name,
                    application,
                    resourceGroup,
                    categoryId);
            }
            else
            {
                // RemoveAll removes every match, so duplicate entries with the same key are all
                // dropped at once.
                this._logger.LogDebug(
                    "Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources",
                    name,
                    categoryId);
            }
        }

        #endregion
    }
}
