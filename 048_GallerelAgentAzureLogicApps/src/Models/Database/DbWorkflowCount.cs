/*
 * Pairs a workflow id with a count, which GetRunStatusCode reads as failed runs.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbWorkflowCount
{
    public Guid WorkflowId { get; set; }
    public int Count { get; set; }
}
