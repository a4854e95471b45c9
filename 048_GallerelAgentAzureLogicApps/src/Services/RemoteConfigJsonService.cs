/*
 * The configuration form's schema: one tab of the agent's own settings (the "AgentSettings" keys of
 * Settings.json), built from 088's AutoFields schema types. The subscriptions, with their resource
 * groups and Event Hubs, are edited in the JSON that the configuration route returns beside it.
 */
using Newtonsoft.Json;

using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Core.AutoFields.Attributes;
using Gallerel.Agent.Core.AutoFields.Messages;
using Gallerel.Agent.Core.AutoFields.Schemas;
using Gallerel.Agent.Core.AutoFields.Schemas.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class RemoteConfigJsonService : IRemoteConfigJsonService
{
    public string GetSchema()
    {
        var tab = new SchemaTab("tabSettings", "Settings");
        tab.schema.Add(Input("AgentSettings.Environment", FieldType.text, "Environment", "Name of the environment the agent runs in", true));
        tab.schema.Add(Input("AgentSettings.MonitorAgentConnectionString", FieldType.password, "Agent database", "Connection string of the agent's SQL Server database", true));
        tab.schema.Add(Input("AgentSettings.DaysToKeepWorkflowRuns", FieldType.number, "Days to keep runs", "Days the workflow runs are kept in the agent database", true));
        tab.schema.Add(Input("AgentSettings.DaysToKeepSuccessfulWorkflowRuns", FieldType.number, "Days to keep successful runs", "Days the successful workflow runs are kept", true));
        tab.schema.Add(Input("AgentSettings.Debug", FieldType.checkbox, "Debug", "Log at Debug level", false));

        return JsonConvert.SerializeObject(new { schema = new List<object> { tab } });
    }

    private static ISchema Input(string property, FieldType type, string label, string description, bool required)
        => new SchemaInputAttrMsgs(property, type, label, description,
            required ? new AttributeRequired() : null!, required ? new MessageRequired($"{label} is required") : null!);
}
