/*
 * Builds the schema tree that an AutoFields-driven form renders for editing the Azure Cosmos DB
 * monitoring configurations of a subscription. A single static method creates one tab container
 * and fills four tabs: general settings, throughput limits, approved queries and monitoring
 * scripts. It then wraps the tabs in an accordion, places that accordion in a repeat and returns
 * the repeat as a one-element list. Each inner repeat holds an accordion built earlier in the
 * method, so every container is populated before it is passed to its parent. Header strings embed
 * AngularJS expressions whose $parent chains depend on exactly this nesting of repeats.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Returns a new list on each call, and nothing is cached or kept in static state, so every
    /// caller gets its own schema objects. The list holds one element, the CosmosDBs repeat. Every
    /// other container built here is reachable only through that repeat.
    /// </summary>
    private static List<ISchema> SettingsCosmosDBConfigurationUI()
    {
        // All four AddSchemaInContainer calls below add to this one container. All four tabs are
        // added before the Cosmos DB accordion near the end of the method wraps it.
        var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-cosmosdb-tabs");
        // Name and ConnectionString are marked required, each with its own message. Description
        // passes Required = false and an empty message object, so it can be left blank. The three
        // Enable checkboxes are set per configuration; each one decides whether container
        // creation, throughput changes or container deletion is offered for that database.
        // ConnectionString uses the password field type rather than Text.
        tabs.AddSchemaInContainer("tabCosmosDBGeneral",
            "<i class=\"far fa-fw fa-gear\"></i> General",
            new List<ISchema>
            {
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", @"When checked, this Azure Cosmos DB monitoring configuration will be monitored",
                                                         "Gallerel.Agent.Azure-cosmosdb-enabled"),
                new SchemaCheckboxOverrideWithTestId("EnableContainerCreation", "Allow container creation",
                                                         @"When checked, users may create new containers in this database from the Create Container action. When unchecked, the create form is hidden and a ""not allowed — ask your administrator"" message is shown instead.",
                                                         "Gallerel.Agent.Azure-cosmosdb-enablecontainercreation"),
                new SchemaCheckboxOverrideWithTestId("EnableThroughputUpdate", "Allow throughput update",
                                                         @"When checked, users may change the provisioned/autoscale throughput of this database and its containers from the Throughput action. When unchecked, the ""Change throughput"" form is hidden and a ""not allowed — ask your administrator"" message is shown instead.",
                                                         "Gallerel.Agent.Azure-cosmosdb-enablethroughputupdate"),
                new SchemaCheckboxOverrideWithTestId("EnableContainerDeletion", "Allow container deletion",
                                                         @"When checked, users may delete containers in this database from the Details action (a confirmation is always shown first). When unchecked, the Delete button is hidden. Deleting a container is irreversible and removes all of its data.",
                                                         "Gallerel.Agent.Azure-cosmosdb-enablecontainerdeletion"),
                new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Name", "The user-friendly name of this Azure Cosmos DB monitoring configuration (Application Name)",
                                                      new AttributeRequired { Required = true }, new MessageRequired
                                                      {
                                                          Required = "Cosmos DB Name is Required"
                                                      }, "Gallerel.Agent.Azure-cosmosdb-name"),
                new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this Azure Cosmos DB monitoring configuration",
                                                      new AttributeRequired { Required = false }, new MessageRequired
                                                      {
                                                      }, "Gallerel.Agent.Azure-cosmosdb-description"),
                new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.password, "Connection string", "Connection string for the Azure Cosmos DB account to use for this monitoring configuration",
                                                      new AttributeRequired { Required = true }, new MessageRequired
                                                      {
                                                          Required = "Connection string is Required"
                                                      }, "Gallerel.Agent.Azure-cosmosdb-connectionstring")
            });
        // All four limits are optional. Their attributes carry only Required, a lower bound and an
        // upper bound: 400 for manual, 1000 for autoscale, and 2147483647 for both, which equals
        // int.MaxValue. The steps of 100 and 1000 appear only in the help text. For example, 350
        // as Manual Minimum is below Min = 400 and fails the range. 1000 passes both the manual
        // bound of 400 and the autoscale bound of 1000.
        tabs.AddSchemaInContainer("tabCosmosDBThroughputs",
            "<i class=\"fas fa-gauge-high\"></i> Throughputs",
            new List<ISchema>
            {
                new SchemaInputAttrMsgsWithTestId("ManualMinThroughput", FieldType.Number, "Manual Minimum Throughput (RU/s, optional)",
                                                  "Lowest manual RU/s a user may set. Azure manual throughput starts at 400 and steps by 100 (400, 500, 600, …). Leave empty for no minimum.",
                                                  new AttributeRequiredMaxMin { Required = false, Min = 400, Max = 2147483647 }, new MessageRequired(),
                                                  "Gallerel.Agent.Azure-cosmosdb-manualminthroughput"),
                new SchemaInputAttrMsgsWithTestId("ManualMaxThroughput", FieldType.Number, "Manual Maximum Throughput (RU/s, optional)",
                                                  "Highest manual RU/s a user may set — caps cost. Must be at least 400 and a multiple of 100 (400, 500, 600, …). Leave empty for no maximum.",
                                                  new AttributeRequiredMaxMin { Required = false, Min = 400, Max = 2147483647 }, new MessageRequired(),
                                                  "Gallerel.Agent.Azure-cosmosdb-manualmaxthroughput"),
                new SchemaInputAttrMsgsWithTestId("AutoscaleMinThroughput", FieldType.Number, "Autoscale Minimum Throughput (RU/s, optional)",
                                                  "Lowest autoscale maximum RU/s a user may set. Azure autoscale starts at 1000 and steps by 1000 (1000, 2000, 3000, …). Leave empty for no minimum.",
                                                  new AttributeRequiredMaxMin { Required = false, Min = 1000, Max = 2147483647 }, new MessageRequired(),
                                                  "Gallerel.Agent.Azure-cosmosdb-autoscaleminthroughput"),
                new SchemaInputAttrMsgsWithTestId("AutoscaleMaxThroughput", FieldType.Number, "Autoscale Maximum Throughput (RU/s, optional)",
                                                  "Highest autoscale maximum RU/s a user may set — caps the autoscale peak (and cost). Must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …). Leave empty for no maximum.",
                                                  new AttributeRequiredMaxMin { Required = false, Min = 1000, Max = 2147483647 }, new MessageRequired(),
                                                  "Gallerel.Agent.Azure-cosmosdb-autoscalemaxthroughput")
            });

        // Built before the Queries tab because it is the only child of that tab's repeat. Each
        // entry in the Queries collection gets its own panel of these fields.
        var queryAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-cosmosdb-query-accordion");
        // The ng-show span shows a crossed-out eye icon only while the query's Visible flag is
        // false. The binding path walks three repeat levels: $parent.$parent.$index is the
        // subscription, $parent.$index the Cosmos DB configuration and $index the query. This
        // matches the nesting Subscriptions, then CosmosDBs, then Queries, so moving this
        // accordion to another depth would make the indexes select the wrong entries. Query is
        // edited in a CodeMirror field in sql mode and has no required attribute, unlike
        // DisplayName and ContainerName.
        queryAccordion.AddSchemaInContainer("accordion-cosmosdb-query",
            "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].Queries[$index].Visible\"><i class=\"far fa-fw fa-eye-slash text-danger\" title=\"Hidden\"></i></span> Query: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].Queries[$index].DisplayName}}",
            [
                new SchemaCheckboxOverrideWithTestId("Visible", "Visible", @"When checked, this query is visible in the end-user list of executable queries",
                                                         "Gallerel.Agent.Azure-cosmosdb-query-visible"),
                new SchemaInputAttrMsgsWithTestId("DisplayName", FieldType.Text, "Display Name", "The user-friendly name of this query",
                                                  new AttributeRequired { Required = true }, new MessageRequired
                                                  {
                                                      Required = "Display Name is required"
                                                  }, "Gallerel.Agent.Azure-cosmosdb-query-displayname"),
                new SchemaInputAttrMsgsWithTestId("ContainerName", FieldType.Text, "Container",
                                                  "The container this query runs against (a Cosmos SQL query executes against a single container).", new AttributeRequired
                                                  {
                                                      Required = true
                                                  }, new MessageRequired
                                                  {
                                                      Required = "Container is required"
                                                  }, "Gallerel.Agent.Azure-cosmosdb-query-container"),
                new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this query",
                                                  new AttributeRequired { Required = false }, new MessageRequired
                                                  {
                                                  }, "Gallerel.Agent.Azure-cosmosdb-query-description"),
                new SchemaCodemirror("Query", "Query", "The read-only SELECT query to execute, e.g. SELECT TOP 100 * FROM c", "sql")
            ]);
        // This header sits one repeat level shallower than the query accordion. Here
        // $parent.$index is the subscription and $index is the Cosmos DB configuration, and
        // .length puts the query count in the tab title, e.g. "Queries (3)". The prototype object
        // sets Visible = true, an empty DisplayName and a SELECT TOP 100 query. A newly added
        // entry therefore starts visible with a non-empty query, and the required DisplayName rule
        // asks for a name.
        tabs.AddSchemaInContainer("tabCosmosDBQueries",
            "<i class=\"far fa-fw fa-book-sparkles\"></i> Queries ({{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].CosmosDBs[$index].Queries.length}})",
            [
                new SchemaRepeatWithTestId("Queries",
                    "Cosmos DB Queries",
                    "Admin-approved read-only SQL queries a user can run from the Query action. Users cannot type their own queries — only these are executable, which prevents ad-hoc/unsafe queries.",
                    new List<ISchema>
                    {
                        queryAccordion
                    }, new Settings.CosmosDB.CosmosDBQuery { Visible = true, DisplayName = string.Empty, Query = "SELECT TOP 100 * FROM c" },
                    "Gallerel.Agent.Azure-cosmosdb-repeat-queries")
            ]);

        // Constructed ahead of the Monitoring Scripts tab for the same reason as the query
        // accordion: it is the only child of that tab's repeat.
        var monitoringScriptAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-cosmosdb-monitoringscript-accordion");
        // The ng-show span displays a ban icon while Enabled is false, using the same three-level
        // index chain as the query header. Unlike queries, scripts also require DatabaseName next
        // to ContainerName. The Evaluation select reads its options from
        // $AutoField.values.CosmosDBScriptEvaluationList with the AngularJS form "key as value for
        // (key,value)", so each option stores its key and displays its value. Both threshold
        // inputs use AttributeShowOnSelect on Evaluation with "'Thresholds'". The inner quotes
        // make that a string literal in the expression, so the thresholds show only when that
        // option is chosen.
        monitoringScriptAccordion.AddSchemaInContainer("accordion-cosmosdb-monitoringscript",
            "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].MonitoringScripts[$index].Enabled\"><i class=\"fas fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Script: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].CosmosDBs[$parent.$index].MonitoringScripts[$index].DisplayName}}",
            [
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", @"When checked, this script is executed on every monitoring cycle and monitored as a resource",
                                                         "Gallerel.Agent.Azure-cosmosdb-monitoringscript-enabled"),
                new SchemaInputAttrMsgsWithTestId("DisplayName", FieldType.Text, "Display Name", "The user-friendly name of this script (Resource Name)",
                                                  new AttributeRequired { Required = true }, new MessageRequired
                                                  {
                                                      Required = "Display Name is required"
                                                  }, "Gallerel.Agent.Azure-cosmosdb-monitoringscript-displayname"),
                new SchemaInputAttrMsgsWithTestId("DatabaseName", FieldType.Text, "Database",
                                                  "The database that holds the container this script runs against.", new AttributeRequired
                                                  {
                                                      Required = true
                                                  }, new MessageRequired
                                                  {
                                                      Required = "Database is required"
                                                  }, "Gallerel.Agent.Azure-cosmosdb-monitoringscript-database"),
                new SchemaInputAttrMsgsWithTestId("ContainerName", FieldType.Text, "Container",
                                                  "The container this script runs against (a Cosmos SQL query executes against a single container).", new AttributeRequired
                                                  {
                                                      Required = true
                                                  }, new MessageRequired
                                                  {
                                                      Required = "Container is required"
                                                  }, "Gallerel.Agent.Azure-cosmosdb-monitoringscript-container"),
                new SchemaCodemirror("Query", "Query",
                                     "The read-only SELECT query to execute on every monitoring cycle. It must return exactly one row: either a single value, e.g. SELECT VALUE COUNT(1) FROM c WHERE c.Status = \"Failed\", or one object with a single numeric field, e.g. SELECT COUNT(1) AS Failures FROM c WHERE c.Status = \"Failed\". No rows, more than one row, more than one numeric field or a failing query puts the resource in Error. An object may include a Message field, which becomes the log text. Cosmos DB SQL is not T-SQL: DECLARE, IF and THROW are not available, so the query only returns the value and the Evaluation below decides the state. The query consumes request units (RU) on every cycle, so keep it cheap.",
                                     "sql"),
                new SchemaSelect("Evaluation", "Evaluation",
                                 "How the returned row decides the state. Thresholds: the returned number is compared against the thresholds below. Health: the returned object states the state itself in a Health field (OK, Warning or Error). Return code: the returned number (the Status field of a returned object) is 0 = OK, less than 0 = Error, greater than 0 = Warning.",
                                 "key as value for (key,value) in $AutoField.values.CosmosDBScriptEvaluationList"),
                new SchemaInputAttrMsgsWithTestId("WarningThreshold", FieldType.Number, "Warning Threshold",
                                                  "If the query result is greater than or equal to this number, the resource is in the Warning state. A result lower than this number is OK. If the result is also greater than or equal to the Error Threshold, the resource is in the Error state instead. Must not be greater than the Error Threshold. Leave empty if the script should never raise a Warning. Used only when Evaluation is Thresholds.",
                                                  new AttributeShowOnSelect("Evaluation", "'Thresholds'"), new MessageRequired(),
                                                  "Gallerel.Agent.Azure-cosmosdb-monitoringscript-warningthreshold"),
                new SchemaInputAttrMsgsWithTestId("ErrorThreshold", FieldType.Number, "Error Threshold",
                                                  "If the query result is greater than or equal to this number, the resource is in the Error state. A result lower than this number is a Warning if it is greater than or equal to the Warning Threshold, otherwise OK. Must not be lower than the Warning Threshold. Leave empty if the script should never raise an Error. Used only when Evaluation is Thresholds.",
                                                  new AttributeShowOnSelect("Evaluation", "'Thresholds'"), new MessageRequired(),
                                                  "Gallerel.Agent.Azure-cosmosdb-monitoringscript-errorthreshold")
            ]);
        // The tab title uses the same two-level index chain as the Queries tab and shows the
        // script count through .length. The prototype gives a new script Enabled = true, a count
        // query, WarningThreshold 1 and ErrorThreshold 3. By the threshold rule the help text
        // describes, a count of 0 is below 1 and is OK. A count of 2 is at least 1 but below 3, so
        // it is Warning, and 3 or more is Error. Because Enabled starts true, a new script counts
        // as enabled by default, and its empty DisplayName is caught by the required rule.
        tabs.AddSchemaInContainer("tabCosmosDBMonitoringScripts",
            "<i class=\"far fa-fw fa-heart-pulse\"></i> Monitoring Scripts ({{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].CosmosDBs[$index].MonitoringScripts.length}})",
            [
                new SchemaRepeatWithTestId("MonitoringScripts",
                    "Cosmos DB Monitoring Scripts",
                    "Read-only SQL queries the agent runs on every monitoring cycle. Each enabled script is monitored as its own resource. The query only returns a number; the thresholds of the script decide the state. A result greater than or equal to the Error Threshold puts the resource in the Error state, a result greater than or equal to the Warning Threshold puts it in the Warning state, and any lower result is OK.",
                    new List<ISchema>
                    {
                        monitoringScriptAccordion
                    }, new Settings.CosmosDB.CosmosDBMonitoringScript
                    {
                        Enabled = true,
                        DisplayName = string.Empty,
                        Query = "SELECT VALUE COUNT(1) FROM c",
                        WarningThreshold = 1,
                        ErrorThreshold = 3
                    }, "Gallerel.Agent.Azure-cosmosdb-repeat-monitoringscripts")
            ]);

        // Wraps the filled tabs so that each Cosmos DB configuration in the outer repeat gets one
        // panel holding all four tabs.
        var cosmosDBAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-cosmosdb-accordion");
        // The header uses $parent.$index for the subscription and $index for the configuration,
        // one level shallower than the headers inside the tabs. It shows the Name entered on the
        // General tab, so a configuration with no name yet shows only the label text.
        cosmosDBAccordion.AddSchemaInContainer("accordion-cosmosdb",
            "<span><i class=\"fas fa-fw fa-globe\" title=\"Cosmos DB\"></i></span> Cosmos DB: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].CosmosDBs[$index].Name}}",
            [
                tabs
            ]);

        // The outer repeat binds to the CosmosDBs collection with the accordion as its only child.
        // Its prototype sets only Enabled = true, so a newly added configuration starts enabled.
        // Its other properties are not set here, including Name and ConnectionString, which the
        // General tab marks as required.
        List<ISchema> ret =
        [
            new SchemaRepeatWithTestId("CosmosDBs",
                "Cosmos DB configurations",
                "List of Azure Cosmos DB monitoring configurations",
                new List<ISchema> { cosmosDBAccordion },
                new Settings.CosmosDB.CosmosDBConfiguration
                {
                    Enabled = true
                }, "Gallerel.Agent.Azure-cosmosdb-repeat")
        ];

        // The caller receives only this one-element list; the tabs, the three accordions and the
        // two inner repeats hang beneath its single repeat.
        return ret;
    }
}
