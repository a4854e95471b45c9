/*
 * Azure Table Storage entity pairing a workflow's FlowId with its FlowName, plus the key,
 * timestamp and ETag members the Azure.Data.Tables client uses.
 */
using System;
using Azure;
using Azure.Data.Tables;

#nullable disable
namespace Gallerel.Libraries.Azure.Models.LogicApps.Standard.AzureStorageTableEntities;

public class WorkflowIdNameMap : ITableEntity
{
    public string PartitionKey { get; set; } = "";
    public string RowKey { get; set; } = "";
    public DateTimeOffset? Timestamp { get; set; }
    public ETag ETag { get; set; }

    public string FlowId { get; set; } = "";
    public string FlowName { get; set; } = "";
}
