/*
 * Records a Standard Logic App workflow as ActiveInAzure when Azure returns both the workflow and
 * its website but the settings have its resource group or its subscription disabled. It is one
 * link of the workflow handler chain and uses the workflow data access from
 * StandardWorkflowHandlerBase. A case it does not match goes to _successor with every argument
 * unchanged. A new record is built from the Azure data and inserted. An existing record is
 * rewritten only when its status or an Azure-derived field differs, so an unchanged workflow
 * causes no write.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow
{
    /// <summary>
    /// Standard Workflow is found in the Azure and are under management, but no longer in the settings file. Initial state is InternalStatus.ActiveInAzure
    /// </summary>
    public class ActiveInAzureStandardWorkflowHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, ILogger<ActiveInAzureStandardWorkflowHandler> logger) : StandardWorkflowHandlerBase(webSitesDataAccess, workflowsDataAccess)
    {
        private readonly ILogger<ActiveInAzureStandardWorkflowHandler> _logger = logger;

        public override async Task HandleStandardWorkflow(DbWebSite dbWebsiteInResourceGroup,
                                                          WebSiteDto azureWebsite,
                                                          DbWorkflow dbStandardWorkflowInSite,
                                                          StandardWorkFlowDto azureStandardWorkflow,
                                                          DbResourceGroup dbResourceGroup,
                                                          ResourceGroupSettings resourceGroupSettings,
                                                          SubscriptionSettings subscriptionSettings)
        {
            _logger.LogDebug("Start in {className} - HandleStandardWorkflow", GetType().Name);

            // Either level being off counts as disabled, so an enabled resource group under a
            // disabled subscription is handled here.
            bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

            // A workflow that Azure lacks, or whose website Azure lacks, is never handled here,
            // whatever the settings say.
            if (!isEnabled && azureStandardWorkflow != null && azureWebsite != null)
            {
                try
                {
                    bool insert = false;
                    // Name keeps the full Azure name, while AzureName keeps only the text after
                    // the last '/'. For example, Name "site1/orders" gives AzureName "orders".
                    // These identity fields are set only on a new record.
                    if (dbStandardWorkflowInSite == null)
                    {
                        insert = true;

                        dbStandardWorkflowInSite = new DbWorkflow()
                        {
                            Name = azureStandardWorkflow.Name,
                            ResourceGroup = dbResourceGroup,
                            AzureId = azureStandardWorkflow.Id,
                            AzureName = azureStandardWorkflow.Name.Split('/').Last(),
                            WebSiteName = azureWebsite.Name,
                            Kind = azureStandardWorkflow.Kind,
                        };
                    }

                    // Read once so that the comparison and the stored value use the same number.
                    var retention = azureStandardWorkflow.RunHistoryRetentionDays;

                    bool update = dbStandardWorkflowInSite.InternalStatus != InternalStatus.ActiveInAzure ||
                                  !dbStandardWorkflowInSite.State.Compare(azureStandardWorkflow.StandardWorkflowProperties.FlowState, true) ||
                                  !dbStandardWorkflowInSite.AccessEndpoint.Compare("https://" + azureWebsite.Name + ".azurewebsites.net:443/api/" + azureStandardWorkflow.Name.Split('/').Last(), true) ||
                                  !dbStandardWorkflowInSite.ProvisioningState.Compare(azureStandardWorkflow.StandardWorkflowProperties.FlowState, true) ||
                                  !dbStandardWorkflowInSite.Location.Compare(azureStandardWorkflow.Location, true) ||
                                  !dbStandardWorkflowInSite.Kind.Compare(azureStandardWorkflow.Kind, true) ||
                                  (_workflowsDataAccess.RunHistoryRetentionSupported && dbStandardWorkflowInSite.RunHistoryRetentionDays != retention);

                    if (insert || update)
                    {
                        // Every tracked field is overwritten together so the record matches the
                        // values just compared. Retention is copied even when its comparison was
                        // skipped.
                        dbStandardWorkflowInSite.State = azureStandardWorkflow.StandardWorkflowProperties.FlowState;
                        dbStandardWorkflowInSite.AccessEndpoint = "https://" + azureWebsite.Name + ".azurewebsites.net:443/api/" + azureStandardWorkflow.Name.Split('/').Last();
                        dbStandardWorkflowInSite.ProvisioningState = azureStandardWorkflow.StandardWorkflowProperties.FlowState;
                        dbStandardWorkflowInSite.Location = azureStandardWorkflow.Location;
                        dbStandardWorkflowInSite.InternalStatus = InternalStatus.ActiveInAzure;
                        dbStandardWorkflowInSite.Kind = azureStandardWorkflow.Kind;
                        dbStandardWorkflowInSite.RunHistoryRetentionDays = retention;

                        if (insert)
                        {
                            // The returned record replaces the local one but is used only for the
                            // log line, since the method returns nothing.
                            dbStandardWorkflowInSite = await _workflowsDataAccess.InsertAsync(dbStandardWorkflowInSite);
                            _logger.LogDebug("Inserted new dbStandardWorkflow with AzureName {dbStandardWorkflowInSite}", dbStandardWorkflowInSite.AzureName);
                        }
                        else if (update)
                        {
                            dbStandardWorkflowInSite = await _workflowsDataAccess.UpdateAsync(dbStandardWorkflowInSite);
                            _logger.LogDebug("Updated dbStandardWorkflow with AzureName {dbStandardWorkflowInSite}", dbStandardWorkflowInSite.AzureName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "Error in {className} - HandleStandardWorkflow", GetType().Name);

                    // Rethrown after logging, so the caller decides whether this failure stops
                    // further work.
                    throw;
                }
            }
            else
            {
                // With no successor, a case that no handler matched ends here without a write.
                // dbWebsiteInResourceGroup is read in this handler only for this log line.
                if (_successor != null)
                {
                    _logger.LogDebug("Passing on to successor from {className} - HandleStandardWorkflow. DbWebSite: {dbWebsiteInResourceGroup}, azureWebsite: {azureWebsite}, dbStandardWorkflow: {dbStandardWorkflowInSite}, azureStandardWorkflow: {azureStandardWorkflow} ",
                        GetType().Name,
                        dbWebsiteInResourceGroup?.Name, azureWebsite?.Name, dbStandardWorkflowInSite?.AzureName, azureStandardWorkflow?.Name);

                    await _successor.HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsite, dbStandardWorkflowInSite, azureStandardWorkflow, dbResourceGroup, resourceGroupSettings, subscriptionSettings);
                }
            }
        }
    }
}
