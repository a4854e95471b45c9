/*
 * Builds the form schema an admin uses to edit the list of Cosmos DB monitoring entries under each
 * subscription. One tab container is filled with four tabs: general switches and identity,
 * throughput limits, approved queries, and monitoring scripts. The query and script tabs each hold
 * a repeat whose items use an accordion that is built before that repeat. The tab container is
 * then wrapped in a per-entry accordion, which becomes the item template of the outer CosmosDBs
 * repeat, the only schema returned. Header texts read the same model paths the fields write, so
 * field Names and header expressions must be kept in step.
 */
namespace Gallerel.Agent.Azure.Services;

using Gallerel.Agent.Azure.Settings.CosmosDB;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

using System.Collections.Generic;

public partial class RemoteConfigJsonService
{
    /// <summary>
    /// Schema for editing Azure Cosmos DB monitoring configuration
    /// </summary>
    private static List<ISchema> SettingsCosmosDBConfigurationUI()
    {
        // A single tab container serves every Cosmos DB entry. All four tabs are added to this one
        // instance, and only afterwards is it placed into the per-entry accordion, so every tab
        // must be added before that wrapping step.
        var containerToBeShown = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-cosmosdb-tabs");

        // The General tab holds four checkboxes, followed by Name, Description and
        // ConnectionString. Only Name is required. The other inputs pass an AttributeRequired with
        // Required set to false and an empty MessageRequired, which is how every optional input in
        // this method is declared. The checkbox Name Enabled is also the property that the
        // new-entry default at the end sets to true, so the two must match.
        containerToBeShown.AddSchemaInContainer("tabCosmosDBGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
        [
            new SchemaCheckboxOverrideWithTestId(
                Name: "Enabled",
                Text: "Enabled",
                HelpText: "When checked, this Azure Cosmos DB monitoring configuration will be monitored",
                TestId: "Gallerel.Agent.Azure-cosmosdb-enabled"),
            new SchemaCheckboxOverrideWithTestId(
                Name: "EnableContainerCreation",
                Text: "Allow container creation",
                HelpText: "When checked, users may create new containers in this database from the Create Container action. When unchecked, the create form is hidden and a \"not allowed — ask your administrator\" message is shown instead.",
                TestId: "Gallerel.Agent.Azure-cosmosdb-enablecontainercreation"),
            new SchemaCheckboxOverrideWithTestId(
                Name: "EnableThroughputUpdate",
                Text: "Allow throughput update",
                HelpText: "When checked, users may change the provisioned/autoscale throughput of this database and its containers from the Throughput action. When unchecked, the \"Change throughput\" form is hidden and a \"not allowed — ask your administrator\" message is shown instead.",
                TestId: "Gallerel.Agent.Azure-cosmosdb-enablethroughputupdate"),
            new SchemaCheckboxOverrideWithTestId(
                Name: "EnableContainerDeletion",
                Text: "Allow container deletion",
                HelpText: "When checked, users may delete containers in this database from the Details action (a confirmation is always shown first). When unchecked, the Delete button is hidden. Deleting a container is irreversible and removes all of its data.",
                TestId: "Gallerel.Agent.Azure-cosmosdb-enablecontainerdeletion"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "Name",
                FieldType: FieldType.Text,
                Label: "Name",
                Help: "The user-friendly name of this Azure Cosmos DB monitoring configuration (Application Name)",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Cosmos DB Name is Required" },
                TestId: "Gallerel.Agent.Azure-cosmosdb-name"
                ),
            new SchemaInputAttrMsgsWithTestId(
                "Description",
                FieldType.textarea,
                "Description",
                "User-friendly description for this Azure Cosmos DB monitoring configuration",
                new AttributeRequired() { Required = false },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-description"
                ),
            new SchemaInputAttrMsgsWithTestId(
                Name: "ConnectionString",
                FieldType: FieldType.password,
                Label: "Connection string",
                Help: "Connection string for the Azure Cosmos DB account to use for this monitoring configuration (required)",
                new AttributeRequired() { Required = false },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-connectionstring"
                ),
        ]);

        // Each of the four throughput limits is an optional number. The attribute gives each one
        // only a lower bound, 400 for manual and 1000 for autoscale, with int.MaxValue as the
        // upper bound. For example, a manual minimum of 300 is below Min. The steps of 100 and
        // 1000 appear only in the help texts and are not passed to the attribute. An empty field
        // means no limit, as the help texts state.
        containerToBeShown.AddSchemaInContainer("tabCosmosDBThroughputs", "<i class=\"fas fa-gauge-high\"></i> Throughputs",
        [
            new SchemaInputAttrMsgsWithTestId(
                Name: "ManualMinThroughput",
                FieldType: FieldType.Number,
                Label: "Manual Minimum Throughput (RU/s, optional)",
                Help: "Lowest manual RU/s a user may set. Azure manual throughput starts at 400 and steps by 100 (400, 500, 600, …). Leave empty for no minimum.",
                new AttributeRequiredMaxMin { Required = false, Min = 400, Max = int.MaxValue },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-manualminthroughput"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "ManualMaxThroughput",
                FieldType: FieldType.Number,
                Label: "Manual Maximum Throughput (RU/s, optional)",
                Help: "Highest manual RU/s a user may set — caps cost. Must be at least 400 and a multiple of 100 (400, 500, 600, …). Leave empty for no maximum.",
                new AttributeRequiredMaxMin { Required = false, Min = 400, Max = int.MaxValue },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-manualmaxthroughput"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "AutoscaleMinThroughput",
                FieldType: FieldType.Number,
                Label: "Autoscale Minimum Throughput (RU/s, optional)",
                Help: "Lowest autoscale maximum RU/s a user may set. Azure autoscale starts at 1000 and steps by 1000 (1000, 2000, 3000, …). Leave empty for no minimum.",
                new AttributeRequiredMaxMin { Required = false, Min = 1000, Max = int.MaxValue },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-autoscaleminthroughput"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "AutoscaleMaxThroughput",
                FieldType: FieldType.Number,
                Label: "Autoscale Maximum Throughput (RU/s, optional)",
                Help: "Highest autoscale maximum RU/s a user may set — caps the autoscale peak (and cost). Must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …). Leave empty for no maximum.",
                new AttributeRequiredMaxMin { Required = false, Min = 1000, Max = int.MaxValue },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-autoscalemaxthroughput"),
        ]);

        // This accordion is the item template of the Queries repeat. It is created and filled
        // before the repeat because the repeat takes it as its only child. Every query item is
        // edited through the fields added to it: Visible, DisplayName, ContainerName, Description
        // and a Codemirror editor in SQL mode for the query text.
        var queryContainer = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-cosmosdb-query-accordion");
        // The header reaches the current query through three scope levels. $parent.$parent.$index
        // picks the subscription, $parent.$index the Cosmos DB entry and $index the query,
        // following the nesting Subscriptions, CosmosDBs, Queries. The eye-slash icon is shown
        // only when Visible is false, and the title shows DisplayName. Renaming either field Name
        // below therefore also means editing this string.
        queryContainer.AddSchemaInContainer("accordion-cosmosdb-query",
        "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].Queries[$index].Visible\"><i class=\"far fa-fw fa-eye-slash text-danger\" title=\"Hidden\"></i></span> Query: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].Queries[$index].DisplayName}}",
        [
            new SchemaCheckboxOverrideWithTestId(
                Name: "Visible",
                Text: "Visible",
                HelpText: "When checked, this query is visible in the end-user list of executable queries",
                TestId: "Gallerel.Agent.Azure-cosmosdb-query-visible"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "DisplayName",
                FieldType: FieldType.Text,
                Label: "Display Name",
                Help: "The user-friendly name of this query",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Display Name is required" },
                TestId: "Gallerel.Agent.Azure-cosmosdb-query-displayname"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "ContainerName",
                FieldType: FieldType.Text,
                Label: "Container",
                Help: "The container this query runs against (a Cosmos SQL query executes against a single container).",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Container is required" },
                TestId: "Gallerel.Agent.Azure-cosmosdb-query-container"),
            new SchemaInputAttrMsgsWithTestId(
                "Description",
                FieldType.textarea,
                "Description",
                "User-friendly description for this query",
                new AttributeRequired() { Required = false },
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-query-description"),
            new SchemaCodemirror(
                Name: "Query",
                Label: "Query",
                Help: "The read-only SELECT query to execute, e.g. SELECT TOP 100 * FROM c",
                Mode: "sql"),
        ]);

        // The Queries tab header counts items with Queries.length. It goes one scope level less
        // deep than the accordion header because the tab sits above the query items. The template
        // object is the starting value of each added query: it is visible, has an empty
        // DisplayName, and uses SELECT TOP 100 * FROM c, which returns at most 100 documents.
        // DisplayName and ContainerName are both required but start empty.
        containerToBeShown.AddSchemaInContainer("tabCosmosDBQueries", "<i class=\"far fa-fw fa-book-sparkles\"></i> Queries ({{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].CosmosDBs[$index].Queries.length}})",
        [
            new SchemaRepeatWithTestId(
                Name: "Queries",
                Label: "Cosmos DB Queries",
                Help: "Admin-approved read-only SQL queries a user can run from the Query action. Users cannot type their own queries — only these are executable, which prevents ad-hoc/unsafe queries.",
                [
                    queryContainer,
                ],
                new CosmosDBQuery
                {
                    Visible = true,
                    DisplayName = string.Empty,
                    Query = "SELECT TOP 100 * FROM c"
                },
                TestId: "Gallerel.Agent.Azure-cosmosdb-repeat-queries"),
        ]);

        // This accordion is the item template of the MonitoringScripts repeat and is built first
        // for the same reason as the query accordion. Unlike queries, scripts carry a DatabaseName
        // as well as a ContainerName. They also have an Evaluation select whose options come from
        // CosmosDBScriptEvaluationList through a "key as value" expression. That expression stores
        // the dictionary key and shows its value as the label, so stored Evaluation strings are
        // keys.
        var monitoringScriptContainer = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-cosmosdb-monitoringscript-accordion");
        // The header uses the same three scope levels as the query header, now over
        // MonitoringScripts. The ban icon is shown only when Enabled is false, and the title shows
        // DisplayName. Both names must stay equal to the field Names in this accordion.
        monitoringScriptContainer.AddSchemaInContainer("accordion-cosmosdb-monitoringscript",
        "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].MonitoringScripts[$index].Enabled\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Script: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].MonitoringScripts[$index].DisplayName}}",
        [
            new SchemaCheckboxOverrideWithTestId(
                Name: "Enabled",
                Text: "Enabled",
                HelpText: "When checked, this script is executed on every monitoring cycle and monitored as a resource",
                TestId: "Gallerel.Agent.Azure-cosmosdb-monitoringscript-enabled"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "DisplayName",
                FieldType: FieldType.Text,
                Label: "Display Name",
                Help: "The user-friendly name of this script (Resource Name)",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Display Name is required" },
                TestId: "Gallerel.Agent.Azure-cosmosdb-monitoringscript-displayname"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "DatabaseName",
                FieldType: FieldType.Text,
                Label: "Database",
                Help: "The database that holds the container this script runs against.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Database is required" },
                TestId: "Gallerel.Agent.Azure-cosmosdb-monitoringscript-database"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "ContainerName",
                FieldType: FieldType.Text,
                Label: "Container",
                Help: "The container this script runs against (a Cosmos SQL query executes against a single container).",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Container is required" },
                TestId: "Gallerel.Agent.Azure-cosmosdb-monitoringscript-container"),
            new SchemaCodemirror(
                Name: "Query",
                Label: "Query",
                Help: "The read-only SELECT query to execute on every monitoring cycle. It must return exactly one row: either a single value, e.g. SELECT VALUE COUNT(1) FROM c WHERE c.Status = \"Failed\", or one object with a single numeric field, e.g. SELECT COUNT(1) AS Failures FROM c WHERE c.Status = \"Failed\". No rows, more than one row, more than one numeric field or a failing query puts the resource in Error. An object may include a Message field, which becomes the log text. Cosmos DB SQL is not T-SQL: DECLARE, IF and THROW are not available, so the query only returns the value and the Evaluation below decides the state. The query consumes request units (RU) on every cycle, so keep it cheap.",
                Mode: "sql"),
            new SchemaSelectAttrMsgs(
                Name: "Evaluation",
                Label: "Evaluation",
                Help: "How the returned row decides the state. Thresholds: the returned number is compared against the thresholds below. Health: the returned object states the state itself in a Health field (OK, Warning or Error). Return code: the returned number (the Status field of a returned object) is 0 = OK, less than 0 = Error, greater than 0 = Warning.",
                ItemsFrom: "key as value for (key,value) in $AutoField.values.CosmosDBScriptEvaluationList",
                Attr: new AttributeRequired { Required = true },
                Msg: new MessageRequired { Required = "Evaluation is required" }),
            new SchemaInputAttrMsgsWithTestId(
                Name: "WarningThreshold",
                FieldType: FieldType.Number,
                Label: "Warning Threshold",
                Help: "If the query result is greater than or equal to this number, the resource is in the Warning state. A result lower than this number is OK. If the result is also greater than or equal to the Error Threshold, the resource is in the Error state instead. Must not be greater than the Error Threshold. Leave empty if the script should never raise a Warning. Used only when Evaluation is Thresholds.",
                new AttributeShowOnSelect("Evaluation", "'Thresholds'"),
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-monitoringscript-warningthreshold"),
            new SchemaInputAttrMsgsWithTestId(
                Name: "ErrorThreshold",
                FieldType: FieldType.Number,
                Label: "Error Threshold",
                Help: "If the query result is greater than or equal to this number, the resource is in the Error state. A result lower than this number is a Warning if it is greater than or equal to the Warning Threshold, otherwise OK. Must not be lower than the Warning Threshold. Leave empty if the script should never raise an Error. Used only when Evaluation is Thresholds.",
                new AttributeShowOnSelect("Evaluation", "'Thresholds'"),
                new MessageRequired(),
                TestId: "Gallerel.Agent.Azure-cosmosdb-monitoringscript-errorthreshold"),
        ]);

        // The scripts tab header counts with MonitoringScripts.length, at the same scope depth as
        // the Queries tab. Each new script starts enabled, with Evaluation Thresholds,
        // WarningThreshold 1, ErrorThreshold 3, and a query that returns a document count. Traced
        // through the rules in the help texts, a count of 0 is OK, 1 or 2 is Warning, and 3 or
        // more is Error. The default Evaluation must equal a list key, because the threshold
        // inputs are shown only while Evaluation is Thresholds.
        containerToBeShown.AddSchemaInContainer("tabCosmosDBMonitoringScripts", "<i class=\"far fa-fw fa-heart-pulse\"></i> Monitoring Scripts ({{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].CosmosDBs[$index].MonitoringScripts.length}})",
        [
            new SchemaRepeatWithTestId(
                Name: "MonitoringScripts",
                Label: "Cosmos DB Monitoring Scripts",
                Help: "Read-only SQL queries the agent runs on every monitoring cycle. Each enabled script is monitored as its own resource. The query only returns a number; the thresholds of the script decide the state. A result greater than or equal to the Error Threshold puts the resource in the Error state, a result greater than or equal to the Warning Threshold puts it in the Warning state, and any lower result is OK.",
                [
                    monitoringScriptContainer,
                ],
                new CosmosDBMonitoringScript
                {
                    Enabled = true,
                    DisplayName = string.Empty,
                    Query = "SELECT VALUE COUNT(1) FROM c",
                    Evaluation = "Thresholds",
                    WarningThreshold = 1,
                    ErrorThreshold = 3
                },
                TestId: "Gallerel.Agent.Azure-cosmosdb-repeat-monitoringscripts"),
        ]);

        // This per-entry accordion titles each Cosmos DB by its Name field at two scope levels:
        // $parent.$index for the subscription and $index for the entry. Its only child is the
        // fully built tab container, so every entry gets the same four tabs.
        var repeaterContainer = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-cosmosdb-accordion");
        repeaterContainer.AddSchemaInContainer("accordion-cosmosdb", "<span><i class=\"fas fa-fw fa-globe\" title=\"Cosmos DB\"></i></span> Cosmos DB: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].CosmosDBs[$index].Name}}", [
            containerToBeShown,
        ]);

        // The method returns a one-element list holding the CosmosDBs repeat. Its Name is the
        // collection key that every header path above reads through CosmosDBs[...]. Each added
        // entry starts from a CosmosDBConfiguration with only Enabled set to true here. Its
        // permission checkboxes, throughput limits, queries and scripts are not set in this
        // method.
        return
        [
            new SchemaRepeatWithTestId(
                Name: "CosmosDBs",
                Label: "Cosmos DB configurations",
                Help: "List of Azure Cosmos DB monitoring configurations",
                [
                    repeaterContainer,
                ],
                new CosmosDBConfiguration()
                {
                    Enabled = true,
                },
                TestId: "Gallerel.Agent.Azure-cosmosdb-repeat"
                    ),
        ];
    }
}
