/*
 * Keeps a single consumption workflow's database record in step with what Azure reports for it. It
 * acts only when both the resource group and the subscription settings are enabled and Azure
 * returned the workflow. In that case it builds a new record if none exists, copies the tracked
 * Azure fields, marks the record Active, and inserts or updates it. In every other case it hands
 * the same arguments to the next handler in the chain. The data access object and `_successor` are
 * inherited from the base class.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow;

public class ActiveConsumptionWorkflowHandler : ConsumptionWorkflowHandlerBase
{
    private readonly ILogger<ActiveConsumptionWorkflowHandler> _logger;

    public ActiveConsumptionWorkflowHandler(
        IWorkflowsDataAccess workflowsDataAccess,
        ILogger<ActiveConsumptionWorkflowHandler> logger) : base(workflowsDataAccess) =>
        _logger = logger;

    public override async Task HandleConsumptionWorkflow(
        ResourceGroupSettings resourceGroupSettings,
        DbWorkflow dbWorkflow,
        WorkflowDTO azureWorkflow,
        DbResourceGroup dbResourceGroup, SubscriptionSettings subscriptionSettings)
    {
        _logger.LogDebug("Start in {className} - HandleConsumptionWorkflow", GetType().Name);
        // True only when both levels are enabled; for example, an enabled resource group under a
        // disabled subscription yields false and goes to the successor.
        bool changedByAdminConfig = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

        // A workflow missing from Azure (null DTO) is never written here, even with both settings
        // enabled; it falls through to the successor, and if there is none the call ends without
        // doing anything.
        if (changedByAdminConfig && azureWorkflow is not null)
        {
            try
            {
                bool newRecord = false;
                if (dbWorkflow is null)
                {
                    newRecord = true;
                    // Only identity and creation fields are set here; the mutable fields are
                    // filled in the shared block below, so inserts and updates assign them in one
                    // place.
                    dbWorkflow = new DbWorkflow
                    {
                        AzureId = azureWorkflow.Id,
                        AzureName = azureWorkflow.Name,
                        Name = azureWorkflow.Name,
                        AzureCreatedTime = azureWorkflow.Properties.CreatedTime,
                        ResourceGroup = dbResourceGroup,
                    };
                }

                // Any differing tracked field marks a change, and so does a status other than
                // Active. This means a record left in another status is reactivated even when its
                // Azure fields all match.
                bool changedInAzure =
                    !dbWorkflow.State.Compare(azureWorkflow.Properties.State, true) ||
                    !dbWorkflow.Version.Compare(azureWorkflow.Properties.Version, true) ||
                    !dbWorkflow.AccessEndpoint.Compare(azureWorkflow.Properties.AccessEndpoint, true) ||
                    !dbWorkflow.ProvisioningState.Compare(azureWorkflow.Properties.ProvisioningState, true) ||
                    !dbWorkflow.Location.Compare(azureWorkflow.Location, true) ||
                    dbWorkflow?.InternalStatus is not InternalStatus.Active;

                // When nothing differs, no write happens and the stored record is left untouched.
                if (newRecord || changedInAzure)
                {
                    // AzureChangedTime is copied but is not part of the comparison above, so a
                    // change in it alone never triggers an update.
                    dbWorkflow.AzureChangedTime = azureWorkflow.Properties.ChangedTime;
                    dbWorkflow.State = azureWorkflow.Properties.State;
                    dbWorkflow.Version = azureWorkflow.Properties.Version;
                    dbWorkflow.AccessEndpoint = azureWorkflow.Properties.AccessEndpoint;
                    dbWorkflow.ProvisioningState = azureWorkflow.Properties.ProvisioningState;
                    dbWorkflow.Location = azureWorkflow.Location;
                    dbWorkflow.InternalStatus = InternalStatus.Active;

                    if (newRecord)
                    {
                        // The returned entity replaces the local reference, so the log line below
                        // reads whatever the data layer gave back.
                        dbWorkflow = await _workflowsDataAccess.InsertAsync(dbWorkflow);
                        _logger.LogDebug("Inserted new workflow with AzureName {dbWorkflowAzureName}", dbWorkflow.AzureName);
                    }
                    else if (changedInAzure)
                    {
                        dbWorkflow = await _workflowsDataAccess.UpdateAsync(dbWorkflow);
                        _logger.LogDebug("Updated workflow with AzureName {dbWorkflowAzureName}", dbWorkflow.AzureName);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, so the caller's per-workflow catch in
                // HandleWorkflow also sees it and moves on to the next workflow.
                _logger.LogCritical(ex, "Error in {ClassName} - HandleConsumptionWorkflow", GetType().Name);
                throw;
            }
        }
        else if (_successor is not null)
        {
            _logger.LogDebug("Passing on to successor from {ClassName}", GetType().Name);
            await _successor.HandleConsumptionWorkflow(resourceGroupSettings, dbWorkflow, azureWorkflow, dbResourceGroup, subscriptionSettings);
        }
    }
}
