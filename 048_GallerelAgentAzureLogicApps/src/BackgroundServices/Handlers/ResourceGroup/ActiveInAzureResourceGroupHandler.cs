/*
 * Records a resource group that Azure still reports but that configuration has switched off,
 * either through the group's own Enabled flag or the subscription's. HandleRequest inserts a new
 * database row, or overwrites a row that has drifted, using Azure's location, provisioning state
 * and name plus the configured name and logging flag. It marks the row ActiveInAzure and then
 * passes it to the shared HandleWorkflow step. Any other mix of enabled flag and Azure presence
 * goes unchanged to the successor handler, if one is set.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;

#nullable disable

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
/// <summary>
/// A link in the resource group chain; it only claims requests where the group is disabled yet
/// present in Azure.
/// </summary>
public class ActiveInAzureResourceGroupHandler : ResourceGroupHandlerBase
{
	public ActiveInAzureResourceGroupHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, Services.Abstraction.IAzureApiService azureApiService, IResourceGroupsDataAccess resourceGroupsDataAccess, IWebsiteHandlerFactory standardWorkflowHandlerFactory, ConsumptionWorkflow.IConsumptionWorkflowHandlerFactory consumptionWorkflowHandlerFactory, ILogger<ActiveInAzureResourceGroupHandler> logger) : base(webSitesDataAccess, workflowsDataAccess, azureApiService, resourceGroupsDataAccess, standardWorkflowHandlerFactory, consumptionWorkflowHandlerFactory, logger)
	{
	}

	/// <summary>
	/// Example: group Enabled true and subscription Enabled false gives isEnabled false. With a
	/// non-null azureResourceGroup this handler does the work; with a null one the request falls
	/// through to the successor.
	/// </summary>
	public async override Task HandleRequest(Models.Settings.ResourceGroup.ResourceGroupSettings resourceGroupSettings, DbResourceGroup dbResourceGroup, ResourceGroupDTO azureResourceGroup, DbSubscription dbSubscription, Models.Settings.Subscription.SubscriptionSettings subscriptionSettings)
	{
		_logger.LogDebug("Start in {className} - HandleRequest", GetType().Name);

		// Logic to handle Active in Azure Resource Groups
		bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
		if (!isEnabled && azureResourceGroup != null)
		{
			try
			{
				// Is this resource group in the database? If not, insert it.
				bool insert = false;
				if (dbResourceGroup == null)
				{
					insert = true;
					// Only a new row gets AzureId from Azure here; for an existing row neither the
					// difference check nor the assignments below touch AzureId.
					dbResourceGroup = new DbResourceGroup { Subscription = dbSubscription, AzureId = azureResourceGroup.Id };
				}

				// Is there differences between the database and the Azure Resource Group? If so, update the database.
				var update = dbResourceGroup.Location.Compare(azureResourceGroup.Location) == false ||
							dbResourceGroup.ProvisioningState.Compare(azureResourceGroup.ResourceGroupProperties.ProvisioningState) == false ||
							dbResourceGroup.Name.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.AzureName.Compare(resourceGroupSettings.Name) == false ||
							dbResourceGroup.EnableLogging != resourceGroupSettings.EnableLogging ||
							dbResourceGroup.InternalStatus != Models.Database.InternalStatus.ActiveInAzure;

				// When nothing differs, the database is not written, but the workflow step below
				// still runs.
				if (insert || update)
				{
					_logger.LogTrace("Resource Group with AzureName {dbResourceGroupAzureName} is disabled. Setting InternalStatus to {internalStatus}. Insert is: {insert}, Update is: {update}", azureResourceGroup.Name, Models.Database.InternalStatus.ActiveInAzure, insert, update);

					dbResourceGroup.Location = azureResourceGroup.Location;
					dbResourceGroup.ProvisioningState = azureResourceGroup.ResourceGroupProperties.ProvisioningState;
					dbResourceGroup.Name = resourceGroupSettings.Name;
					dbResourceGroup.AzureName = azureResourceGroup.Name;
					dbResourceGroup.EnableLogging = resourceGroupSettings.EnableLogging;
					dbResourceGroup.InternalStatus = Models.Database.InternalStatus.ActiveInAzure;

					if (insert)
					{
						// The returned instance replaces the local object, so HandleWorkflow
						// receives what the data access layer handed back rather than the unsaved
						// object.
						dbResourceGroup = await _resourceGroupsDataAccess.InsertAsync(dbResourceGroup);
						_logger.LogDebug("Inserted new Resource Group with AzureName {dbResourceGroupAzureName}", dbResourceGroup.AzureName);
					}
					else if (update)
					{
						dbResourceGroup = await _resourceGroupsDataAccess.UpdateAsync(dbResourceGroup);
						_logger.LogDebug("Updated Resource Group with AzureName {dbResourceGroupAzureName}", dbResourceGroup.AzureName);
					}
				}

				// Handle the workflow for this resource group
				await HandleWorkflow(subscriptionSettings, resourceGroupSettings, dbResourceGroup);
			}
			catch (Exception ex)
			{
				_logger.LogCritical(ex, "Error in {className} - HandleRequest", GetType().Name);
				// The bare throw keeps the original stack trace, so the caller still sees the
				// failure after it has been logged.
				throw;
			}
		}
		else
		{
			// No can do, pass the request to the successor if it exists
			if (_successor != null)
			{
				_logger.LogDebug("Passing request to successor from {className} - HandleRequest. resourceGroupSettings: {resourceGroupSettings}, dbResourceGroup: {dbResourceGroup}, azureResourceGroup: {azureResourceGroup}", GetType().Name, resourceGroupSettings?.Name, dbResourceGroup?.Name, azureResourceGroup?.Name);
				// With no successor set, the request stops here: nothing is written and no
				// workflow handling happens.
				await _successor.HandleRequest(resourceGroupSettings, dbResourceGroup, azureResourceGroup, dbSubscription, subscriptionSettings);
			}
		}
	}
}
