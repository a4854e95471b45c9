/*
 * Assembles, for each adapter kind, the ordered list of Auto-Fields schema entries that describe
 * its configuration form. The entries are text, number and password inputs with required flags and
 * messages, checkboxes, and, for folders, a repeat group with its own child inputs. Each public
 * Build method works on its own, takes only a test-id prefix and returns a newly built list, so a
 * caller can change the result without affecting later calls. Every test id is the prefix followed
 * by a fixed kind-adapter-field suffix. SchemaCheckboxOverride is a small checkbox schema whose
 * type is fixed when it is constructed and cannot be reassigned.
 */
using Gallerel.Agent.Core.AutoFields.Attributes;
using Gallerel.Agent.Core.AutoFields.Messages;
using Gallerel.Agent.Core.AutoFields.Schemas;
using Gallerel.Agent.Core.AutoFields.Schemas.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.Services;

/// <summary>
/// Builds the Auto-Fields schema definitions for each adapter type.
/// Each input/checkbox/repeat carries a test id built from the given prefix.
/// </summary>
public class RemoteConfigBuilders
{
    /// <summary>
    /// Returns nine entries: five required inputs, two checkboxes, and two inputs that use
    /// AttributeShowOnCheckbox instead of being marked required. With TestIdPrefix "form-", the
    /// queue input gets the test id "form-input-anypointmqs-queue". A null prefix concatenates as
    /// an empty string, so the ids then become the bare suffixes.
    /// </summary>
    public List<ISchema> BuildAnypointFields(string TestIdPrefix)
    {
        // ActiveConsumers is the only Number field in this list. Username, Password, Queue and
        // DeadLetterQueue are marked required but pass a MessageRequired with no text set, while
        // ActiveConsumers, ClientId and ClientSecret carry explicit required texts. ClientId and
        // ClientSecret pass "UseConnectedApp" to AttributeShowOnCheckbox, the same string as the
        // property of the checkbox declared earlier in this list, so keep the two strings
        // identical if either is renamed.
        return
        [
            new SchemaInputAttrMsgsWithTestId("ActiveConsumers", FieldType.Number, "Active Consumers", "Number of concurrent consumers",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ActiveConsumers is required" }, TestIdPrefix + "input-anypointmqs-activeconsumers"),
            new SchemaInputAttrMsgsWithTestId("Username", FieldType.Text, "Username", "MQ username",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-anypointmqs-username"),
            new SchemaInputAttrMsgsWithTestId("Password", FieldType.Password, "Password", "MQ password",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-anypointmqs-password"),
            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.Text, "Queue", "Name of the primary queue",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-anypointmqs-queue"),
            new SchemaInputAttrMsgsWithTestId("DeadLetterQueue", FieldType.Text, "Dead Letter Queue", "Name of the DLQ",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-anypointmqs-deadletterqueue"),
            new SchemaCheckboxOverrideWithTestId("UseConnectedApp", "Use Connected App", "When checked, use OAuth client-credentials",
                TestIdPrefix + "checkbox-anypointmqs-useconnectedapp"),
            new SchemaCheckboxOverrideWithTestId("IsEuPanel", "Is EU Panel", "When checked, enforce EU-only panel",
                TestIdPrefix + "checkbox-anypointmqs-iseupanel"),
            new SchemaInputAttrMsgsWithTestId("ClientId", FieldType.Text, "Client ID", "OAuth client ID",
                new AttributeShowOnCheckbox("UseConnectedApp"), new MessageRequired { Required = "ClientId is required" },
                TestIdPrefix + "input-anypointmqs-clientid"),
            new SchemaInputAttrMsgsWithTestId("ClientSecret", FieldType.Password, "Client Secret", "OAuth client secret",
                new AttributeShowOnCheckbox("UseConnectedApp"), new MessageRequired { Required = "ClientSecret is required" },
                TestIdPrefix + "input-anypointmqs-clientsecret")
        ];
    }

    /// <summary>
    /// Returns five required inputs: connection string, username, password, queue and dead-letter
    /// queue. Only ConnectionString carries an explicit required message, and the password is the
    /// only Password field. The list matches BuildAmqpFields entry for entry except for the
    /// "activemqs" segment in each test id, so a field added to one builder is not added to the
    /// other.
    /// </summary>
    public List<ISchema> BuildActiveMqFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Text, "Connection String", "AMQP connection string",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ConnectionString is required" },
                TestIdPrefix + "input-activemqs-connectionstring"),
            new SchemaInputAttrMsgsWithTestId("Username", FieldType.Text, "Username", "Broker username",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-activemqs-username"),
            new SchemaInputAttrMsgsWithTestId("Password", FieldType.Password, "Password", "Broker password",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-activemqs-password"),
            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.Text, "Queue", "Name of the queue",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-activemqs-queue"),
            new SchemaInputAttrMsgsWithTestId("DeadLetterQueue", FieldType.Text, "Dead Letter Queue", "Name of the DLQ",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-activemqs-deadletterqueue")
        ];
    }

    /// <summary>
    /// Returns the same five required inputs as BuildActiveMqFields, with test ids using the
    /// "amqps" segment. For example, prefix "p-" yields "p-input-amqps-deadletterqueue".
    /// </summary>
    public List<ISchema> BuildAmqpFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Text, "Connection String", "AMQP connection string",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ConnectionString is required" },
                TestIdPrefix + "input-amqps-connectionstring"),
            new SchemaInputAttrMsgsWithTestId("Username", FieldType.Text, "Username", "Broker username",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-amqps-username"),
            new SchemaInputAttrMsgsWithTestId("Password", FieldType.Password, "Password", "Broker password",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-amqps-password"),
            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.Text, "Queue", "Name of the queue",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-amqps-queue"),
            new SchemaInputAttrMsgsWithTestId("DeadLetterQueue", FieldType.Text, "Dead Letter Queue", "Name of the DLQ",
                new AttributeRequired { Required = true }, new MessageRequired(), TestIdPrefix + "input-amqps-deadletterqueue")
        ];
    }

    /// <summary>
    /// Returns three required inputs between two checkboxes, and each input has its own required
    /// message. The connection string is a Password field, while the container and backout
    /// container names are Text. Test ids use the "blobcontainers" segment.
    /// </summary>
    public List<ISchema> BuildBlobFields(string TestIdPrefix)
    {
        return
        [
            new SchemaCheckboxOverrideWithTestId("DisableCheckAccessRights", "Disable Access Check", "When checked, skip blob access rights verification",
                TestIdPrefix + "checkbox-blobcontainers-disablecheckaccessrights"),
            new SchemaInputAttrMsgsWithTestId("BlobStorageConnectionString", FieldType.Password, "Blob Conn String", "Blob storage connection string",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "BlobStorageConnectionString is required" },
                TestIdPrefix + "input-blobcontainers-blobstorageconnectionstring"),
            new SchemaInputAttrMsgsWithTestId("ContainerName", FieldType.Text, "Container Name", "Name of the blob container",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ContainerName is required" },
                TestIdPrefix + "input-blobcontainers-containername"),
            new SchemaInputAttrMsgsWithTestId("BackoutContainerName", FieldType.Text, "Backout Container", "Input-blobcontainers-backoutcontainername",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "BackoutContainerName is required" },
                TestIdPrefix + "input-blobcontainers-backoutcontainername"),
            new SchemaCheckboxOverrideWithTestId("RemoveEmptyBlobs", "Remove Empty Blobs", "When checked, delete empty blobs",
                TestIdPrefix + "checkbox-blobcontainers-removeemptyblobs")
        ];
    }

    /// <summary>
    /// Returns one checkbox followed by five required inputs, each with its own required message.
    /// The connection string and storage account key are Password fields, while the storage account
    /// name, event hub name and storage container name are Text. Test ids use the "eventhubs"
    /// segment.
    /// </summary>
    public List<ISchema> BuildEventHubFields(string TestIdPrefix)
    {
        return
        [
            new SchemaCheckboxOverrideWithTestId("EnableAmqpLinkRedirect", "Enable AMQP Redirect", "Enable AMQP link redirect",
                TestIdPrefix + "checkbox-eventhubs-enableamqplinkredirect"),
            new SchemaInputAttrMsgsWithTestId("EventHubConnectionString", FieldType.Password, "EventHub Conn String", "Event Hub connection string",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "EventHubConnectionString is required" },
                TestIdPrefix + "input-eventhubs-eventhubconnectionstring"),
            new SchemaInputAttrMsgsWithTestId("StorageAccountKey", FieldType.Password, "Storage Account Key", "Storage account key",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "StorageAccountKey is required" },
                TestIdPrefix + "input-eventhubs-storageaccountkey"),
            new SchemaInputAttrMsgsWithTestId("StorageAccountName", FieldType.Text, "Storage Account Name", "Storage account Name",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "StorageAccountName is required" },
                TestIdPrefix + "input-eventhubs-storageaccountname"),
            new SchemaInputAttrMsgsWithTestId("EventHubName", FieldType.Text, "Event Hub Name", "Name of the event hub",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "EventHubName is required" },
                TestIdPrefix + "input-eventhubs-eventhubname"),
            new SchemaInputAttrMsgsWithTestId("StorageContainerName", FieldType.Text, "Storage Container", "Name of the storage container",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "StorageContainerName is required" },
                TestIdPrefix + "input-eventhubs-storagecontainername")
        ];
    }

    /// <summary>
    /// Returns two required path inputs, an optional Filter input (AttributeRequired with Required
    /// set to false), two checkboxes and a repeat group. The repeat receives the child schemas from
    /// RepeatExcludeChildFolders, built with the same prefix, plus a new ExcludeChildFolder
    /// instance. With prefix "f-", the repeat's id is "f-repeat-folders-excludechildfolders" and
    /// its child input's id is "f-input-excludechildfolders-name".
    /// </summary>
    public List<ISchema> BuildFolderFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("Folder", FieldType.Text, "Folder Path", "Path to monitor",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Folder is required" }, TestIdPrefix + "input-folders-folder"),
            new SchemaInputAttrMsgsWithTestId("BackoutFolder", FieldType.Text, "Backout Folder", "Backout folder path",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "BackoutFolder is required" }, TestIdPrefix + "input-folders-backoutfolder"),
            new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter", "File pattern to include (e.g. *.txt, *.log). Leave empty for all files.",
                new AttributeRequired { Required = false }, new MessageRequired(), TestIdPrefix + "input-folders-filter"),
            new SchemaCheckboxOverrideWithTestId("RemoveEmptyFiles", "Remove Empty Files", "When checked, delete empty files", TestIdPrefix + "checkbox-folders-removeemptyfiles"),
            new SchemaCheckboxOverrideWithTestId("IncludeChildFolders", "Include Child Folders", "Include subdirectories", TestIdPrefix + "checkbox-folders-includechildfolders"),
            new SchemaRepeatWithTestId("ExcludeChildFolders", "Exclude Child Folders", "List of child folders to exclude",
                RepeatExcludeChildFolders(TestIdPrefix), new ExcludeChildFolder(),
                TestIdPrefix + "repeat-folders-excludechildfolders")
        ];
    }

    /// <summary>
    /// Returns a required Password connection string and a required Number row limit, using the
    /// "postgresqls" test-id segment. BuildSqlServerFields has the same shape with the "sqlservers"
    /// segment.
    /// </summary>
    public List<ISchema> BuildPostgreFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "Connection String", "PostgreSQL connection string",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ConnectionString is required" },
                TestIdPrefix + "input-postgresqls-connectionstring"),
            new SchemaInputAttrMsgsWithTestId("MaxRowsLimit", FieldType.Number, "Max Rows Limit", "Maximum rows per query",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "MaxRowsLimit is required" },
                TestIdPrefix + "input-postgresqls-maxrowslimit")
        ];
    }

    /// <summary>
    /// Returns two required inputs, a Password connection string and a Text queue name, each with
    /// its own required message. Test ids use the "servicebusqueues" segment.
    /// </summary>
    public List<ISchema> BuildServiceBusFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "Connection String", "input-servicebusqueues-connectionstring",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ConnectionString is required" },
                TestIdPrefix + "input-servicebusqueues-connectionstring"),
            new SchemaInputAttrMsgsWithTestId("Queue", FieldType.Text, "Queue", "Queue name",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Queue is required" },
                TestIdPrefix + "input-servicebusqueues-queue")
        ];
    }

    /// <summary>
    /// Returns the same two fields as BuildPostgreFields, in the same order and with the same
    /// types. It differs only in the connection-string description and the "sqlservers" test-id
    /// segment.
    /// </summary>
    public List<ISchema> BuildSqlServerFields(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("ConnectionString", FieldType.Password, "Connection String", "SQL Server connection string",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "ConnectionString is required" },
                TestIdPrefix + "input-sqlservers-connectionstring"),
            new SchemaInputAttrMsgsWithTestId("MaxRowsLimit", FieldType.Number, "Max Rows Limit", "Maximum rows per query",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "MaxRowsLimit is required" },
                TestIdPrefix + "input-sqlservers-maxrowslimit")
        ];
    }

    /// <summary>
    /// Builds the child schema for one ExcludeChildFolders repeat item: a single required Text
    /// input named Name. It is private and is called only from BuildFolderFields, which passes its
    /// own prefix through so that the parent and child test ids share it.
    /// </summary>
    private List<ISchema> RepeatExcludeChildFolders(string TestIdPrefix)
    {
        return
        [
            new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Name", "Folder name to exclude",
                new AttributeRequired { Required = true }, new MessageRequired { Required = "Name is required" },
                TestIdPrefix + "input-excludechildfolders-name")
        ];
    }
}

