namespace Gallerel.Libraries.Azure.Managers;

using global::Azure.Data.Tables.Models;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Azure.Data.Tables;
using Helpers;
using Models.LogicApps.Standard.AzureStorageTableEntities;
using Gallerel.Libraries.Azure.Models.LogicApps.Standard;
using Gallerel.Libraries.Common.Generic;

/// <summary>
/// Resource manager Logic Apps standard.
/// </summary>
public class LogicAppsStandardByAzureStorageManager
{
    // connectionString e.g. "DefaultEndpointsProtocol=https;AccountName=mystandardlogicapps;AccountKey=[....];EndpointSuffix=core.windows.net"
    // https://docs.microsoft.com/en-us/azure/logic-apps/performance-testing

    /// <summary>
    /// Example: Will query table: flow + hashed logic app name + flows, then the runs table of each flow.
    /// </summary>
    private void Example()
    {
        string storageAccountKey = string.Empty; //Get it within the Azure Portal.
        string accountName = "standardlogicapps";
        string storageUri = $"https://{accountName}.table.core.windows.net/";

        string logicAppName = "standardLogicApp77";

        // FirstOrDefault yields null when no flows table matches, and GetTableClient then
        // dereferences tableItem.Name, so a missing table fails there rather than here.
        var table = QueryFlowsTable(storageAccountKey, accountName, storageUri, logicAppName).FirstOrDefault();

        var flows = GetTableClient(storageAccountKey, accountName, storageUri, table)
            .Query<WorkflowIdNameMap>()
            .DistinctByProperty(row => row.FlowId)
            .ToList();

        var tableServiceClient = GetTableServiceClient(storageAccountKey, accountName, storageUri);

        foreach (var flow in flows)
        {
            // The filter is passed straight to the table service as an OData expression, so string
            // literals must be quoted and datetime values wrapped as datetime'...'.
            QueryFlowRuns(storageAccountKey, accountName, storageUri, tableServiceClient, flow.FlowId, logicAppName, $"Timestamp {Helpers.LogicAppStandardHelper.ComparisonOperators.GreaterThan} datetime'2022-10-20T09:56:24.0347106Z' {LogicAppStandardHelper.ComparisonOperators.AND} SystemCompletionState {Helpers.LogicAppStandardHelper.ComparisonOperators.Equal} 'Completed'");
        }
    }

    /// <summary>
    /// Queries the runs table for flow runs for the passed logic app and flowId.
    /// </summary>
    /// <param name="storageAccountKey">The storage account key.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="storageUri">The storage URI.</param>
    /// <param name="tableServiceClient">The table service client.</param>
    /// <param name="flowId">The flow identifier.</param>
    /// <param name="logicAppName">The logic app name.</param>
    /// <param name="filter">The filter.</param>
    /// <returns>List, of <see cref="WorkflowRunTableEntity"  /> objects.</returns>
    /// <exception cref="System.Exception">No runs table matches the provided logicApps and flowId.</exception>
    private List<WorkflowRunTableEntity> QueryFlowRuns(string storageAccountKey, string accountName, string storageUri, TableServiceClient tableServiceClient, string flowId, string logicAppName, string? filter)
    {
        // SingleOrDefault throws if two tables match the case-insensitive name, and returns null
        // on none, which the null-coalescing throw turns into the exception below.
        var table = QueryTableWithFuncPredicate(tableServiceClient, RunsTableByFullNamePredicate(logicAppName, flowId)).SingleOrDefault()
            ?? throw new System.Exception("No runs table matches the provided logicApps and flowId.");

        // A null filter makes Query return every row of the runs table; ToList pages through all
        // results before returning.
        return GetTableClient(storageAccountKey, accountName, storageUri, table)
            .Query<WorkflowRunTableEntity>(filter)
            .ToList();
    }

