/*
 * A reduced workflow record holding the id, both names and the resource group name as text.
 */
using System;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbWorkflowLight
{
    public Guid WorkflowId { get; set; }
    public string Name { get; set; }
    public string AzureName { get; set; }
    public string ResourceGroupName { get; set; }
}
