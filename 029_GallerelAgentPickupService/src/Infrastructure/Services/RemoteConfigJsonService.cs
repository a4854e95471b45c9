/*
 * Builds the JSON form description for the pickup service's remote configuration and serializes it
 * with Newtonsoft.Json. GetSchema creates an AutoFieldsContainer that pairs a culture lookup list
 * (StaticValues) with one root tab control. That control gets one tab per source kind, each
 * holding a repeat, plus a final Settings tab. Each repeat's item layout comes from
 * BuildSourceTabs through the Repeat* wrappers. BuildSourceTabs nests Basic, Log API and Replace
 * Rules sub-tabs, and GetBasicFields hands the source-specific fields to RemoteConfigBuilders.
 * Nothing is kept between calls apart from the test-id prefix constant, so every call builds fresh
 * objects.
 */
using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.AutoFields.Schemas;
using Gallerel.Agent.Core.AutoFields.Schemas.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;
using Gallerel.Agent.Core.Helpers;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Core.Models.SourceConfigs;
using Gallerel.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using Gallerel.Agent.Core.AutoFields;
using Gallerel.Agent.Core.AutoFields.Attributes;
using Gallerel.Agent.Core.AutoFields.Enums;
using Gallerel.Agent.Core.AutoFields.Messages;

namespace Gallerel.Agent.PickupService.Infrastructure.Services;

/// <summary>
/// Holds no instance fields, so one instance can serve any number of GetSchema calls, and each call
/// returns a newly built JSON string.
/// </summary>
public class RemoteConfigJsonService : Gallerel.Agent.Core.Abstractions.IRemoteConfigJsonService
{
    /// <summary>
    /// Prepended to every test id built here and also passed to RemoteConfigBuilders, so all ids
    /// share one prefix, e.g. "ps-tabs-root".
    /// </summary>
    private const string TestIdPrefix = "ps-";

    /// <summary>
    /// Provides the container's values object. After serialization, its CultureInfoList gives the
    /// form a lookup of culture name to display label.
    /// </summary>
    private class StaticValues : Gallerel.Agent.Core.AutoFields.Schemas.Interfaces.IValues
    {
        public Dictionary<string, string> CultureInfoList { get; }
        public StaticValues()
        {
            // SpecificCultures leaves out neutral cultures and the invariant culture. The set that
            // comes back depends on the culture data available on the machine running the service,
            // so the list can differ between hosts.
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

            // Sort the cultures by native name
            Array.Sort(cultures, (a, b) => StringComparer.InvariantCulture.Compare(a.NativeName, b.NativeName));

            CultureInfoList = [];
            // The key is the culture name and the value combines native name and name, e.g.
            // "en-US" maps to "English (United States) (en-US)". Indexer assignment means a
            // repeated name would overwrite its earlier entry instead of throwing.
            foreach (var culture in cultures)
            {
                // Add each culture to the dictionary with its native name and name
                CultureInfoList[culture.Name] = $"{culture.NativeName} ({culture.Name})";
            }
        }
    }

