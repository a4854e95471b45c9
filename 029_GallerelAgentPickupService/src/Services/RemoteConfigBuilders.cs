/*
 * Builds lists of form-field schemas that describe the settings a remote config editor shows for
 * each kind of pickup source: folders, ActiveMQ, AMQP, Anypoint, blob containers, Event Hubs,
 * PostgreSQL, Service Bus queues and SQL Server. Each public method builds and returns a new list
 * on every call and reads no instance state, so the methods can be called in any order and as
 * often as needed. Every field gets a test id made from the caller's prefix, a control kind, a
 * section name and the lowercased field name. The folder list also nests a repeatable sub-form,
 * built by the private static helper.
 */
namespace Gallerel.Agent.PickupService.Services;

using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Types;

/// <summary>
/// Builds typed auto-fields schemas for the remote config editor.
/// </summary>
public class RemoteConfigBuilders
{
    /// <summary>
    /// Returns the eight folder-source fields in display order: folder and backout folder paths,
    /// filter, two checkboxes, two numeric large-file limits, and a repeatable list of excluded
    /// child folders. TestIdPrefix is put in front of every test id, including the ids of the
    /// nested repeat rows. For example, a prefix of "remote-" gives "remote-input-folders-folder"
    /// for the first field. If the prefix is null, C# string concatenation treats it as empty, so
    /// the ids carry no prefix.
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildFolderFields(string TestIdPrefix)
    {
        // Each text or number input pairs an attribute object, which holds whether the field is
        // required and, for numbers, its Min and Max, with a message object. When the field is
        // required, the message object usually supplies the text for a missing value. The first
        // argument of each entry is the field name, and its lowercase form is reused in the test
        // id.
        return
        [
            new SchemaInputAttrMsgsWithTestId("Folder", FieldType.text, "Folder Path",
                "Path to monitor.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Folder is required" },
                TestIdPrefix + "input-folders-folder"),

            new SchemaInputAttrMsgsWithTestId("BackoutFolder", FieldType.text, "Backout Folder",
                "Specifies the backout folder where the Pickup Service automatically moves failed or invalid messages for further review and troubleshooting.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "BackoutFolder is required" },
                TestIdPrefix + "input-folders-backoutfolder"),

            new SchemaInputAttrMsgsWithTestId("Filter", FieldType.text, "Filter",
                "File pattern to include (e.g. *.txt, *.log). Leave empty for all files.",
                new AttributeRequired { Required = false },
                new MessageRequired(),
                TestIdPrefix + "input-folders-filter"),
            
            new SchemaCheckboxOverrideWithTestId("RemoveEmptyFiles", "Remove Empty Files",
                "When checked, delete empty files.",
                TestIdPrefix + "checkbox-folders-removeemptyfiles"),

            new SchemaCheckboxOverrideWithTestId("IncludeChildFolders", "Include Child Folders",
                "When checked, include child folders.",
                TestIdPrefix + "checkbox-folders-includechildfolders"),

            new SchemaInputAttrMsgsWithTestId("LargeFileThresholdMegabytes", FieldType.number, "Large File Threshold (MB)",
                "Files at or above this size (in MB) are treated as large and only processed after the quiet period has passed without modification. Default 1 MB.",
                new AttributeRequiredMaxMin { Min = 1, Max = 10240, Required = true },
                new MessageRequired { Required = "Large File Threshold is required" },
                TestIdPrefix + "input-folders-largefilethresholdmegabytes"),

            new SchemaInputAttrMsgsWithTestId("LargeFileQuietPeriodSeconds", FieldType.number, "Large File Quiet Period (seconds)",
                "Large files must be unmodified for this many seconds before processing, ensuring the writer has finished. Default 5 seconds.",
                new AttributeRequiredMaxMin { Min = 1, Max = 3600, Required = true },
                new MessageRequired { Required = "Large File Quiet Period is required" },
                TestIdPrefix + "input-folders-largefilequietperiodseconds"),

            new SchemaRepeatWithTestId("ExcludeChildFolders", "Exclude Child Folders",
                "List of child folders to exclude.",
                RepeatExcludeChildFolders(TestIdPrefix),
                new Gallerel.Agent.PickupService.DataPipelines.FileSource.Logging.Models.ExcludeChildFolder(),
                TestIdPrefix + "repeat-folders-excludechildfolders")
        ];
    }

    /// <summary>
    /// Returns the three ActiveMQ fields, all required. The broker URI uses FieldType.Password,
    /// which sets it apart from the plain text queue names. The queue and dead letter queue inputs
    /// pass an empty MessageRequired, so no custom missing-value text is set for them. Test ids use
    /// the "activemqs" section name, giving ids such as the prefix plus "input-activemqs-queue".
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildActiveMqFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "Broker URI",
                "URI used to connect to your ActiveMQ broker. Supports plain and failover connections for high availability setups.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Broker URI is required" },
                TestIdPrefix + "input-activemqs-connectionstring"),

            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.text, "Queue",
                "ActiveMQ queue name to fetch messages.",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                TestIdPrefix + "input-activemqs-queue"),

            new SchemaInputAttrMsgsWithTestId("DeadLetterQueue", FieldType.text, "Dead Letter Queue",
                "Specifies the dead letter queue (DLQ) where the Pickup Service automatically moves failed or invalid messages for further review and troubleshooting.",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                TestIdPrefix + "input-activemqs-deadletterqueue")
        ];
    }

    /// <summary>
    /// Returns the three AMQP fields: broker URI, queue and dead letter queue, each marked
    /// required. Here the broker URI is declared as FieldType.text rather than Password, and only
    /// the URI and dead letter queue carry custom required messages. Test ids use the "amqps"
    /// section, for example the prefix plus "input-amqps-deadletterqueue".
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildAmqpFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.text, "Broker URI",
                "URI used to connect to your AMQP broker. Supports plain and failover connections for high availability setups.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Broker URI is required" },
                TestIdPrefix + "input-amqps-connectionstring"),

            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.text, "Queue",
                "AMQP queue name to fetch messages.",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                TestIdPrefix + "input-amqps-queue"),

            new SchemaInputAttrMsgsWithTestId("DeadLetterQueue", FieldType.text, "Dead Letter Queue",
                "Specifies the dead letter queue (DLQ) where the Pickup Service automatically moves failed or invalid messages for further review and troubleshooting.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Dead Letter Queue is required" },
                TestIdPrefix + "input-amqps-deadletterqueue")
        ];
    }

    /// <summary>
    /// Returns four fields: three required inputs and one checkbox. ActiveConsumers is a required
    /// number whose accepted range is set by AttributeRequiredMaxMin with Min 1 and Max 1000000.
    /// Those attribute values, not the help text, are the limits this schema declares. The queue
    /// and dead letter queue inputs pass an empty MessageRequired. The IsEuPanel checkbox uses the
    /// checkbox override schema, which takes no attribute or message objects.
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildAnypointFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ActiveConsumers", FieldType.number, "Active Consumers",
                "Specifies how many consumers process messages in parallel from the AnypointMQ queue. Adjust this value to balance throughput and resource usage (1-10), default is 3",
                new AttributeRequiredMaxMin { Min = 1, Max = 1000000, Required = true },
                new MessageRequired { Required = "Active Consumers is required" },
                TestIdPrefix + "input-anypointmqs-activeconsumers"),

            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.text, "Queue",
                "Anypoint MQ queue name to fetch messages.",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                TestIdPrefix + "input-anypointmqs-queue"),

            new SchemaInputAttrMsgsWithTestId("DeadLetterQueue", FieldType.text, "Dead Letter Queue",
                "Specifies the dead letter queue (DLQ) where the Pickup Service automatically moves failed or invalid messages for further review and troubleshooting.",
                new AttributeRequired { Required = true },
                new MessageRequired(),
                TestIdPrefix + "input-anypointmqs-deadletterqueue"),
            
            new SchemaCheckboxOverrideWithTestId("IsEuPanel", "Use EU Panel",
                "Enables the EU control plane for AnypointMQ, ensuring that all data and operations comply with EU data residency requirements and are processed exclusively within EU-based infrastructure.",
                TestIdPrefix + "checkbox-anypointmqs-iseupanel")
        ];
    }

    /// <summary>
    /// Returns the Azure Blob Storage source fields: a required container name, a required backout
    /// container for failed or invalid blobs, and a RemoveEmptyBlobs checkbox. Both text inputs
    /// have their own required messages. Test ids use the "blobcontainers" section, for example the
    /// prefix plus "checkbox-blobcontainers-removeemptyblobs".
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildBlobFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ContainerName", FieldType.text, "Container Name",
                "The unique name of the Azure Blob Storage container where log files or data will be stored and accessed. This should match the container name configured in your Azure Storage account.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Container Name is required" },
                TestIdPrefix + "input-blobcontainers-containername"),

            new SchemaInputAttrMsgsWithTestId("BackoutContainerName", FieldType.text, "Backout Container",
                "Name of the blob backout container. This is the Azure Blob Storage container where failed or invalid blobs are moved for further review and troubleshooting.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Backout Container is required" },
                TestIdPrefix + "input-blobcontainers-backoutcontainername"),
            
            new SchemaCheckboxOverrideWithTestId("RemoveEmptyBlobs", "Remove Empty Blobs",
                "When checked, delete empty blobs",
                TestIdPrefix + "checkbox-blobcontainers-removeemptyblobs")
        ];
    }

    /// <summary>
    /// Returns the Azure Event Hubs fields. EventHubName and StorageContainerName are required and
    /// have custom messages. ConsumerGroup is marked not required and takes an empty
    /// MessageRequired, so the form accepts it blank; the help text names "$Default" as the group
    /// used in that case. Test ids use the "eventhubs" section.
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildEventHubFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("EventHubName", FieldType.text, "Event Hub Name",
                "The name of the Azure Event Hub instance to connect",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Event Hub Name is required" },
                TestIdPrefix + "input-eventhubs-eventhubname"),

            new SchemaInputAttrMsgsWithTestId("StorageContainerName", FieldType.text, "Storage Container",
                "The name of the Azure Storage container where log files or data will be stored and accessed. This should match the container name configured in your Azure Storage account.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Storage Container is required" },
                TestIdPrefix + "input-eventhubs-storagecontainername"),

            new SchemaInputAttrMsgsWithTestId("ConsumerGroup", FieldType.text, "Consumer Group",
                "The Event Hub consumer group name. Leave empty to use the default ($Default). Use a dedicated consumer group when other applications read from the same Event Hub.",
                new AttributeRequired { Required = false },
                new MessageRequired(),
                TestIdPrefix + "input-eventhubs-consumergroup")
        ];
    }

    /// <summary>
    /// Returns the two PostgreSQL fields. The connection string is a required Password-type input,
    /// so its value is declared as secret text. MaxRowsLimit is a required number built with plain
    /// AttributeRequired, so it declares no Min or Max, unlike the large-file limits in
    /// BuildFolderFields. Test ids use the "postgresqls" section.
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildPostgreFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "Connection String",
                "PostgreSQL connection string.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Connection String is required" },
                TestIdPrefix + "input-postgresqls-connectionstring"),

            new SchemaInputAttrMsgsWithTestId("MaxRowsLimit", FieldType.number, "Max Rows Limit",
                "Maximum rows per query.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "MaxRowsLimit is required" },
                TestIdPrefix + "input-postgresqls-maxrowslimit")
        ];
    }

    /// <summary>
    /// Returns the two Service Bus queue fields. Queue is required and has its own message.
    /// BackoutQueue is marked not required and, as its inline note says, gets an empty
    /// MessageRequired, so leaving it blank passes form validation. Test ids use the
    /// "servicebusqueues" section.
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildServiceBusFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.text, "Queue",
                "Service Bus Queue name.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Queue is required" },
                TestIdPrefix + "input-servicebusqueues-queue"),

            new SchemaInputAttrMsgsWithTestId("BackoutQueue", FieldType.text, "Backout Queue",
                "Specifies the backout queue where the Pickup Service automatically moves failed or invalid messages.",
                new AttributeRequired { Required = false },
                new MessageRequired(), // Not required to be checked
                TestIdPrefix + "input-servicebusqueues-backoutqueue")
        ];
    }

    /// <summary>
    /// Returns the SQL Server fields. The field layout matches BuildPostgreFields, with a different
    /// section name, "sqlservers", in the test ids. The connection string help text is joined from
    /// two literals with a plus sign and includes a "\n" line break. In C#, the escaped "\\" in the
    /// literal becomes a single backslash before the instance name placeholder. The required
    /// message points the user to that example.
    /// </summary>
    public List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> BuildSqlServerFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "Connection String",
                "SQL Server connection string.\nExample: Data Source=%DBSERVERNAME%[\\%INSTANCENAME%];" +
                "Initial Catalog=Gallerel_LogEvents;Integrated Security=True;Encrypt=True;TrustServerCertificate=True;Connection Timeout=30",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Connection String is required — please see the example below." },
                TestIdPrefix + "input-sqlservers-connectionstring"),

            new SchemaInputAttrMsgsWithTestId("MaxRowsLimit", FieldType.number, "Max Rows Limit",
                "Maximum rows per query.",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "MaxRowsLimit is required" },
                TestIdPrefix + "input-sqlservers-maxrowslimit")
        ];
    }

    /// <summary>
    /// Builds the schema for one row of the repeatable ExcludeChildFolders list in
    /// BuildFolderFields. Each row has a single required Name input holding a full folder path. The
    /// method is static and private because it reads no instance state and is only called from that
    /// method. It receives the same TestIdPrefix, so row ids follow the same pattern, for example
    /// the prefix plus "input-excludechildfolders-name".
    /// </summary>
    private static List<Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces.ISchema> RepeatExcludeChildFolders(string TestIdPrefix)
    {
        // The list holds exactly one schema, so each repeated entry is edited through a single
        // text box. A new default ExcludeChildFolder instance is passed next to this list in
        // BuildFolderFields.
        return
        [
            new SchemaInputAttrMsgsWithTestId("Name", FieldType.text, "Name",
                "Folder name to exclude (Full Path).",
                new AttributeRequired { Required = true },
                new MessageRequired { Required = "Name is required" },
                TestIdPrefix + "input-excludechildfolders-name")
        ];
    }
}
