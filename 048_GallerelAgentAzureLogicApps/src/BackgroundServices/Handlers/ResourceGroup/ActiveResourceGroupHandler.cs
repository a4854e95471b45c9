/*
 * Keeps the database in step with a resource group that is both enabled in configuration and
 * present in Azure. HandleRequest compares the stored row with Azure's location, provisioning
 * state, name and id and with the configured name and logging flag. On any difference, or when no
 * row exists, it copies all those values, marks the row Active and saves it. It then always runs
 * HandleWorkflow for the group. Requests outside this case are handed to the successor, if one is
 * set.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

#nullable disable

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
/// <summary>
/// The chain link for the fully active case: enabled flags true and an Azure resource group
/// present.
/// </summary>
public class ActiveResourceGroupHandler : ResourceGroupHandlerBase
{
	public ActiveResourceGroupHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, Services.Abstraction.IAzureApiService azureApiService, IResourceGroupsDataAccess resourceGroupsDataAccess, IWebsiteHandlerFactory standardWorkflowHandlerFactory, ConsumptionWorkflow.IConsumptionWorkflowHandlerFactory consumptionWorkflowHandlerFactory, ILogger<ActiveResourceGroupHandler> logger) : base(webSitesDataAccess, workflowsDataAccess, azureApiService, resourceGroupsDataAccess, standardWorkflowHandlerFactory, consumptionWorkflowHandlerFactory, logger)
	{
	}

	public override async Task HandleRequest(Models.Settings.ResourceGroup.ResourceGroupSettings resourceGroupSettings, DbResourceGroup dbResourceGroup, ResourceGroupDTO azureResourceGroup, DbSubscription dbSubscription, Models.Settings.Subscription.SubscriptionSettings subscriptionSettings)
	{
		_logger.LogDebug("Start in {className} - HandleRequest", GetType().Name);

		// Logic to handle Active Resource Groups
		bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
		// Both the group and the subscription must be enabled; a group whose subscription is
		// disabled never reaches this branch.
		if (isEnabled && azureResourceGroup != null)
		{
			try
			{
				// Is this resource group in the database? If not, insert it.
				bool insert = false;
				if (dbResourceGroup == null)
				{
					insert = true;
					// AzureId is not set on the new object here; it is filled with the other Azure
					// values in the update block, which always runs on insert.
					dbResourceGroup = new DbResourceGroup { Subscription = dbSubscription };
				}

				// Is there differences between the database and the Azure Resource Group? If so, update the database.
				var update = dbResourceGroup.Location.Compare(azureResourceGroup.Location) == false ||
							dbResourceGroup.ProvisioningState.Compare(azureResourceGroup.ResourceGroupProperties.ProvisioningState) == false ||
							dbResourceGroup.Name.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.AzureName.Compare(azureResourceGroup.Name) == false ||
							dbResourceGroup.AzureId.Compare(azureResourceGroup.Id) == false ||
							dbResourceGroup.EnableLogging != resourceGroupSettings.EnableLogging ||
							dbResourceGroup.InternalStatus != Models.Database.InternalStatus.Active;


				if (insert || update)
				{
					// On insert, AzureName is still unset at this point, so the logged name is
					// empty for new rows.
					_logger.LogTrace("Setting dbResourceGroup with AzureName {dbResourceGroupAzureName} to Active. Insert is: {insert}, Update is: {update}", dbResourceGroup.AzureName, insert, update);

					dbResourceGroup.Location = azureResourceGroup.Location;
					dbResourceGroup.ProvisioningState = azureResourceGroup.ResourceGroupProperties.ProvisioningState;
					dbResourceGroup.Name = resourceGroupSettings.Name;
					dbResourceGroup.AzureName = azureResourceGroup.Name;
					dbResourceGroup.EnableLogging = resourceGroupSettings.EnableLogging;
					dbResourceGroup.InternalStatus = Models.Database.InternalStatus.Active;
					// Setting AzureId here means a row first stored by another path, for example
					// ActiveInConfig without an id, gains the Azure id once the group appears in
					// Azure.
					dbResourceGroup.AzureId = azureResourceGroup.Id;

					if (insert)
					{
						dbResourceGroup = await _resourceGroupsDataAccess.InsertAsync(dbResourceGroup);
						_logger.LogDebug("Inserted new dbResourceGroup with AzureName {dbResourceGroupAzureName}", dbResourceGroup.AzureName);
					}
					else if (update)
					{
						// The updated instance returned by the data access layer replaces the
						// local one before HandleWorkflow uses it.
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
				// The exception is logged and rethrown, so a failed save or workflow step stops
				// processing for the caller.
				throw;
			}
		}
		else
		{
			// No can do, pass the request to the successor if it exists
			if (_successor != null)
			{
				_logger.LogDebug("Passing request to successor from {className} - HandleRequest. resourceGroupSettings: {resourceGroupSettings}, dbResourceGroup: {dbResourceGroup}, azureResourceGroup: {azureResourceGroup}", GetType().Name, resourceGroupSettings?.Name, dbResourceGroup?.Name, azureResourceGroup?.Name);
				// With no successor set, unmatched requests end here without any database change.
				await _successor.HandleRequest(resourceGroupSettings, dbResourceGroup, azureResourceGroup, dbSubscription, subscriptionSettings);
			}
		}
	}
}