/// <summary>
/// Checkbox schema whose type is always Checkbox.
/// </summary>
public class SchemaCheckboxOverride : Schema
{
    /// <summary>
    /// Overrides the base property name. The constructor sets it once, but it stays publicly
    /// settable afterwards.
    /// </summary>
    public override string property { get; set; }
    /// <summary>
    /// Not marked override, unlike property and description.
    /// </summary>
    public string label { get; set; }
    public override string description { get; set; }
    /// <summary>
    /// Backing value for type. Being readonly, it is assigned only in the constructor, and always
    /// to FieldType.Checkbox.
    /// </summary>
    private readonly FieldType fieldType;
    /// <summary>
    /// The getter returns the enum member's name, "Checkbox", through Enum.GetName. The setter
    /// throws NotSupportedException, so any code that assigns type on this instance fails instead
    /// of changing the field kind.
    /// </summary>
    public override string type { get => Enum.GetName(fieldType); set => throw new NotSupportedException(); }

    /// <summary>
    /// Copies the three strings as given, with no null or empty checks, and fixes the field type to
    /// Checkbox.
    /// </summary>
    public SchemaCheckboxOverride(string property, string label, string description)
    {
        this.property = property;
        fieldType = FieldType.Checkbox;
        this.label = label;
        this.description = description;
    }
}
