/*
 * Declares the data operations on workflow records: insert, update, lookups by id, resource group,
 * names or Azure id, counts of failed runs and triggers, run statistics for a list of periods, and
 * a bulk disable of Standard workflows by site name, plus a flag for run history retention
 * support.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;

public interface IWorkflowsDataAccess
{
	/// <summary>True when the connected database accepts per-workflow run history retention.</summary>
	bool RunHistoryRetentionSupported { get; }

	Task<DbWorkflow> InsertAsync(DbWorkflow item);

	Task<DbWorkflow> SelectByIdAsync(Guid workflowId);

	Task<DbWorkflow> UpdateAsync(DbWorkflow item);

	Task<List<DbWorkflow>> SelectByResourceGroupIdAsync(Guid resourceGroupId);

	/// <summary>
	/// A lookup needs all four names together, the subscription, resource group, flow and website
	/// names.
	/// </summary>
	Task<DbWorkflow> SelectByNameAsync(string subscriptionName, string resourceGroupName, string flowName, string websiteName);

	Task<List<DbWorkflowCount>> CountFailedWorkflowRunsAsync();

	Task<DbWorkflowLight> GetDbWorkflowLightByAzureIdAsync(string azureId, Guid subscriptionId);

	Task<List<WorkflowRunsStatisticsTableType>> SelectStatisticsAsync(List<WorkflowRunsStatisticsQueryParamsTableType> periods);
	Task<List<DbWorkflow>> SelectAllAsync();
	Task<List<DbWorkflowCount>> CountFailedWorkflowTriggersAsync();
	Task<int> DisableAllStandardWorkflowBySiteName(string name, string subscriptionId, Guid resourceGroupId);
}
