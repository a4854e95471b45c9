/*
 * Flat database record for one workflow runtime log entry. The constructor copies fields from a
 * WorkflowRuntimeLog and its nested Properties, Resource, Correlation and optional Error objects
 * into flat properties, which ResourceLogsTableType then writes column by column into a batch
 * insert table.
 */
using System;
using Gallerel.Agent.AzureLogicApps.DAL.Base;
using Gallerel.Agent.AzureLogicApps.Models.Database.Base;
using Gallerel.Libraries.Azure.Models.LogicApps.ResourceLogs;

namespace Gallerel.Agent.AzureLogicApps.Models.Database
{
    public class DbResourceLog : DbCreatedChangedItem
    {
        /// <summary>
        /// Creates an instance with every property at its default, for callers that set properties
        /// one by one.
        /// </summary>
        public DbResourceLog() { }

        /// <summary>
        /// Properties, Properties.Resource and Properties.Correlation are dereferenced without null
        /// checks, so each must be present. ResourceLogId is not assigned and stays Guid.Empty.
        /// </summary>
        public DbResourceLog(WorkflowRuntimeLog record)
        {
            WorkflowId = record.WorkflowId;
            ResourceId = record.ResourceId;
            Category = record.Category;
            Level = record.Level;
            OperationName = record.OperationName;
            StartTime = record.Properties.StartTime;
            EndTime = record.Properties.EndTime;
            Status = record.Properties.Status;
            Code = record.Properties.Code;
            // Guid.Parse throws when the subscription id string is null or not a valid GUID, which
            // aborts construction of the record.
            SubscriptionId = Guid.Parse(record.Properties.Resource.SubscriptionId);
            ResourceGroupName = record.Properties.Resource.ResourceGroupName;
            WorkflowName = record.Properties.Resource.WorkflowName;
            RunId = record.Properties.Resource.RunId;
            OriginRunId = record.Properties.Resource.OriginRunId;
            Location = record.Properties.Resource.Location;
            TriggerName = record.Properties.Resource.TriggerName;
            ClientTrackingId = record.Properties.Correlation.ClientTrackingId;

            // Error is optional; when it is null, ErrorCode and ErrorMessage remain null.
            if (record.Properties.Error != null)
            {
                ErrorCode = record.Properties.Error.Code;
                ErrorMessage = record.Properties.Error.Message;
            }
        }

        public Guid ResourceLogId { get; set; }
        public string WorkflowId { get; set; }
        public string ResourceId { get; set; }
        public string Category { get; set; }
        public string Level { get; set; }
        public string OperationName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public string Status { get; set; }
        public string Code { get; set; }
        public Guid SubscriptionId { get; set; }
        public string ResourceGroupName { get; set; }
        public string WorkflowName { get; set; }
        public string RunId { get; set; }
        public string OriginRunId { get; set; }
        public string Location { get; set; }
        public string TriggerName { get; set; }
        public string ClientTrackingId { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }
}