    /// <summary>
    /// Queries the flow table.
    /// </summary>
    /// <param name="storageAccountKey">The storage account key.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="storageUri">The storage URI.</param>
    /// <param name="logicAppName">The logic app name.</param>
    /// <returns>List, of <see cref="TableItem"  /> objects.</returns>
    public List<TableItem> QueryFlowsTable(string storageAccountKey, string accountName, string storageUri, string logicAppName)
    {
        var tableServiceClient = GetTableServiceClient(storageAccountKey, accountName, storageUri);
        return QueryTableWithFuncPredicate(tableServiceClient, FlowsTableByLogicAppNamePredicate(logicAppName));

    }

    /// <summary>
    /// Gets the table service client.
    /// </summary>
    /// <param name="storageAccountKey">The storage account key.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="storageUri">The storage URI.</param>
    /// <returns>TableServiceClient.</returns>
    public static TableServiceClient GetTableServiceClient(string storageAccountKey, string accountName, string storageUri)
    {
        // A new client and credential are built on every call; QueryFlowsTable and GetTableClient
        // each create their own instead of reusing one passed in.
        return new TableServiceClient(new Uri(storageUri), new TableSharedKeyCredential(accountName, storageAccountKey));
    }

    /// <summary>
    /// Gets the table client.
    /// </summary>
    /// <param name="storageAccountKey">The storage account key.</param>
    /// <param name="accountName">Name of the account.</param>
    /// <param name="storageUri">The storage URI.</param>
    /// <param name="tableItem">The table item.</param>
    /// <returns>TableClient.</returns>
    public static TableClient GetTableClient(string storageAccountKey, string accountName, string storageUri, TableItem tableItem)
    {
        return new TableClient(new Uri(storageUri), tableItem.Name,
            new TableSharedKeyCredential(accountName, storageAccountKey));
    }

    /// <summary>
    /// Queries the table with function predicate.
    /// </summary>
    /// <param name="tableServiceClient">The table service client.</param>
    /// <param name="whereCondition">The where condition.</param>
    /// <returns>List, of <see cref="TableItem"  /> objects.</returns>
    public List<TableItem> QueryTableWithFuncPredicate(TableServiceClient tableServiceClient, Func<TableItem, bool> whereCondition)
    {
        // The predicate runs on the client, so every table in the account is listed and paged
        // through before filtering; cost grows with the table count, not the match count.
        return tableServiceClient
            .Query()
            .Where(whereCondition)
            .ToList();
    }

    /// <summary>
    /// Function that converts logicApps name to "flow{hash}flows" and checks if it is equal to TableItem.Name. 
    /// </summary>
    /// <param name="logicAppName">The logic app name.</param>
    /// <returns>Func&lt;TableItem, bool&gt;.</returns>
    public static Func<TableItem, bool> FlowsTableByLogicAppNamePredicate(string logicAppName)
    {
        var SHA256HashLogicAppName = StoragePrefixGenerator.Generate(logicAppName);

        // The name is only found if StoragePrefixGenerator gives the same prefix the hosting
        // runtime used when it created the table.
        var tableNameToQuery = $"flow{SHA256HashLogicAppName}flows";

        // The third argument asks for a case-insensitive comparison, so a differently cased table
        // name still matches.
        return t => Strings.Compare(t.Name, tableNameToQuery, true);
    }

    /// <summary>
    /// Function that converts logicApps name + flowId to "flow{hash}{hash}runs" and checks if it is equal to TableItem.Name. 
    /// </summary>
    /// <param name="logicAppName">The logic app name.</param>
    /// <param name="flowId">The flow identifier.</param>
    /// <returns>Func&lt;TableItem, bool&gt;.</returns>
    public static Func<TableItem, bool> RunsTableByFullNamePredicate(string logicAppName, string flowId)
    {
        var SHA256HashLogicAppName = StoragePrefixGenerator.Generate(logicAppName);

        var hashedFlowId = StoragePrefixGenerator.Generate(flowId);

        // Both prefixes are placed back to back with no separator, so the flows table for the same
        // app shares the leading "flow{prefix}" part and differs only in the rest.
        var tableNameToQuery = $"flow{SHA256HashLogicAppName}{hashedFlowId}runs";

        return t => Strings.Compare(t.Name, tableNameToQuery, true);
    }
}
