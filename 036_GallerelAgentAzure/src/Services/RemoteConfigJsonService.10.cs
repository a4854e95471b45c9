/*
 * Builds, from the inside out, the nested form schema for storage-account monitoring settings: a
 * repeatable list of storage accounts, each an accordion row holding tabs for the account itself,
 * its file shares, its blob containers and its queue checks. The innermost pieces are created
 * first and kept in locals, because each outer container takes a finished inner container as one
 * of its schemas. Row headers use AngularJS-style {{ }} interpolation and ng-show expressions that
 * walk Settings.Monitoring.Subscriptions by the index of each enclosing repeat. Field keys are
 * relative names such as Name or Queue.WarningLimit, so they bind to whichever list item or
 * sub-object the enclosing repeat places them in.
 */
using System.Collections.Generic;

using Gallerel.Agent.Azure.Settings.Storage;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Contains the UI schema for the remote config JSON object.
/// </summary>
public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Returns the schema list for the Storages part of a subscription's settings. The order of the
    /// declarations follows the data flow. container feeds the blob tabs, which feed the blob
    /// accordion. The file share tabs feed their accordion. The two queue accordions feed the queue
    /// tabs. All of these feed the account tabs, and those feed the account accordion. Moving a
    /// declaration below its first use would read a local before it is assigned, which the compiler
    /// rejects. Every schema and handler object here is created with new on each call.
    /// </summary>
    private static List<ISchema> SettingsStorageConfigurationUI()
    {
        #region sub level Azure Storage Account accordion level

        // Accordion row for one entry of a blob container's ExcludeChildFolders list. It is not
        // returned on its own; it is passed as the only schema of the ExcludeChildFolders repeat
        // in the blob Path tab. Its single field is Name, marked required. The header interpolates
        // that same Name from the settings object, so the row title shows the folder typed into
        // the row. The $parent and $index terms in the header count the enclosing repeat scopes
        // outward from this row.
        var container = new SchemaContainersWithTestId(container: ContainerType.Accordion, testId: "Gallerel.Agent.Azure-storage-excludechildfolders-accordion")
            .AddSchemaInContainer(
                key: "accordion-excludechildfolder",
                value: @"<span><i class=""far fa-fw fa-folder-minus"" title=""Exclude child folder""></i></span> Folder: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$parent.$index].Storages[$parent.$parent.$index].BlobContainers[$parent.$index].ExcludeChildFolders[$index].Name}}",
                schemas:
                [
                    new SchemaInputAttrMsgsWithTestId(key: "Name", type: FieldType.Text, placeholder: "Name", help: "Name of the folder to exclude", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-excludechildfolder-name"),
                ]);

        #endregion

        #region sub level Azure Storage Account View Tabs

        // Tab set shown inside each blob container row. This first call adds the Basic tab with
        // Enabled, DisplayName and Description. DisplayName is required, and the blob container
        // accordion header further down interpolates it, so an empty value leaves that header with
        // no name after the label. Description is declared with Required = false and an empty
        // MessageRequired, the pattern used throughout for optional fields.
        var tabStorageAccountBlobContainerContent = new SchemaContainersWithTestId(container: ContainerType.Tabs, testId: "Gallerel.Agent.Azure-storage-blobcontainer-tabs")
            .AddSchemaInContainer(key: "tabAzureStorageBlobGeneral", value: @"<i class=""far fa-fw fa-gear""></i> Basic", schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "Enabled", placeholder: "Enabled", help: "When checked, this Azure storage Blob configuration will be monitored", testId: "Gallerel.Agent.Azure-storage-blobcontainer-enabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "DisplayName", type: FieldType.Text, placeholder: "Display Name", help: "A user-friendly name for this Blob monitoring configuration", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Display Name is Required" }, testId: "Gallerel.Agent.Azure-storage-blobcontainer-displayname"),
                    new SchemaInputAttrMsgsWithTestId(key: "Description", type: FieldType.Text, placeholder: "Description", help: "User-friendly description for this configuration", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-blobcontainer-description"),
                ]);

        // The remaining blob tabs are chained onto the same variable, and the result is assigned
        // back, so the variable holds whatever the chain returns. In the Path tab, Name is the
        // container and VirtualPath the folder inside it, which the help says is case sensitive.
        // The ExcludeChildFolders repeat uses container from above as its row layout. In the
        // Filter tab, the size bounds depend on FilterSizeEnabled. Per their help, Min 1000 with
        // Max 500 excludes the band between them. The TimeEvaluationType options multiply each key
        // by 1, which turns a string key such as "2" into the number 2.
        tabStorageAccountBlobContainerContent = tabStorageAccountBlobContainerContent
            .AddSchemaInContainer(key: "tabAzureStorageBlobPath", value: @"<i class=""far fa-fw fa-folder""></i> Path", schemas:
                [
                    new SchemaInputAttrMsgsWithTestId(key: "Name", type: FieldType.Text, placeholder: "Blob Container Name", help: "The name of the Blob Container", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Blob Container Name is Required" }, testId: "Gallerel.Agent.Azure-storage-blobcontainer-name"),
                    new SchemaInputAttrMsgsWithTestId(key: "VirtualPath", type: FieldType.Text, placeholder: "Virtual Path", help: "The Blob folder to monitor. Provide a valid path for an existing folder to monitor its blobs (The path is case sensitive).", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-blobcontainer-virtualpath"),
                    new SchemaCheckboxOverrideWithTestId(key: "IncludeChildFolders", placeholder: "Include child folders", help: "When checked, sub folders will be included. Individual child folders can be further excluded in the 'Exclude child folders' list", testId: "Gallerel.Agent.Azure-storage-blobcontainer-includechildfolders"),
                    new SchemaRepeatWithTestId(key: "ExcludeChildFolders", title: "Exclude child folders", help: "List of child folders to exclude. This option will only be honored if the 'Include child folders' option is checked", schemas: [container], handlers: new ExcludeChildFolder(), testId: "Gallerel.Agent.Azure-storage-blobcontainer-repeat-excludechildfolders"),
                ])

            .AddSchemaInContainer(key: "tabAzureStorageBlobFilter", value: @"<i class=""far fa-fw fa-filter""></i> Filter", schemas:
                [

                    new SchemaCheckboxOverrideWithTestId(key: "FilterSizeEnabled", placeholder: "Filter on size", help: "When checked, the provided size filter configuration will be honored", testId: "Gallerel.Agent.Azure-storage-blobcontainer-filtersizeenabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "FilterSizeMax", type: FieldType.Number, placeholder: "Max Size filter", help: "Max size filter in bytes, if Max < Min the range between the two will be excluded", attribute: new AttributeShowRequiredOnCheckbox("FilterSizeEnabled", false), message: new MessageRequired() { Required = "Max Size filter is Required" }, testId: "Gallerel.Agent.Azure-storage-blobcontainer-filtersizemax"),
                    new SchemaInputAttrMsgsWithTestId(key: "FilterSizeMin", type: FieldType.Number, placeholder: "Min Size filter", help: "Min size filter in bytes, if Max < Min the range between the two will be excluded", attribute: new AttributeShowRequiredOnCheckbox("FilterSizeEnabled", false), message: new MessageRequired() { Required = "Min Size filter is Required" }, testId: "Gallerel.Agent.Azure-storage-blobcontainer-filtersizemin"),

                    new SchemaCheckboxOverrideWithTestId(key: "FilterEnabled", "Enabled", "When checked, this RegEx is in use", testId: "Gallerel.Agent.Azure-storage-blobcontainer-filterenabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "Filter", type: FieldType.Text, placeholder: "Filter", help: "RegEx format to only get certain blobs with matching names", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-blobcontainer-filter"),
                ])

            .AddSchemaInContainer(key: "tabAzureStorageBlobThresholds", value: @"<i class=""far fa-fw fa-sliders""></i> Thresholds", schemas:
                [
                    new SchemaSelect(key: "TimeEvaluationType", title: "Time evaluation type", help: "The type of time property used to evaluate the age of the file", options: "(key*1) as value for (key,value) in $AutoField.values.TimeEvaluationTypeList"),
                    new SchemaInputAttrMsgsWithTestId(key: "WarningTimeSpan", type: FieldType.Text, placeholder: "Warning TimeSpan", help: "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Warning TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-blobcontainer-warningtimespan"),
                    new SchemaInputAttrMsgsWithTestId(key: "ErrorTimeSpan", type: FieldType.Text, placeholder: "Error TimeSpan", help: "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Error TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-blobcontainer-errortimespan"),
                ]);

        #endregion

        #region sub level Azure Storage Account Blob accordion level

        // Accordion row for one blob container, wrapping the whole blob tab set as its single
        // schema. The header has two parts. The first is a ban icon under ng-show on the negated
        // Enabled flag, so it appears only while the container is disabled. The second is the
        // DisplayName. Reading each $parent as one enclosing repeat outward, take the third
        // subscription, second storage account and first container. Then $parent.$parent.$index is
        // 2, $parent.$index is 1 and $index is 0, which gives
        // Subscriptions[2].Storages[1].BlobContainers[0].
        var containerAzureStorageAccountBlobs = new SchemaContainersWithTestId(container: ContainerType.Accordion, testId: "Gallerel.Agent.Azure-storage-blobcontainers-accordion")
            .AddSchemaInContainer(
                key: "accordion-blobcontainer",
                value: @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].BlobContainers[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Blob Container: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].BlobContainers[$index].DisplayName}}",
                schemas:
                [
                    tabStorageAccountBlobContainerContent,
                ]);

        #endregion

        #region sub level Azure Storage Account File Share View Tabs

        // Tab set inside each file share row, built in a single chain: General, Path, Filter and
        // Thresholds. Unlike the blob Path tab, Folder is required, and its help says a single
        // forward slash selects the root. Depth is limited by MaxDepth instead of a child-folder
        // list. AttributeRequiredMaxMin bounds it to -1 through 1000, with -1 meaning unlimited
        // per its help, and the field itself may be left empty. ExcludeFolderPattern is a regex
        // for folders to skip while traversing. Thresholds take TimeSpan text such as 7.12:30:59,
        // which is 7 days, 12 hours, 30 minutes and 59 seconds, or -1 to turn the check off.
        var tabStorageAccountFileShareContent = new SchemaContainersWithTestId(container: ContainerType.Tabs, testId: "Gallerel.Agent.Azure-storage-fileshare-tabs")
            .AddSchemaInContainer(key: "tabStorageFileGeneral", value: @"<i class=""far fa-fw fa-gear""></i> General", schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "Enabled", placeholder: "Enabled", help: "When checked, this Azure Storage file monitoring configuration will be monitored", testId: "Gallerel.Agent.Azure-storage-fileshare-enabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "DisplayName", type: FieldType.Text, placeholder: "Display Name", help: "A user-friendly name for this Azure Storage file monitoring configuration", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Display Name is Required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-displayname"),
                    new SchemaInputAttrMsgsWithTestId(key: "Description", type: FieldType.TextArea, placeholder: "Description", help: "User-friendly description for this configuration", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-fileshare-description"),
                ])

            .AddSchemaInContainer(key: "tabStorageFilePath", value: @"<i class=""far fa-fw fa-folder""></i> Path", schemas:
                [
                    new SchemaInputAttrMsgsWithTestId(key: "Name", type: FieldType.Text, placeholder: "File Share Name", help: "The name of the Azure Storage File Share", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "File Share Name is Required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-name"),
                    new SchemaInputAttrMsgsWithTestId(key: "Folder", type: FieldType.Text, placeholder: "Folder", help: "The folder to monitor. Provide a valid path for an existing folder to monitor. Use a forward slash (/) to monitor the root folder", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Folder is Required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-folder"),
                    new SchemaCheckboxOverrideWithTestId(key: "IncludeChildFolders", placeholder: "Include subdirectories", help: "When checked, files in all subdirectories (recursively) are included", testId: "Gallerel.Agent.Azure-storage-fileshare-includechildfolders"),
                    new SchemaInputAttrMsgsWithTestId(key: "MaxDepth", type: FieldType.Number, placeholder: "Maximum directory depth", help: "Maximum directory depth to traverse when including subdirectories (-1 means unlimited)", attribute: new AttributeRequiredMaxMin() { Required = false, Min = -1, Max = 1000 }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-fileshare-maxdepth"),
                ])

            .AddSchemaInContainer(key: "tabStorageFileFilter", value: @"<i class=""far fa-fw fa-filter""></i> Filter", schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "FilterEnabled", "Enabled", "When checked, this RegEx is in use", testId: "Gallerel.Agent.Azure-storage-fileshare-filterenabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "Filter", type: FieldType.Text, placeholder: "Filter", help: @"RegEx format to only get a specific type of files, for example: \.txt$", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-fileshare-filter"),
                    new SchemaInputAttrMsgsWithTestId(key: "ExcludeFolderPattern", type: FieldType.Text, placeholder: "Exclude folder pattern (regex)", help: "Regex pattern to exclude folders when traversing child folders", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-fileshare-excludefolderpattern"),

                    new SchemaCheckboxOverrideWithTestId(key: "FilterSizeEnabled", placeholder: "Filter on size", help: "When checked, the provided size filter configuration will be honored", testId: "Gallerel.Agent.Azure-storage-fileshare-filtersizeenabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "FilterSizeMax", type: FieldType.Number, placeholder: "Max Size filter", help: "Max size filter in bytes, if Max < Min the range between the two will be excluded", attribute: new AttributeShowRequiredOnCheckbox("FilterSizeEnabled", false), message: new MessageRequired() { Required = "Max Size filter is Required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-filtersizemax"),
                    new SchemaInputAttrMsgsWithTestId(key: "FilterSizeMin", type: FieldType.Number, placeholder: "Min Size filter", help: "Min size filter in bytes, if Max < Min the range between the two will be excluded", attribute: new AttributeShowRequiredOnCheckbox("FilterSizeEnabled", false), message: new MessageRequired() { Required = "Min Size filter is Required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-filtersizemin"),
                ])

            .AddSchemaInContainer(key: "tabStorageFileThresholds", value: @"<i class=""far fa-fw fa-square-sliders""></i> Thresholds", schemas:
                [
                    new SchemaSelect(key: "TimeEvaluationType", title: "Time evaluation type", help: "The type of time property used to evaluate the age of the file", options: "(key*1) as value for (key,value) in $AutoField.values.TimeEvaluationTypeList"),
                    new SchemaInputAttrMsgsWithTestId(key: "WarningTimeSpan", type: FieldType.Text, placeholder: "Warning TimeSpan", help: "The longest allowed time span before Warning alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Warning TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-warningtimespan"),
                    new SchemaInputAttrMsgsWithTestId(key: "ErrorTimeSpan", type: FieldType.Text, placeholder: "Error TimeSpan", help: "The longest allowed time span before Error alert (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Error TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-fileshare-errortimespan"),
                ]);

        #endregion

        #region sub level Azure Storage Account FileShare accordion level

        // Accordion row for one file share, holding the file share tab set. Its header mirrors the
        // blob container row. The disabled icon shows only while FileShares[$index].Enabled is
        // false, and the DisplayName follows it. The path uses the same three index levels, with
        // FileShares in place of BlobContainers. The header reads Enabled and DisplayName by those
        // exact names. Renaming either key in the General tab would leave the header reading a
        // property the form no longer writes.
        var containerAzureStorageAccountFileShares = new SchemaContainersWithTestId(container: ContainerType.Accordion, testId: "Gallerel.Agent.Azure-storage-fileshares-accordion")
            .AddSchemaInContainer(
                key: "accordion-fileshare",
                value: @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].FileShares[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> File Share: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].FileShares[$index].DisplayName}}",
                schemas:
                [
                    tabStorageAccountFileShareContent,
                ]);

        #endregion

        #region sub level Azure Storage Account Queue Filter accordion-exclude level

        // Accordion row for one regex in the account-level queue exclusion list. Queue is a single
        // object per storage account, not a list, so the header path has no index between
        // Storages[$parent.$index] and ExcludeFilters[$index]. Only the storage account and the
        // filter row are indexed. Filter is required, and the row title shows the expression
        // itself. Enabled lets a row be switched off while keeping its pattern in the settings.
        var containerAzureStorageQueueExcludefilter = new SchemaContainersWithTestId(container: ContainerType.Accordion, testId: "Gallerel.Agent.Azure-storage-queue-excludefilters-accordion")
            .AddSchemaInContainer(
                key: "accordion-queueexcludefilter",
                value: @"Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].Queue.ExcludeFilters[$index].Filter}}",
                schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "Enabled", placeholder: "Enabled", help: "When checked, this RegEx is in use", testId: "Gallerel.Agent.Azure-storage-queueexcludefilter-enabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "Filter", type: FieldType.Text, placeholder: "Filter expression", help: "RegEx filter used to match queue names", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "RegEx filter is required" }, testId: "Gallerel.Agent.Azure-storage-queueexcludefilter-filter"),
                ]);

        #endregion

        #region sub level Azure Storage Account Queue Specific accordion-queue level

        // Accordion row for one entry in Queue.SpecificQueues, titled by its queue Name. It
        // repeats the four thresholds of the account-level Thresholds tab, each one required.
        // WarningLimit and ErrorLimit are message counts of zero or more. WarningTimeSpan and
        // ErrorTimeSpan bound the age of the first message on the queue. In all four, -1 disables
        // that check. The counts use FieldType.Number, but the timespans are plain text. A value
        // such as 0.01:00:00, one hour, is therefore checked here only for being present, not for
        // its format.
        var containerAzureStorageAccountSpecificQueues = new SchemaContainersWithTestId(container: ContainerType.Accordion, testId: "Gallerel.Agent.Azure-storage-specificqueues-accordion")
            .AddSchemaInContainer(
                key: "accordion-specificqueue",
                value: @"Queue: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].Storages[$parent.$index].Queue.SpecificQueues[$index].Name}}",
                schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "Enabled", placeholder: "Enabled", help: "When checked, this specific configuration is in use, otherwise, it is not", testId: "Gallerel.Agent.Azure-storage-specificqueue-enabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "Name", type: FieldType.Text, placeholder: "Queue name", help: "The name of the Storage Queue", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Configuration name for Azure Storage Queue is required" }, testId: "Gallerel.Agent.Azure-storage-specificqueue-name"),
                    new SchemaInputAttrMsgsWithTestId(key: "Description", type: FieldType.TextArea, placeholder: "Description", help: "User-friendly short description for Azure Storage Queue configuration", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-specificqueue-description"),
                    new SchemaInputAttrMsgsWithTestId(key: "WarningLimit", type: FieldType.Number, placeholder: "Warning Count", help: "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Warning Count is required." }, testId: "Gallerel.Agent.Azure-storage-specificqueue-warninglimit"),
                    new SchemaInputAttrMsgsWithTestId(key: "ErrorLimit", type: FieldType.Number, placeholder: "Error Count", help: "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Error Count is required." }, testId: "Gallerel.Agent.Azure-storage-specificqueue-errorlimit"),
                    new SchemaInputAttrMsgsWithTestId(key: "WarningTimeSpan", type: FieldType.Text, placeholder: "Warning TimeSpan", help: "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Warning TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-specificqueue-warningtimespan"),
                    new SchemaInputAttrMsgsWithTestId(key: "ErrorTimeSpan", type: FieldType.Text, placeholder: "Error TimeSpan", help: "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Error TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-specificqueue-errortimespan"),
                ]);

        #endregion

        #region Azure Storage Account View Tabs

        // Tab set for one storage account, started with the Storage, File Shares and Blob
        // Containers tabs. The Queues tab is appended later, once its own tabs exist. Access is
        // switched by UseConnectionString. ConnectionString is tied to that checkbox through
        // AttributeShowOnCheckbox, uses the Password field type and has an empty MessageRequired.
        // StorageAccountName uses AttributeShowRequiredOnCheckbox with true, and its message says
        // it is required when the connection string is not used. That is the opposite pairing to
        // the false flag on the size filter fields. The two repeats take the file share and blob
        // accordions built above as their row layouts.
        var tabStorageAccountContent = new SchemaContainersWithTestId(container: ContainerType.Tabs, testId: "Gallerel.Agent.Azure-storage-account-tabs")
            .AddSchemaInContainer(key: "tabStorageGeneral", value: @"<i class=""far fa-fw fa-archive""></i> Storage", schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "Enabled", placeholder: "Enabled", help: "When checked, this Azure Storage monitoring configuration will be monitored", testId: "Gallerel.Agent.Azure-storage-enabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "Name", type: FieldType.Text, placeholder: "Name", help: "The user-friendly name of this Azure Storage monitoring configuration (Application Name)", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Storage Name is Required" }, testId: "Gallerel.Agent.Azure-storage-name"),
                    new SchemaInputAttrMsgsWithTestId(key: "Description", type: FieldType.TextArea, placeholder: "Description", help: "User-friendly description for this Azure Storage monitoring configuration", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-description"),
                    new SchemaCheckboxOverrideWithTestId(key: "UseConnectionString", placeholder: "Use connection string", help: "When checked, the storage account is accessed with the connection string below. Uncheck to access it with the subscription's App Registration instead (required when 'Allow storage account key access' is disabled on the storage account); the App Registration then needs the data-plane roles Storage Blob Data Reader, Storage Queue Data Reader and Storage File Data Privileged Reader on the storage account", testId: "Gallerel.Agent.Azure-storage-useconnectionstring"),
                    new SchemaInputAttrMsgsWithTestId(key: "ConnectionString", type: FieldType.Password, placeholder: "Connection string", help: "Connection string for Azure Storage Account to use for this monitoring configuration (required while 'Use connection string' is checked)", attribute: new AttributeShowOnCheckbox("UseConnectionString"), message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-connectionstring"),
                    new SchemaInputAttrMsgsWithTestId(key: "StorageAccountName", type: FieldType.Text, placeholder: "Storage account name", help: "The name of the storage account as shown in the Azure portal. It is read with the subscription's App Registration, which needs Storage Blob Data Reader, Storage Queue Data Reader and Storage File Data Privileged Reader on the storage account (the Privileged file roles are required for token access to Azure Files and bypass NTFS permissions). Remote Actions that delete or send need the matching Contributor, Message Sender and Message Processor roles", attribute: new AttributeShowRequiredOnCheckbox("UseConnectionString", true), message: new MessageRequired() { Required = "Storage account name is required when the connection string is not used" }, testId: "Gallerel.Agent.Azure-storage-accountname"),
                ])

            .AddSchemaInContainer(key: "tabFileShares", value: @"<i class=""far fa-fw fa-folders""></i> File Shares", schemas:
                [
                    new SchemaRepeatWithTestId(key: "FileShares", title: "File Share configurations", help: "Monitoring options for files", schemas: [containerAzureStorageAccountFileShares], handlers: new FileShareSettings(), testId: "Gallerel.Agent.Azure-storage-repeat-fileshares")
                ])

            .AddSchemaInContainer(key: "tabBlobContainers", value: @"<i class=""far fa-fw fa-boxes""></i> Blob Containers", schemas:
                [
                    new SchemaRepeatWithTestId(key: "BlobContainers", title: "Blob Container", help: "Monitoring options for Blobs", schemas: [containerAzureStorageAccountBlobs], handlers: new BlobContainerSettings(), testId: "Gallerel.Agent.Azure-storage-repeat-blobcontainers")
                ]);

        #endregion

        #region Azure Storage Account Queue View Tabs

        // Tabs for the storage account's queue checks. Every key starts with Queue., so these
        // fields bind inside the account's Queue object. The exclusion and specific-queue headers
        // read that same object through Storages[...].Queue. The Basic tab holds the exclusion
        // filter repeat, whose help says queues with a matching name are excluded. The Thresholds
        // tab holds the account-level limits followed by the SpecificQueues repeat. For example,
        // WarningLimit 100 and ErrorLimit 500 are two required message counts, and -1 in either
        // one turns that count check off.
        var tabStorageAccountQueueContent = new SchemaContainersWithTestId(container: ContainerType.Tabs, testId: "Gallerel.Agent.Azure-storage-queue-subtabs")
            .AddSchemaInContainer(key: "tabStorageQueueConfig", value: @"<i class=""far fa-fw fa-gear""></i> Basic", schemas:
                [
                    new SchemaCheckboxOverrideWithTestId(key: "Queue.Enabled", placeholder: "Enabled", help: "When checked, the Azure Storage Queues will be monitored", testId: "Gallerel.Agent.Azure-storage-queue-enabled"),
                    new SchemaInputAttrMsgsWithTestId(key: "Queue.Description", type: FieldType.TextArea, placeholder: "Description", help: "User-friendly short description for Azure Storage Queue configuration", attribute: new AttributeRequired() { Required = false }, message: new MessageRequired(), testId: "Gallerel.Agent.Azure-storage-queue-description"),
                    new SchemaRepeatWithTestId(key: "Queue.ExcludeFilters", title: "Queue exclusions filter", help: "Whether the agent should exclude all queues that have a matching name with RegEx", schemas: [containerAzureStorageQueueExcludefilter], handlers: new QueueExcludeFilter(), testId: "Gallerel.Agent.Azure-storage-queue-repeat-excludefilters"),
                ])

            .AddSchemaInContainer(key: "tabStorageQueueThresholds", value: @"<i class=""far fa-fw fa-sliders""></i> Thresholds", schemas:
                [
                    new SchemaInputAttrMsgsWithTestId(key: "Queue.WarningLimit", type: FieldType.Number, placeholder: "Warning Count", help: "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Warning Count is required." }, testId: "Gallerel.Agent.Azure-storage-queue-warninglimit"),
                    new SchemaInputAttrMsgsWithTestId(key: "Queue.ErrorLimit", type: FieldType.Number, placeholder: "Error Count", help: "Set the threshold for the maximum number of messages (>=0). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Error Count is required." }, testId: "Gallerel.Agent.Azure-storage-queue-errorlimit"),
                    new SchemaInputAttrMsgsWithTestId(key: "Queue.WarningTimeSpan", type: FieldType.Text, placeholder: "Warning TimeSpan", help: "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Warning TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-queue-warningtimespan"),
                    new SchemaInputAttrMsgsWithTestId(key: "Queue.ErrorTimeSpan", type: FieldType.Text, placeholder: "Error TimeSpan", help: "The longest allowed timespan for first message on queue (days.hours:minutes:seconds e.g 7.12:30:59). -1 means that the check is disabled", attribute: new AttributeRequired() { Required = true }, message: new MessageRequired() { Required = "Error TimeSpan is required" }, testId: "Gallerel.Agent.Azure-storage-queue-errortimespan"),
                    new SchemaRepeatWithTestId(key: "Queue.SpecificQueues", title: "Specific queue settings", help: "", schemas: [containerAzureStorageAccountSpecificQueues], handlers: new SpecificQueueSettings(), testId: "Gallerel.Agent.Azure-storage-repeat-specificqueues"),
                ]);

        // Adds the Queues tab only at this point, because its content,
        // tabStorageAccountQueueContent, is built after the account tab set was started. The
        // result is assigned back to tabStorageAccountContent, so the accordion below receives the
        // chain with all four tabs. Assigning back keeps this correct whether the call changes the
        // instance or returns a new one.
        tabStorageAccountContent = tabStorageAccountContent
            .AddSchemaInContainer(key: "tabQueues", value: @"<i class=""far fa-fw fa-list""></i> Queues", schemas:
                [
                    tabStorageAccountQueueContent
                ]);

        #endregion

        // Top accordion row for one storage account, wrapping the complete account tab set. Its
        // header has one less level of nesting than the inner rows. With the second subscription
        // and fourth storage account open, $parent.$index is 1 and $index is 3, which gives
        // Subscriptions[1].Storages[3].Name. The header shows Name, the required field of the
        // Storage tab. Unlike the blob container and file share rows, it has no disabled icon.
        var containerAzureStorageAccountMonitoring = new SchemaContainersWithTestId(container: ContainerType.Accordion, testId: "Gallerel.Agent.Azure-storage-accordion")
            .AddSchemaInContainer(
                key: "accordion-storageaccount",
                value: @"<span><i class=""far fa-fw fa-database"" title=""Storage Account""></i></span> Storage account: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].Storages[$index].Name}}",
                schemas:
                [
                    tabStorageAccountContent,
                ]);

        // Returns a one-element list: the repeat keyed Storages, the same segment the header paths
        // index as Storages[...] under each subscription. Its handler is the only one in the
        // method constructed with an initializer, which sets Enabled to true. The nested repeats
        // receive default-constructed ExcludeChildFolder, FileShareSettings,
        // BlobContainerSettings, QueueExcludeFilter and SpecificQueueSettings objects.
        return
        [
            new SchemaRepeatWithTestId(key: "Storages", title: "Storage account configurations", help: "List of Azure Storage Account monitoring configurations", schemas: [containerAzureStorageAccountMonitoring], handlers: new StorageAccountConfiguration() { Enabled = true }, testId: "Gallerel.Agent.Azure-repeat-storageaccounts"),
        ];
    }
}
