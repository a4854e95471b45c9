/*
 * Azure Table Storage row summarising one workflow run: flow and resource group identifiers,
 * tracking and correlation ids, trigger, status, completion state, code and created and changed
 * times. String fields start as empty strings and dates as default DateTime unless assigned.
 */
using System;
using Azure;
using Azure.Data.Tables;

#nullable disable
namespace Gallerel.Libraries.Azure.Models.LogicApps.Standard.AzureStorageTableEntities;

public class WorkflowRunTableEntity : ITableEntity
{
    public string PartitionKey { get; set; } = "";
    public string RowKey { get; set; } = "";
    public DateTimeOffset? Timestamp { get; set; }
    public ETag ETag { get; set; }

    public string ClientTrackingId { get; set; } = "";
    public DateTime ChangedTime { get; set; }
    public string Code { get; set; } = "";
    public DateTime CreatedTime { get; set; }
    public string CorrelationId { get; set; } = "";
    public string FlowId { get; set; } = "";
    public string FlowName { get; set; } = "";
    public string ResourceGroupName { get; set; } = "";
    public string Status { get; set; } = "";
    public string SystemCompletionState { get; set; } = "";
    public string TriggerName { get; set; } = "";
}
