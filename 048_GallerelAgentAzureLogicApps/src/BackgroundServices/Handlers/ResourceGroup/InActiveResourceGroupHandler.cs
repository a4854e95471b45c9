/*
 * Records a resource group that is disabled in configuration or by its subscription and that Azure
 * did not return. HandleRequest inserts or updates the row from configuration only: the configured
 * name fills Name and AzureName, and ProvisioningState becomes "Unknown". The row is marked
 * Inactive and then passed to HandleWorkflow, so workflow handling runs even for inactive groups.
 * All other cases are forwarded to the successor, if present.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

#nullable disable

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
/// <summary>
/// The chain link for the case where the group is disabled and has no matching Azure resource
/// group.
/// </summary>
public class InActiveResourceGroupHandler : ResourceGroupHandlerBase
{
	public InActiveResourceGroupHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, Services.Abstraction.IAzureApiService azureApiService, IResourceGroupsDataAccess resourceGroupsDataAccess, IWebsiteHandlerFactory standardWorkflowHandlerFactory, ConsumptionWorkflow.IConsumptionWorkflowHandlerFactory consumptionWorkflowHandlerFactory, ILogger<InActiveResourceGroupHandler> logger) : base(webSitesDataAccess, workflowsDataAccess, azureApiService, resourceGroupsDataAccess, standardWorkflowHandlerFactory, consumptionWorkflowHandlerFactory, logger)
	{
	}

	public override async Task HandleRequest(Models.Settings.ResourceGroup.ResourceGroupSettings resourceGroupSettings, DbResourceGroup dbResourceGroup, ResourceGroupDTO azureResourceGroup, DbSubscription dbSubscription, Models.Settings.Subscription.SubscriptionSettings subscriptionSettings)
	{
		_logger.LogDebug("Start in {className} - HandleRequest", GetType().Name);

		// Logic to handle Inactive Resource Groups
		bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
		// Example: group Enabled false and azureResourceGroup null lets this handler act, whatever
		// the subscription flag is. If Azure returns the group, the request goes to the successor
		// instead.
		if (!isEnabled && azureResourceGroup == null)
		{
			try
			{
				// Is this resource group in the database? If not, insert it.
				bool insert = false;
				if (dbResourceGroup == null)
				{
					insert = true;
					// A new row only gets its subscription here; the remaining values come from
					// the update block, which always runs on insert.
					dbResourceGroup = new DbResourceGroup { Subscription = dbSubscription };
				}

				// Is there differences between the database and the configuration? If so, update the database.
				var update = dbResourceGroup.Name.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.AzureName.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.EnableLogging != resourceGroupSettings.EnableLogging ||
							dbResourceGroup.InternalStatus != Models.Database.InternalStatus.Inactive;

				if (insert || update)
				{
					// For a new row AzureName is still unset, so this trace shows an empty name on
					// insert.
					_logger.LogTrace("Setting dbResourceGroup with AzureName {dbResourceGroupAzureName} to Inactive. Insert is: {insert}, Update is: {update}", dbResourceGroup.AzureName, insert, update);

					dbResourceGroup.Name = resourceGroupSettings.Name;
					dbResourceGroup.AzureName = resourceGroupSettings.Name;
					dbResourceGroup.EnableLogging = resourceGroupSettings.EnableLogging;
					dbResourceGroup.InternalStatus = Models.Database.InternalStatus.Inactive;
					// Overwrites any Azure provisioning state left from an earlier status, since
					// there is no Azure data for this case.
					dbResourceGroup.ProvisioningState = "Unknown";

					if (insert)
					{
						dbResourceGroup = await _resourceGroupsDataAccess.InsertAsync(dbResourceGroup);
						_logger.LogDebug("Inserted new dbResourceGroup with AzureName {dbResourceGroupAzureName}", dbResourceGroup.AzureName);
					}
					else if (update)
					{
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
				// The exception is rethrown after logging, so the caller decides how to recover.
				throw;
			}
		}
		else
		{
			// No can do, pass the request to the successor if it exists
			if (_successor != null)
			{
				_logger.LogDebug("Passing request to successor from {className} - HandleRequest. resourceGroupSettings: {resourceGroupSettings}, dbResourceGroup: {dbResourceGroup}, azureResourceGroup: {azureResourceGroup}", GetType().Name, resourceGroupSettings?.Name, dbResourceGroup?.Name, azureResourceGroup?.Name);
				// If no successor exists, the request ends without any effect.
				await _successor.HandleRequest(resourceGroupSettings, dbResourceGroup, azureResourceGroup, dbSubscription, subscriptionSettings);
			}
		}
	}
}
