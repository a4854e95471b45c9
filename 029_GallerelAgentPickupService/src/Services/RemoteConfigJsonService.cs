/*
 * Builds the remote configuration form schema as JSON. GetSchema creates one RemoteConfigBuilders,
 * adds a tab for each of the nine log source kinds through AddSourceTab, and wraps the tabs
 * container with empty lookup values before serializing it. Each tab holds a repeat bound to that
 * kind's array under Settings.Logging, with a template that is enabled and carries a fresh
 * configuration id.
 */
using Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.AnypointMq.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.PostgreSql.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.SqlServer.Logging.Models;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Newtonsoft.Json;

namespace Gallerel.Agent.PickupService.Services;

/// <summary>
/// The remote configuration form: one tab per log source kind, each a repeat of that source's
/// settings under Settings.Logging, with the fields RemoteConfigBuilders describes.
/// </summary>
public class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Prefixes every test id in the form, including the root and each repeat, and is passed to
    /// each field builder.
    /// </summary>
    private const string TestIdPrefix = "ps-";

    /// <summary>
    /// Every lookup list is empty, so the form gets no predefined log levels, algorithms,
    /// certificate stores or key sizes.
    /// </summary>
    private sealed class StaticValues : IValues
    {
        public Dictionary<string, string> LogLevels { get; } = [];
        public Dictionary<string, string> EncryptionAlgorithmList { get; } = [];
        public Dictionary<string, string> CertificateStoreList { get; } = [];
        public Dictionary<int, string> CertificateKeySizeList { get; } = [];
    }

    public string GetSchema()
    {
        var builders = new RemoteConfigBuilders();
        var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, $"{TestIdPrefix}tabs-root");

        AddSourceTab(tabs, "Files", "Folders", builders.BuildFolderFields(TestIdPrefix), new FileConfig { Enabled = true });
        AddSourceTab(tabs, "ActiveMQs", "Active MQs", builders.BuildActiveMqFields(TestIdPrefix), new ActiveMqConfiguration { Enabled = true });
        AddSourceTab(tabs, "Amqps", "AMQPs", builders.BuildAmqpFields(TestIdPrefix), new AMQPConfiguration { Enabled = true });
        AddSourceTab(tabs, "AnypointMQs", "Anypoint MQs", builders.BuildAnypointFields(TestIdPrefix), new AnypointMqConfiguration { Enabled = true });
        AddSourceTab(tabs, "BlobContainers", "Blob Containers", builders.BuildBlobFields(TestIdPrefix), new BlobStorageConfiguration { Enabled = true });
        AddSourceTab(tabs, "EventHubs", "Event Hubs", builders.BuildEventHubFields(TestIdPrefix), new EventHubsConfiguration { Enabled = true });
        AddSourceTab(tabs, "PostgreSqlServers", "PostgreSQL", builders.BuildPostgreFields(TestIdPrefix), new PostgreSqlConfiguration { Enabled = true });
        AddSourceTab(tabs, "ServiceBusQueues", "Service Bus Queues", builders.BuildServiceBusFields(TestIdPrefix), new ServiceBusQueueConfiguration { Enabled = true });
        AddSourceTab(tabs, "SqlServers", "SQL Servers", builders.BuildSqlServerFields(TestIdPrefix), new SqlServerConfiguration { Enabled = true });

        // The tabs container is the schema's only top-level element.
        var container = new AutoFieldsContainer { values = new StaticValues(), schema = [tabs] };
        return JsonConvert.SerializeObject(container);
    }

    /// <summary>
    /// A new entry starts enabled with its own configuration id.
    /// </summary>
    private static void AddSourceTab(SchemaContainersWithTestId tabs, string property, string label, List<ISchema> fields, LogSourceConfig template)
    {
        // A new Guid is drawn on every GetSchema call, so each generated schema carries a
        // different template id.
        template.ConfigurationId = Guid.NewGuid();
        // For property "Files" and label "Folders", this gives the tab id "tabFiles", the title
        // "Folders ({{$AutoField.this.Settings.Logging.Files.length}})" and the test id
        // "ps-repeat-files". The quadruple braces in the interpolated string come out as double
        // braces.
        tabs.AddSchemaInContainer($"tab{property}", $"{label} ({{{{$AutoField.this.Settings.Logging.{property}.length}}}})",
        [
            new SchemaRepeatWithTestId($"Settings.Logging.{property}", label, $"Configure one or more {label} sources", fields, template, $"{TestIdPrefix}repeat-{property.ToLowerInvariant()}")
        ]);
    }
}
