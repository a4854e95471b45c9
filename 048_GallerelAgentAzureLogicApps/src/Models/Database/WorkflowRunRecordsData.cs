/*
 * Pairs a Guid id with a raw byte array of run records.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class WorkflowRunRecordsData
{
    public byte[] WorkflowRunRecords { get; set; }
    public Guid WorkflowRunRecordsId { get; set; }
}
