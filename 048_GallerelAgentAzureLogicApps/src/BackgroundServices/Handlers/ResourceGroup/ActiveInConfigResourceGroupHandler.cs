/*
 * Records a resource group that configuration enables, with both the group and subscription flags
 * true, but that Azure did not return. HandleRequest inserts or updates the database row from
 * configuration alone: the configured name fills both Name and AzureName, and ProvisioningState is
 * set to "Unknown" because there is no Azure data to copy. The row is marked ActiveInConfig and
 * passed to HandleWorkflow. Every other case is forwarded to the successor, if one is set.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

#nullable disable

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
/// <summary>
/// A chain link that only claims requests where the group is enabled but has no matching Azure
/// resource group.
/// </summary>
public class ActiveInConfigResourceGroupHandler : ResourceGroupHandlerBase
{
	public ActiveInConfigResourceGroupHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, Services.Abstraction.IAzureApiService azureApiService, IResourceGroupsDataAccess resourceGroupsDataAccess, IWebsiteHandlerFactory standardWorkflowHandlerFactory, ConsumptionWorkflow.IConsumptionWorkflowHandlerFactory consumptionWorkflowHandlerFactory, ILogger<ActiveInConfigResourceGroupHandler> logger) : base(webSitesDataAccess, workflowsDataAccess, azureApiService, resourceGroupsDataAccess, standardWorkflowHandlerFactory, consumptionWorkflowHandlerFactory, logger)
	{
	}

	public override async Task HandleRequest(Models.Settings.ResourceGroup.ResourceGroupSettings resourceGroupSettings, DbResourceGroup dbResourceGroup, ResourceGroupDTO azureResourceGroup, DbSubscription dbSubscription, Models.Settings.Subscription.SubscriptionSettings subscriptionSettings)
	{
		_logger.LogDebug("Start in {className} - HandleRequest", GetType().Name);
		// Logic to handle Active in Config Resource Groups

		bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
		// Example: both flags true and azureResourceGroup null lets this handler act. Both flags
		// true with an Azure DTO present goes on to the successor.
		if (isEnabled && azureResourceGroup == null)
		{
			try
			{
				// Is this resource group in the database? If not, insert it.
				bool insert = false;
				if (dbResourceGroup == null)
				{
					insert = true;
					// A new row gets only its subscription here; Location and AzureId are never
					// set on this path.
					dbResourceGroup = new DbResourceGroup { Subscription = dbSubscription };
				}

				// Is there differences between the database and the configuration? If so, update the database.
				var update = dbResourceGroup.AzureName.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.Name.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.EnableLogging != resourceGroupSettings.EnableLogging ||
							dbResourceGroup.InternalStatus != Models.Database.InternalStatus.ActiveInConfig;

				if (insert || update)
				{
					// The configured name is logged because on insert the row has no AzureName
					// yet.
					_logger.LogTrace("Setting dbResourceGroup with AzureName {dbResourceGroupAzureName} to ActiveInConfig. Insert is: {insert}, Update is: {update}", resourceGroupSettings.Name, insert, update);

					dbResourceGroup.AzureName = resourceGroupSettings.Name;
					dbResourceGroup.Name = resourceGroupSettings.Name;
					dbResourceGroup.EnableLogging = resourceGroupSettings.EnableLogging;
					dbResourceGroup.InternalStatus = Models.Database.InternalStatus.ActiveInConfig;
					// Written on every insert or update because no Azure provisioning state exists
					// for this case.
					dbResourceGroup.ProvisioningState = "Unknown";

					if (insert)
					{
						dbResourceGroup = await _resourceGroupsDataAccess.InsertAsync(dbResourceGroup);
						_logger.LogDebug("Inserted new dbResourceGroup with AzureName {dbResourceGroupAzureName}", dbResourceGroup.AzureName);
					}
					else if (update)
					{
						// The difference check does not look at ProvisioningState, so an existing
						// row is only rewritten when name, logging flag or status differ.
						dbResourceGroup = await _resourceGroupsDataAccess.UpdateAsync(dbResourceGroup);
						_logger.LogDebug("Updated dbResourceGroup with AzureName {dbResourceGroupAzureName}", dbResourceGroup.AzureName);
					}
				}

				// Handle the workflow for this resource group
				await HandleWorkflow(subscriptionSettings, resourceGroupSettings, dbResourceGroup);
			}
			catch (Exception ex)
			{
				_logger.LogCritical(ex, "Error in {className} - HandleRequest", GetType().Name);
				// Logged at critical level and rethrown, so the caller's own error handling still
				// runs.
				throw;
			}
		}
		else
		{
			// No can do, pass the request to the successor if it exists
			if (_successor != null)
			{
				_logger.LogDebug("Passing request to successor from {className} - HandleRequest. resourceGroupSettings: {resourceGroupSettings}, dbResourceGroup: {dbResourceGroup}, azureResourceGroup: {azureResourceGroup}", GetType().Name, resourceGroupSettings?.Name, dbResourceGroup?.Name, azureResourceGroup?.Name);
				// Without a successor, the request is dropped silently.
				await _successor.HandleRequest(resourceGroupSettings, dbResourceGroup, azureResourceGroup, dbSubscription, subscriptionSettings);
			}
		}
	}
}
