/*
 * Reads and writes workflow rows through stored procedures with Dapper, keeping a cache in front
 * of the database. Reads check the cache under a key built from a CacheKeys prefix and
 * identifiers, return on a hit, and otherwise run the procedure and store the result. Inserts and
 * updates store the returned row under both its id key and its subscription/resource group/name
 * key. They then remove the all-workflows, per-resource-group list and per-resource-group count
 * entries so later reads reload them. Two private helpers fold joined rows into DbWorkflow objects
 * with their resource group and, in one variant, its subscription attached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Agent.AzureLogicApps.Caching;
using Gallerel.Agent.AzureLogicApps.Services.Caching;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.DAL.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Database;

namespace Gallerel.Agent.AzureLogicApps.DAL.Data
{
	public partial class WorkflowsDataAccess : IWorkflowsDataAccess
	{
		/// <summary>
		/// Each database call opens its own connection from this context and disposes it when the
		/// method returns.
		/// </summary>
		private readonly DapperContext _context;
		private readonly ICache _cache;

		public WorkflowsDataAccess(DapperContext context, ICache cache
		)
		{
			_context = context;
			_cache = cache;
		}

		/// <summary>
		/// Sends the shared state parameters plus identity fields; item.ResourceGroup must be set,
		/// since its id is read unconditionally.
		/// </summary>
		public async Task<DbWorkflow> InsertAsync(DbWorkflow item)
		{
			var parameters = GetDefaultParameters(item);
			parameters.Add("@resourceGroupId", item.ResourceGroup.ResourceGroupId);
			parameters.Add("@name", item.Name);
			parameters.Add("@azureId", item.AzureId);
			parameters.Add("@azureName", item.AzureName);
			parameters.Add("@azureCreatedTime", item.AzureCreatedTime);
			parameters.Add("@webSiteName", item.WebSiteName);
			parameters.Add("@kind", item.Kind);

			// Single throws unless exactly one workflow comes back. The split-on helper fills
			// ResourceGroup.Subscription, which the name-based cache key below dereferences.
			var result = await MultiMappingQueryAsyncSplitOn("Workflows_Insert", parameters);
			var entityResult = result.Single();

			// Update caches
			await _cache.SetAsync($"{CacheKeys.Workflow.Item1}_{entityResult.WorkflowId}", entityResult,
				CacheKeys.Workflow.Item2);

			await _cache.SetAsync(
				$"{CacheKeys.Workflow.Item1}_{entityResult.ResourceGroup.Subscription.AzureName}_{entityResult.ResourceGroup.AzureName}_{entityResult.AzureName}",
				entityResult, CacheKeys.Workflow.Item2);

			// Lists and counts are removed rather than patched, so the next
			// SelectByResourceGroupIdAsync, SelectAllAsync or count call for this group goes back
			// to the database.
			await _cache.RemoveAsync<List<DbWorkflow>>(
				$"{CacheKeys.Workflows.Item1}_{entityResult.ResourceGroup.ResourceGroupId}");
			await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1);
			await _cache.RemoveAsync<List<DbWorkflow>>(
				$"{CacheKeys.WorkflowCount.Item1}_{entityResult.ResourceGroup.ResourceGroupId}");

			return entityResult;
		}

		public async Task<DbWorkflow> UpdateAsync(DbWorkflow item)
		{
			// Beyond the shared parameters only id, clear time and kind are sent; name, Azure
			// identifiers and resource group are not passed to the update procedure.
			var parameters = GetDefaultParameters(item);
			parameters.Add("@workflowId", item.WorkflowId);
			parameters.Add("@clearTime", item.ClearTime);
			parameters.Add("@kind", item.Kind);


			var result = await MultiMappingQueryAsyncSplitOn("Workflows_Update", parameters);
			// The cache writes below use the row returned by the procedure, not the item passed
			// in.
			var entityResult = result.Single();

			// Update caches
			await _cache.SetAsync($"{CacheKeys.Workflow.Item1}_{entityResult.WorkflowId}", entityResult,
				CacheKeys.Workflow.Item2);

			await _cache.SetAsync(
				$"{CacheKeys.Workflow.Item1}_{entityResult.ResourceGroup.Subscription.AzureName}_{entityResult.ResourceGroup.AzureName}_{entityResult.AzureName}",
				entityResult, CacheKeys.Workflow.Item2);

			await _cache.RemoveAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1);
			await _cache.RemoveAsync<List<DbWorkflow>>(
				$"{CacheKeys.Workflows.Item1}_{entityResult.ResourceGroup.ResourceGroupId}");
			await _cache.RemoveAsync<List<DbWorkflow>>(
				$"{CacheKeys.WorkflowCount.Item1}_{entityResult.ResourceGroup.ResourceGroupId}");

			return entityResult;
		}

		public async Task<DbWorkflow> SelectByIdAsync(Guid workflowId)
		{
			var entityResult = await _cache.GetAsync<DbWorkflow>($"{CacheKeys.Workflow.Item1}_{workflowId}");

			if (entityResult != null)
			{
				return entityResult;
			}

			var parameters = new DynamicParameters();

			parameters.Add("@workflowId", workflowId);

			// This helper maps workflow and resource group only, so ResourceGroup.Subscription is
			// not populated by it.
			var result = await MultiMappingQueryAsync("Workflows_SelectById", parameters);
			entityResult = result.SingleOrDefault();

			// Set cache
			if (entityResult != null)
			{
				// A missing workflow is not cached, so repeated lookups of an unknown id each
				// reach the database.
				await _cache.SetAsync($"{CacheKeys.Workflow.Item1}_{workflowId}", entityResult,
					CacheKeys.Workflow.Item2);
			}

			return entityResult;
		}

		public async Task<List<DbWorkflow>> SelectByResourceGroupIdAsync(Guid resourceGroupId)
		{
			var listResult = await _cache.GetAsync<List<DbWorkflow>>($"{CacheKeys.Workflows.Item1}_{resourceGroupId}");

			if (listResult != null)
			{
				return listResult;
			}

			var parameters = new DynamicParameters();

			parameters.Add("@resourceGroupId", resourceGroupId);

			// The helper always returns a list, possibly empty, so an empty result is cached as
			// well.
			var result = await MultiMappingQueryAsync("Workflows_SelectByResourceGroupId", parameters);

			// Set cache
			if (result != null)
			{
				await _cache.SetAsync($"{CacheKeys.Workflows.Item1}_{resourceGroupId}", result,
					CacheKeys.Workflows.Item2);
			}

			return result;
		}
		
		public async Task<DbWorkflow> SelectByNameAsync(string subscriptionName, string resourceGroupName,
			string flowName, string websiteName)
		{
			// The stored name combines site and flow when a website name is given; for example,
			// website "site1" and flow "flowA" give "site1/flowA", used both in the cache key and
			// as @name.
			var name = flowName;

			if (!string.IsNullOrEmpty(websiteName))
			{
				name = websiteName + "/" + flowName;
			}

			var entityResult =
				await _cache.GetAsync<DbWorkflow>(
					$"{CacheKeys.Workflow.Item1}_{subscriptionName}_{resourceGroupName}_{name}");

			if (entityResult != null)
			{
				return entityResult;
			}

			var parameters = new DynamicParameters();
			parameters.Add("@subscriptionName", subscriptionName);
			parameters.Add("@resourceGroupName", resourceGroupName);
			parameters.Add("@name", name);

			var result = await MultiMappingQueryAsyncSplitOn("Workflows_SelectByName",
				parameters);
			entityResult = result.SingleOrDefault();

			// Set cache
			if (entityResult != null)
			{
				// The key is rebuilt from the returned entity's Azure names, the same form
				// InsertAsync and UpdateAsync write.
				await _cache.SetAsync(
					$"{CacheKeys.Workflow.Item1}_{entityResult.ResourceGroup.Subscription.AzureName}_{entityResult.ResourceGroup.AzureName}_{entityResult.AzureName}",
					entityResult, CacheKeys.Workflow.Item2);
			}

			return entityResult;
		}

		public async Task<List<DbWorkflowCount>> CountFailedWorkflowRunsByResourceGroupIdAsync(Guid resourceGroupId)
		{
			var listResult =
				await _cache.GetAsync<List<DbWorkflowCount>>($"{CacheKeys.WorkflowCount.Item1}_{resourceGroupId}");

			if (listResult != null)
			{
				return listResult;
			}

			var parameters = new DynamicParameters();
			parameters.Add("@resourceGroupId", resourceGroupId);

			using var connection = _context.CreateConnection();
			var result = await connection.QueryAsync<DbWorkflowCount>(
				"Workflows_CountFailedWorkflowRunsByResourceGroupId",
				parameters, commandType: CommandType.StoredProcedure);

			// The list is cached even when empty, so a group with no failed runs is answered from
			// cache until an insert or update for that group removes the entry.
			var list = result.ToList();

			// Set cache
			await _cache.SetAsync($"{CacheKeys.WorkflowCount.Item1}_{resourceGroupId}", list,
				CacheKeys.WorkflowCount.Item2);

			return list;
		}

		public async Task<DbWorkflowLight> GetDbWorkflowLightByAzureIdAsync(string azureId, Guid subscriptionId)
		{
			var entityResult =
				await _cache.GetAsync<DbWorkflowLight>($"{CacheKeys.WorkflowLight.Item1}_{azureId}_{subscriptionId}");

			if (entityResult != null)
			{
				return entityResult;
			}

			var parameters = new DynamicParameters();
			parameters.Add("@azureId", azureId);
			parameters.Add("@subscriptionId", subscriptionId);

			using var connection = _context.CreateConnection();
			var result = await connection.QueryAsync<DbWorkflowLight>("Workflows_SelectByAzureId",
				parameters, commandType: CommandType.StoredProcedure);

			// If several rows match, only the first is kept and cached.
			entityResult = result.FirstOrDefault();

			// Set cache
			if (entityResult != null)
			{
				await _cache.SetAsync($"{CacheKeys.WorkflowLight.Item1}_{azureId}_{subscriptionId}", entityResult,
					CacheKeys.WorkflowLight.Item2);
			}

			return entityResult;
		}

		public async Task<List<WorkflowRunsStatisticsTableType>> SelectStatisticsAsync(List<WorkflowRunsStatisticsQueryParamsTableType> periods)
		{
			// Columns are added in the order the rows below supply their values, and that layout
			// is passed as the WorkflowRunsStatisticsQueryParamsTableType table-valued parameter.
			DataTable dt = new DataTable();
			dt.Columns.Add("SubscriptionId", typeof(Guid));
			dt.Columns.Add("ResourceGroupId", typeof(Guid));
			dt.Columns.Add("WorkflowNames", typeof(string));
			dt.Columns.Add("StartTime", typeof(DateTime));

			// Each requested period becomes one row; an empty list sends an empty table.
			foreach (var item in periods)
			{
				dt.Rows.Add(item.SubscriptionId, item.ResourceGroupId, item.WorkflowNames, item.StartTime);
			}

			var parameters = new DynamicParameters();
			parameters.Add("@workflowRunsStatisticsQueryParamsTable", dt.AsTableValuedParameter("WorkflowRunsStatisticsQueryParamsTableType"));

			using var connection = _context.CreateConnection();

			// Statistics are not cached; every call runs the procedure.
			var result = await connection.QueryAsync<WorkflowRunsStatisticsTableType>("Workflows_SelectStatistics ",
				parameters, commandType: CommandType.StoredProcedure);
			return result.ToList();
		}

		public async Task<List<DbWorkflow>> SelectAllAsync()
		{
			// Shares one cache entry for all workflows, which inserts and updates remove.
			var listResult = await _cache.GetAsync<List<DbWorkflow>>(CacheKeys.WorkflowAll.Item1);

			if (listResult != null)
			{
				return listResult;
			}

			using var connection = _context.CreateConnection();

			var result =
				await MultiMappingQueryAsync("Workflows_SelectAll", new DynamicParameters());

				// Set cache
			await _cache.SetAsync(CacheKeys.WorkflowAll.Item1, result, CacheKeys.WorkflowAll.Item2);

			return result;
		}

		/// <summary>
		/// Maps each result row into workflow, resource group and subscription objects, splitting
		/// columns at ResourceGroupId and then SubscriptionId. Rows for one workflow must be
		/// adjacent: for rows W1, W1, W2 the result is [W1, W2], and W1 keeps the resource group
		/// and subscription from its first row.
		/// </summary>
		private async Task<List<DbWorkflow>> MultiMappingQueryAsyncSplitOn(string storedProcedure, DynamicParameters p)
		{
			DbWorkflow current = null;
			var result = new List<DbWorkflow>();
			using var connection = _context.CreateConnection();

			await connection.QueryAsync<DbWorkflow, DbResourceGroup, DbSubscription, DbWorkflow>(
				storedProcedure, (w, rg, sub) =>
				{
					// A new workflow starts only when the id changes from the previous row; later
					// rows with the same id are ignored.
					if (current == null || current.WorkflowId != w.WorkflowId)
					{
						w.ResourceGroup = rg;
						w.ResourceGroup.Subscription = sub;
						result.Add(w);
						current = w;
					}

					// The mapped values QueryAsync returns are discarded; the method's result is
					// the list built in this closure.
					return current;
				}, param: p, splitOn: "ResourceGroupId,SubscriptionId", commandType: CommandType.StoredProcedure);
			return result;
		}

		/// <summary>
		/// Same folding as the split-on helper but with two objects per row, split at
		/// ResourceGroupId, leaving Subscription unset.
		/// </summary>
		private async Task<List<DbWorkflow>> MultiMappingQueryAsync(string storedProcedure, DynamicParameters p)
		{
			DbWorkflow current = null;
			var result = new List<DbWorkflow>();
			using var connection = _context.CreateConnection();

			await connection.QueryAsync<DbWorkflow, DbResourceGroup, DbWorkflow>(
				storedProcedure, (w, rg) =>
				{
					if (current == null || current.WorkflowId != w.WorkflowId)
					{
						w.ResourceGroup = rg;
						result.Add(w);
						current = w;
					}

					return current;
				}, param: p, splitOn: "ResourceGroupId", commandType: CommandType.StoredProcedure);
			return result;
		}

		/// <summary>
		/// Builds the state parameters shared by insert and update, so both procedures must accept
		/// all of them.
		/// </summary>
		private static DynamicParameters GetDefaultParameters(DbWorkflow item)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@azureChangedTime", item.AzureChangedTime);
			parameters.Add("@state", item.State);
			parameters.Add("@version", item.Version);
			parameters.Add("@accessEndpoint", item.AccessEndpoint);
			parameters.Add("@location", item.Location);
			parameters.Add("@provisioningState", item.ProvisioningState);
			// The enum is sent as its integer value.
			parameters.Add("@internalStatus", (int)item.InternalStatus);

			return parameters;
		}
	}
}