    /// <summary>
    /// Assembles the tabs in a fixed order (source kinds first, Settings last), wraps them in the
    /// container and returns the serialized JSON. Each source tab's repeat key is the same string
    /// its Repeat* wrapper passes to BuildSourceTabs as nameof(PickupOptions.X). The bindings built
    /// there read $AutoField.this.X[$index], so the key and the PickupOptions property name must
    /// stay equal.
    /// </summary>
    public string GetSchema()
    {
        // Only these two members are set here. Everything in the schema hangs off the single root
        // tab control added at the end.
        var autoFieldsContainer = new AutoFieldsContainer
        {
            values = new StaticValues(),
            schema = []
        };

        // Root of the whole form, with test id "ps-tabs-root".
        var mainTabControl = new SchemaContainersWithTestId(ContainerType.TabControl, $"{TestIdPrefix}tabs-root");

        // The Anypoint configuration object fills every listed property with sample values, while
        // the other source tabs set only Enabled and SourceConfigId. Guid.NewGuid runs on every
        // call, so the SourceConfigId in the output differs each time GetSchema runs.
        mainTabControl.AddSchemaInContainer("tabAnypointMQs", "<i class=\"fas fa-cloud-upload\"></i> Anypoint MQs", [
            new SchemaRepeatWithTestId("AnypointMQs", "Anypoint MQs",
                "Configure one or more Anypoint MQ connections", RepeatAnypointMq(),
                new AnypointMqSourceConfiguration
                {
                    Enabled = true,
                    ActiveConsumers = 4,
                    ClientId = "0000",
                    ClientSecret = "*******",
                    ConfigurationDatabaseConnectionString = "",
                    DeadLetterQueue = "dlq",
                    IsEuPanel = false,
                    Username = "admin",
                    Password = "test",
                    Queue = "test",
                    LogAPI = new LogApi(),
                    ReplaceRules = [],
                    EnvironmentId = "",
                    OrganizationId = "",
                    Environment = "",
                    RegionId = "",
                    SourceConfigId = Guid.NewGuid(),
                    UseConfigurationDatabase = false,
                    UseConnectedApp = false
                },
                $"{TestIdPrefix}repeat-anypointmqs")
        ]);

        // Same pattern as every source tab: repeat key, label, description, item schema from the
        // matching Repeat* wrapper, a configuration object with Enabled true and a fresh Guid, and
        // a "ps-repeat-..." test id.
        mainTabControl.AddSchemaInContainer("tabActiveMQs", "<i class=\"fas fa-rocket\"></i> Active MQs", [
            new SchemaRepeatWithTestId("ActiveMQs", "Active MQs", "Configure one or more Active MQ connections", RepeatActiveMq(),
                new ActiveMqSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-activemqs")
        ]);

        mainTabControl.AddSchemaInContainer("tabAMQPs", "<i class=\"fas fa-paper-plane\"></i> AMQPs", [
            new SchemaRepeatWithTestId("AMQPs", "AMQPs", "Configure one or more AMQP connections", RepeatAmqp(),
                new AMQPSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-amqps")
        ]);

        mainTabControl.AddSchemaInContainer("tabBlobContainers", "<i class=\"fas fa-boxes\"></i> Blob Containers", [
            new SchemaRepeatWithTestId("BlobContainers", "Blob Containers", "Configure one or more Blob Container pickups", RepeatBlob(),
                new AzureBlobStorageSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-blobcontainers")
        ]);

        mainTabControl.AddSchemaInContainer("tabEventHubs", "<i class=\"fas fa-broadcast-tower\"></i> Event Hubs", [
            new SchemaRepeatWithTestId("EventHubs", "Event Hubs", "Configure one or more Event Hub pickups", RepeatEventHub(),
                new AzureEventHubSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-eventhubs")
        ]);

        // Besides Enabled and the Guid, only the folder configuration presets a value, a "*.json"
        // Filter.
        mainTabControl.AddSchemaInContainer("tabFolders", "<i class=\"fas fa-folder\"></i> Folders", [
            new SchemaRepeatWithTestId("Folders", "Folders", "Configure one or more filesystem folder pickups", RepeatFolder(),
                new FileSourceConfig
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid(),
                    Filter = "*.json"
                },
                $"{TestIdPrefix}repeat-folders")
        ]);

        mainTabControl.AddSchemaInContainer("tabPostgreSQLs", "<i class=\"fas fa-database\"></i> PostgreSQLs", [
            new SchemaRepeatWithTestId("PostgreSQLs", "PostgreSQLs", "Configure one or more PostgreSQL pickups", RepeatPostgre(),
                new PostgreSQLSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-postgresqls")
        ]);

        mainTabControl.AddSchemaInContainer("tabServiceBusQueues", "<i class=\"fas fa-bus\"></i> Service Bus Queues", [
            new SchemaRepeatWithTestId("ServiceBusQueues", "Service Bus Queues", "Configure one or more Service Bus Queue pickups", RepeatServiceBus(),
                new ServiceBusQueueSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-servicebusqueues")
        ]);

        mainTabControl.AddSchemaInContainer("tabSqlServers", "<i class=\"fas fa-server\"></i> SQL Servers", [
            new SchemaRepeatWithTestId("SqlServers", "SQL Servers", "Configure one or more SQL Server pickups", RepeatSqlServer(),
                new SqlServerSourceConfiguration
                {
                    Enabled = true,
                    SourceConfigId = Guid.NewGuid()
                },
                $"{TestIdPrefix}repeat-sqlservers")
        ]);

        // Settings is not a repeat. Its fields come straight from GetGlobalSettings and appear
        // once, not per source entry.
        mainTabControl.AddSchemaInContainer("tabSettings", "<i class=\"fas fa-sliders-h\"></i> Settings", GetGlobalSettings());

        // Only the root tab control is added to schema, and every other element sits nested inside
        // it.
        autoFieldsContainer.schema.Add(mainTabControl);

        // Serialized with Newtonsoft's default settings, so member names appear as declared on the
        // container and schema types.
        return JsonConvert.SerializeObject(autoFieldsContainer);
    }

    /// <summary>
    /// Global fields appear once in the Settings tab. Max Batch Size is required and limited to the
    /// range 1 to 1,000,000. Debug and MaxBatchSize take their keys from nameof(PickupOptions...),
    /// while the Environment key is a plain literal.
    /// </summary>
    private List<ISchema> GetGlobalSettings()
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId(
                "Environment",
                FieldType.Text,
                "Environment",
                "The name of the environment (e.g. Test, Prod)",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Environment is required" },
                $"{TestIdPrefix}input-environment"),

            new SchemaCheckboxOverrideWithTestId(
                nameof(PickupOptions.Debug),
                "Debug",
                "When checked, write detailed debug output to the local log",
                $"{TestIdPrefix}checkbox-debug"),

            new SchemaInputAttrMsgsWithTestId(
                nameof(PickupOptions.MaxBatchSize),
                FieldType.Number,
                "Max Batch Size",
                "Maximum number of events per batch",
                new AttributeRequiredMaxMin { Min = 1, Max = 1_000_000, Required = true },
                new MessageRequired { Required = "MaxBatchSize is required" },
                $"{TestIdPrefix}input-maxbatchsize"),
        ];
    }

    /// <summary>
    /// The passed string selects the branch in GetBasicFields' switch and also forms the test ids
    /// and binding expressions in BuildSourceTabs.
    /// </summary>
    private List<ISchema> RepeatAnypointMq() => BuildSourceTabs(nameof(PickupOptions.AnypointMQs));

    private List<ISchema> RepeatActiveMq() => BuildSourceTabs(nameof(PickupOptions.ActiveMQs));

    private List<ISchema> RepeatAmqp() => BuildSourceTabs(nameof(PickupOptions.AMQPs));

    private List<ISchema> RepeatBlob() => BuildSourceTabs(nameof(PickupOptions.BlobContainers));

    private List<ISchema> RepeatEventHub() => BuildSourceTabs(nameof(PickupOptions.EventHubs));

    private List<ISchema> RepeatFolder() => BuildSourceTabs(nameof(PickupOptions.Folders));

    private List<ISchema> RepeatPostgre() => BuildSourceTabs(nameof(PickupOptions.PostgreSQLs));

    private List<ISchema> RepeatServiceBus() => BuildSourceTabs(nameof(PickupOptions.ServiceBusQueues));

    private List<ISchema> RepeatSqlServer() => BuildSourceTabs(nameof(PickupOptions.SqlServers));

    /// <summary>
    /// Lower-cases prop for test ids, e.g. "SqlServers" gives "ps-accordion-sqlservers" and
    /// "ps-tabs-inner-sqlservers". The returned list wraps one accordion whose single section holds
    /// the inner tab control for one source entry.
    /// </summary>
    private List<ISchema> BuildSourceTabs(string prop)
    {
        // Helper to turn “RepeatXYZ” into a container (accordion) per item, 
        // but with sub-tabs: Basic / Log API / Replace Rules
        var sources = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}accordion-{prop.ToLower()}");

        // This is a verbatim interpolated string, so a doubled quote yields one quote and "{{{{"
        // yields a literal "{{". For prop "Folders" the title renders a ban icon only while
        // Folders[$index].Enabled is false, followed by "Configuration:
        // {{$AutoField.this.Folders[$index].SourceConfigId }}" for the form to evaluate.
        var title =
            $@"<span ng-show=""!$AutoField.this.{prop}[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> <i class=""fas fa-cube""></i> Configuration: {{{{$AutoField.this.{prop}[$index].SourceConfigId }}}}";

        // “Sub‐tabs” for a single source
        var innerTabs = new SchemaContainersWithTestId(ContainerType.TabControl, $"{TestIdPrefix}tabs-inner-{prop.ToLower()}");

        // The sub-tab order here, Basic, then Log API, then Replace Rules, is the order the
        // sub-tabs are added to the inner tab control.
        innerTabs.AddSchemaInContainer("basic", "<i class=\"fas fa-cog\"></i> Basic", GetBasicFields(prop));
        // The Log API fields bind to dotted "LogAPI.*" paths. Client ID, Client Secret, Scope and
        // IDP Token Endpoint are tied to the LogAPI.LogApiIsProtected checkbox through
        // AttributeShowRequiredOnCheckbox. Their test ids carry no source name, so every source
        // kind produces the same Log API ids.
        innerTabs.AddSchemaInContainer("logApi", "<i class=\"fas fa-file-upload\"></i> Log API", GetLogApiSchema());
        // The tab title embeds a live count via ReplaceRules.length. The quadruple braces again
        // emit "{{" so the count is evaluated by the form rather than by C#. The nested repeat's
        // test id includes the source, e.g. "ps-repeat-folders-replacerules".
        innerTabs.AddSchemaInContainer(
            "replaceRules",
            $"<i class=\"fas fa-exchange-alt\"></i> Replace Rules ({{{{$AutoField.this.{prop}[$index].ReplaceRules.length }}}})",
            [
                new SchemaRepeatWithTestId(
                    "ReplaceRules",
                    "Replace Rules",
                    "Add one or more replace‐rule configurations",
                    RepeatReplaceRules(),
                    new ReplaceRule(),
                    $"{TestIdPrefix}repeat-{prop.ToLower()}-replacerules")
            ]);

        // One accordion section per repeated item, titled with the bound enable state and
        // SourceConfigId built above.
        sources.AddSchemaInContainer(
            "instance",
            title,
            [
                innerTabs
            ]
        );

        // Returned as a one-element list because SchemaRepeatWithTestId takes its item schema as a
        // List<ISchema>.
        return
        [
            sources
        ];
    }

    /// <summary>
    /// Fields are added in a set order: four shared fields, then source-specific fields, then
    /// SourceConfigId last. The Protected checkbox here binds to the same LogAPI.LogApiIsProtected
    /// path as the one in the Log API tab, so both edit one value. The connection-string field is
    /// tied to the UseConfigurationDatabase checkbox through AttributeShowRequiredOnCheckbox.
    /// </summary>
    private List<ISchema> GetBasicFields(string prop)
    {
        var fields = new List<ISchema>
        {
            new SchemaCheckboxOverrideWithTestId(
                "Enabled", "Enabled",
                $"When checked, this {prop} source configuration is active",
                $"{TestIdPrefix}checkbox-{prop.ToLower()}-enabled"),

            new SchemaCheckboxOverrideWithTestId(
                "LogAPI.LogApiIsProtected", "Protected",
                "When checked, show credential fields in Log API since Client_Credential_Grant is used to authenticated when call the LogApi",
                $"{TestIdPrefix}checkbox-{prop.ToLower()}-protected"),

            new SchemaInputAttrMsgsWithTestId(
                "UseConfigurationDatabase", FieldType.Checkbox,
                "Use Configuration DB", "When checked, log events are written directly to the LogDatabase without going through the Log API",
                new AttributeRequired { Required = false }, new MessageRequired(),
                $"{TestIdPrefix}input-{prop.ToLower()}-useconfigdb"),

            new SchemaInputAttrMsgsWithTestId(
                "ConfigurationDatabaseConnectionString", FieldType.Text,
                "Config DB Connection String", "Connection string to config DB",
                new AttributeShowRequiredOnCheckbox("UseConfigurationDatabase", false),
                new MessageRequired { Required = "ConfigurationDatabaseConnectionString is required" },
                $"{TestIdPrefix}input-{prop.ToLower()}-configdb"),
        };

        // There is no default branch, so a prop that matches no case adds no source-specific
        // fields and yields only the shared fields plus SourceConfigId. Each branch creates its
        // own RemoteConfigBuilders and passes it the prefix so its ids match the rest.
        switch (prop)
        {
            case nameof(PickupOptions.AnypointMQs):
                fields.AddRange(new RemoteConfigBuilders().BuildAnypointFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.ActiveMQs):
                fields.AddRange(new RemoteConfigBuilders().BuildActiveMqFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.AMQPs):
                fields.AddRange(new RemoteConfigBuilders().BuildAmqpFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.BlobContainers):
                fields.AddRange(new RemoteConfigBuilders().BuildBlobFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.EventHubs):
                fields.AddRange(new RemoteConfigBuilders().BuildEventHubFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.Folders):
                fields.AddRange(new RemoteConfigBuilders().BuildFolderFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.PostgreSQLs):
                fields.AddRange(new RemoteConfigBuilders().BuildPostgreFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.ServiceBusQueues):
                fields.AddRange(new RemoteConfigBuilders().BuildServiceBusFields(TestIdPrefix));
                break;
            case nameof(PickupOptions.SqlServers):
                fields.AddRange(new RemoteConfigBuilders().BuildSqlServerFields(TestIdPrefix));
                break;
        }

        // Added after the switch so the identifier field always ends the Basic tab, whatever the
        // source kind.
        fields.Add(
            new SchemaInputAttrMsgsWithTestId(
                "SourceConfigId", FieldType.Text,
                "Source Config ID", "Unique Identifier per configuration",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "SourceConfigId is required" },
                $"{TestIdPrefix}input-{prop.ToLower()}-sourceconfigid"));

        return fields;
    }

    // New helper: LogAPI fields
    private List<ISchema> GetLogApiSchema() => new()
    {
        new SchemaInputAttrMsgsWithTestId(
            "LogAPI.LogApiBaseUrl", FieldType.Text,"Log API Base URL", "Base URL for your Log API",
            new AttributeRequired { Required = true }, new MessageRequired { Required = "LogApiBaseUrl is required" },
            $"{TestIdPrefix}input-logapi-baseurl"),
        new SchemaCheckboxOverrideWithTestId("LogAPI.LogApiIsProtected", "Protected",
            "When checked, Client_Credential_Grant is used to authenticated when call the LogApi", $"{TestIdPrefix}checkbox-logapi-protected"),
        new SchemaInputAttrMsgsWithTestId(
            "LogAPI.ClientId", FieldType.Text,"Client ID", "OAuth client ID",
            new AttributeShowRequiredOnCheckbox("LogAPI.LogApiIsProtected", false), new MessageRequired { Required = "ClientId is required" },
            $"{TestIdPrefix}input-logapi-clientid"),
        new SchemaInputAttrMsgsWithTestId(
            "LogAPI.ClientSecret", FieldType.Password,"Client Secret", "OAuth client secret",
            new AttributeShowRequiredOnCheckbox("LogAPI.LogApiIsProtected", false), new MessageRequired { Required = "ClientSecret is required" },
            $"{TestIdPrefix}input-logapi-clientsecret"),
        new SchemaInputAttrMsgsWithTestId(
            "LogAPI.Scope", FieldType.Text,"Scope", "OAuth scope",
            new AttributeShowRequiredOnCheckbox("LogAPI.LogApiIsProtected", false), new MessageRequired(),
            $"{TestIdPrefix}input-logapi-scope"),
        new SchemaInputAttrMsgsWithTestId(
            "LogAPI.IdpTokenEndpoint", FieldType.Text,"IDP Token Endpoint", "OAuth token endpoint",
            new AttributeShowRequiredOnCheckbox("LogAPI.LogApiIsProtected", false), new MessageRequired(),
            $"{TestIdPrefix}input-logapi-idptokenendpoint")
    };

    // New helper: Replace Rule repeater
    private List<ISchema> RepeatReplaceRules()
    {
        // Unlike the titles in BuildSourceTabs, this title is a plain literal, so its "{{ }}"
        // reaches the form unchanged and shows each rule's Name. Name, Pattern and Group1Value are
        // required, while Replace Name and Replace URI are optional checkboxes. Test ids here omit
        // the source name, so every source kind shares them, e.g. "ps-input-replacerules-name".
        var repeatedSetup = new SchemaContainersWithTestId(ContainerType.Accordion, $"{TestIdPrefix}accordion-replacerules");

        repeatedSetup.AddSchemaInContainer(
            "accordionReplaceRule",
            "Replace Rule: {{$AutoField.this.ReplaceRules[$index].Name}}",
            [
                new SchemaInputAttrMsgsWithTestId(
                    "Name", FieldType.Text,"Name", "User-friendly name",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Name is required" },
                    $"{TestIdPrefix}input-replacerules-name"),
                new SchemaCheckboxOverrideWithTestId(
                    "ReplaceName", "Replace Name", "Rename on match",
                    $"{TestIdPrefix}checkbox-replacerules-replacename"),
                new SchemaCheckboxOverrideWithTestId(
                    "ReplaceUri", "Replace URI", "Rewrite URI on match",
                    $"{TestIdPrefix}checkbox-replacerules-replaceuri"),
                new SchemaInputAttrMsgsWithTestId(
                    "Pattern", FieldType.Text,"Pattern", "Regex pattern to match",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Pattern is required" },
                    $"{TestIdPrefix}input-replacerules-pattern"),
                new SchemaInputAttrMsgsWithTestId(
                    "Group1Value", FieldType.Text,"Group 1 Value", "Replacement for group#1",
                    new AttributeRequired { Required = true }, new MessageRequired { Required = "Group1Value is required" },
                    $"{TestIdPrefix}input-replacerules-group1value")
            ]);

        // Wrapped in a list because the Replace Rules repeat in BuildSourceTabs expects a
        // List<ISchema> as its item schema.
        return
        [
            repeatedSetup
        ];
    }
}
